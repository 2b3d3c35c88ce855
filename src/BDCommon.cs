	/*
	 * Queries device details from a Java helper as coroutines. Each Get method resets the shared
	 * reply state and asks the plugin by method name. It then yields to WaitForRequest until a
	 * matching _Callback stores the reply in result and sets isDone, or until the timeout passes.
	 * All requests share one result and one isDone, so starting a second request before the first
	 * finishes resets the first one's state. Callers read result after the coroutine ends.
	 */
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class BDCommon : MonoBehaviour {
		
		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.BDAndroidCommon.BDAndroidCommon"); // common plugin
		
		private string m_GameObjectName   = string.Empty;
		private bool 	m_DebugMode 	= false;
		private bool isWorking 			= false;
		private bool isDone 			= false;
		
		private long 	m_RequestStartTime 	= 0;
		/// <summary>
		/// Milliseconds, compared against Environment.TickCount; a value of zero or less disables
		/// the timeout in WaitForRequest.
		/// </summary>
		private int 	timeOut 			= 5000;
		
		[HideInInspector]
		public string result = string.Empty;
		
		IEnumerator WaitForRequest() {
			while (!isDone) {
				// Example: a request stamped at tick 1000 gives up on the first frame after
				// TickCount passes 6000, leaving result empty and isDone false.
				if(System.Environment.TickCount - m_RequestStartTime > timeOut && timeOut > 0) {
					print ("BDCommon : TIMEOUT +"+ timeOut);
					break;
				}
				yield return null;
			}
		}
		
		public void Reset() {
			result = string.Empty;
			isWorking = true;
			isDone = false;
			
			// Stamps the start time that WaitForRequest measures the timeout from, so every
			// request must call Reset before it waits.
			m_RequestStartTime = Environment.TickCount;
		}
		
		public void SetDebugMode(bool debugMode) {
			m_DebugMode = debugMode;
			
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
		/// Generic reply path with the same effect as the named callbacks, but without the debug
		/// log.
		/// </summary>
		public void Default_Callback(string result) {
			isDone = true;
			this.result = result;
		}
		
		public IEnumerator GetOSVersion () {
			Reset();
			if (m_DebugMode) {
				print ("GetOSVersion()");
			}		
			
			if(jo != null){
				jo.Call("getOSVersion");
			}
			yield return StartCoroutine(WaitForRequest());
		}
		
		public void GetOSVersion_Callback(string _result) {
			if (m_DebugMode) {
				print ("GetOSVersion_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;
		}		

		public IEnumerator GetBundleVersion() {
			Reset();
			
			if(jo != null){
				jo.Call("getBundleVersion");
			}
			yield return StartCoroutine(WaitForRequest());
		}
		
		public void GetBundleVersion_Callback(string result) {
			if (m_DebugMode) {
				print ("GetBundleVersion_Callback: "+result);
			}
			this.result = result;
			isDone = true;
		}
		
		public IEnumerator GetLanguageCode() {
			Reset();
			
			if(jo != null){
				jo.Call("getLanguageCode");
			}
			yield return StartCoroutine(WaitForRequest());
		}
		
		public void GetLanguageCode_Callback(string result) {
			if (m_DebugMode) {
				print ("GetLanguageCode_Callback: "+result);
			}
			this.result = result;
			isDone = true;
		}	
		
		public IEnumerator GetDeviceScreenSize() {
			Reset();
			
			if(jo != null){
				jo.Call("getDeviceScreenSize");
			}
			yield return StartCoroutine(WaitForRequest());
		}
		
		public void GetDeviceScreenSize_Callback(string result) {
			if (m_DebugMode) {
				print ("GetDeviceScreenSize_Callback: "+result);
			}
			this.result = result;
			isDone = true;
		}	
	}
