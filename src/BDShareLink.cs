	/*
	 * Sends text to a Java share object by method name. The string reply is stored in result and
	 * isDone and passed to the callback given to ShareLink.
	 */
	using System;
	using UnityEngine;

	public class BDShareLink : MonoBehaviour {
		
		private Action<string> m_Callback;

		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.bdsharelink.BDShareLink"); // BDShareLink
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
		
		public void Init() {			
			if(isInit) return;
			
			if(m_DebugMode) {
				print("InitDevice()");
			}
			Reset();
			
			// Marked initialised before the plugin call and independent of any reply, so later
			// Init calls return at once.
			isInit = true;
			if(jo != null){
				jo.Call("init");
			}
		}
		
		public void ShareLink(string content, Action<string> callback = null) {
			
			if(m_DebugMode) {
				print("ShareLink()");
			}
			Reset();
			
			// A null callback leaves replies recorded only in result and isDone.
			m_Callback = callback;
			if(jo != null){
				jo.Call("shareLink", content);
			}
		}
		
		public void Default_Callback(string _result) {
			
			if(m_DebugMode) {
				print("Default_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;

			// The callback is not cleared here, so every later reply is also passed to it until
			// ShareLink replaces it.
			if(m_Callback != null){
				m_Callback(_result);
			
			}
		}
	}
