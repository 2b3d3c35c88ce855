	/*
	 * Asks a Java image picker to pick an image and reports the outcome to the callback given to
	 * PickImage. The callback is cleared after one use, so each request notifies it once.
	 */
	using System;
	using UnityEngine;

	public class BDImagePicker : MonoBehaviour {
		
		private Action<string> m_Callback;

		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.bdimagepicker.BDImagePicker"); // BDImagePicker
		private string m_GameObjectName = string.Empty;
		private bool m_DebugMode = false;
		
		[HideInInspector]
		public bool isDone = false;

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

        public void PickImage(Action<string> callback = null)
        {
			
			if(m_DebugMode) {
				print("PickImage()");
			}
			Reset();
			
			m_Callback = callback;
			if(jo != null){
				jo.Call("pickImage");
			}
		}

        public void Default_Callback(string _result)
        {

            if (m_DebugMode) {
				print("Default_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;

			if(m_Callback != null){
				// Reduces the reply to a flag: any non-empty string is reported as "true" and an
				// empty one as "false", while the full text stays in result.
				if(result != string.Empty) {
					m_Callback ("true");
				} else {
					m_Callback ("false");
				}

				m_Callback = null;
			}
		}

        /// <summary>
        /// Passes the raw reply to the pending callback without touching result or isDone, then
        /// consumes the callback, so whichever of the two callbacks arrives first is the one
        /// delivered.
        /// </summary>
        public void OnActivityResult_Callback(string _result)
        {
			
			if(m_DebugMode) {
				print("OnActivityResult_Callback: "+_result);
			}
			
			if(m_Callback != null){
				m_Callback (_result);
				m_Callback = null;
			}
		}
	}
