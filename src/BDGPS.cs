	/*
	 * Forwards location requests to a Java GPS object by method name. Default_Callback records the
	 * string reply in result and isDone, and also hands it to the callback saved by the last
	 * GetLocation.
	 */
	using System;
	using UnityEngine;

	public class BDGPS : MonoBehaviour {
		
		private Action<string> m_Callback;
		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.bdgps.BDGPS"); // GPS plugin
		private string m_GameObjectName   = string.Empty;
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
				print("Init()");
			}
			Reset();
			
			// isInit is set before the plugin call and does not depend on any reply, so Init
			// reaches the plugin at most once per component.
			isInit = true;
			if(jo != null){
				jo.Call("init");
			}
		}
		
		public void GetLocation (Action<string> callback = null) {
			
			if(m_DebugMode) {
				print("GetLocation()");
			}
			Reset();
			
			// Overwrites the previous callback, so a reply that arrives after a new GetLocation
			// goes to the new callback.
			m_Callback = callback;
			if(jo != null){
				jo.Call("getLocation");
			}
		}
		
		public void Default_Callback(string _result) {
			
			if(m_DebugMode) {
				print("Default_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;

			if(m_Callback != null){
				m_Callback(_result);
			}
		}
	}
