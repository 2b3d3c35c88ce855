	/*
	 * Starts video playback through a Java object, passing the video id and a flag for hiding the
	 * controls. Each string reply is recorded in result and isDone, then handed to the callback
	 * from the last PlayVideo.
	 */
	using System;
	using UnityEngine;

	public class BDYoutube : MonoBehaviour {
		
		private Action<string> m_Callback;

		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.bdyoutube.BDYoutube"); // BDYoutube
		private string m_GameObjectName = string.Empty;
		private bool m_DebugMode = false;
		
		[HideInInspector]
		public bool isDone = false;
		
		[HideInInspector]
		public bool isInit = false;
		
		[HideInInspector]
		public string result = string.Empty;
		
		[HideInInspector]
		public string accessToken = string.Empty;
		
		public void Reset(){
			result = string.Empty;
			isDone = false;
		}
		
		public void SetDebugMode(bool debugMode) {
			print("SetDebugMode: "+debugMode);
			m_DebugMode = debugMode;
			
			if(jo == null){
				print("JavaObject is null!");
			}
		
			AndroidJNIHelper.debug = debugMode;
			if(jo != null){
				jo.Call("setDebugMode", debugMode);
			}
		}
		
		public void SetGameObjectName(string gameObjectName){
			m_GameObjectName = gameObjectName;
			
			if(jo != null){
				jo.Call("setGameObjectName", gameObjectName);
			}
		}
		
		/// <summary>
		/// devKey is forwarded to the plugin only on the first call; because isInit is set before
		/// the call, a later call with a different key is ignored.
		/// </summary>
		public void Init(string devKey) {			
			if(isInit) return;
			
			if(m_DebugMode) {
				print("Init()");
			}
			Reset();
			
			isInit = true;
			if(jo != null){
				jo.Call("init", devKey);
			}
		}
		
		public void PlayVideo (string videoId, bool hideControl = false, Action<string> callback = null) {
			
			if(m_DebugMode) {
				print("PlayVideo()");
			}
			Reset();
			
			m_Callback = callback;
			if(jo != null){
				jo.Call("playVideo", videoId, hideControl);
			}
		}
		
		public void Default_Callback(string _result) {
			
			if(m_DebugMode) {
				print("Default_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;

			// Stays set after firing, so repeated replies for one video all reach the same
			// callback.
			if(m_Callback != null){
				m_Callback(_result);
			
			}
		}
	}
