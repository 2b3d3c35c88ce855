	/*
	 * Wraps a Java Bluetooth object, created when the field is initialised, and forwards scan,
	 * connect, disconnect and release requests to it by method name. Each request first clears
	 * result and isDone through Reset. String replies go through Default_Callback, which stores
	 * the reply, sets isDone and passes it to the callback saved by the last StartScan or
	 * ConnectDevice. Init_Callback is the only path that marks the object initialised.
	 */
	using System;
	using UnityEngine;

	public class BDBluetooth : MonoBehaviour {
		
		private Action<string> m_Callback;
		private AndroidJavaObject jo = new AndroidJavaObject("com.bdlib.bdbluetooth.BDBluetooth"); // Bluetooth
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
		
		/// <summary>
		/// Clears only the reply state and keeps isInit and the saved callback, so a reply after
		/// StopScan or DisconnectDevice still reaches the callback registered earlier.
		/// </summary>
		public void Reset(){
			result = string.Empty;
			isDone = false;
		}
		
		public void SetDebugMode(bool debugMode) {
			Debug.Log("SetDebugMode: "+debugMode);
			m_DebugMode = debugMode;
			
			if(jo == null){
				Debug.Log("JavaObject is null!");
			}else{
				Debug.Log("JavaObject is not null!");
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
		/// Returns early only once Init_Callback has set isInit, so repeated calls before a success
		/// reply reach the plugin again.
		/// </summary>
		public void Init() {			
			if(isInit) return;
			
			if(m_DebugMode) {
				Debug.Log("InitDevice()");
			}
			Reset();
			
			if(jo != null){
				jo.Call("init");
				Debug.Log("jo.Call.init");
			}
		}
		
		public void StartScan (Action<string> callback = null) {
			
			if(m_DebugMode) {
				Debug.Log("StartScan()");
			}
			Reset();
			
			m_Callback = callback;
			if(jo != null){
				jo.Call("startScan");
			}
		}

        public void StopScan()
        {
			
			if(m_DebugMode) {
				Debug.Log("StopScan()");
			}
			Reset();
			
			if(jo != null){
				jo.Call("stopScan");
			}
		}

        public void ConnectDevice(string deviceAddress, Action<string> callback = null)
        {
			
			if(m_DebugMode) {
				Debug.Log("ConnectDevice() "+deviceAddress);
			}
			Reset();
			
			m_Callback = callback;
			if(jo != null){
				jo.Call("connectDevice", deviceAddress);
			} 
		}

        public void DisconnectDevice()
        {
			
			if(m_DebugMode) {
				Debug.Log("DisconnectDevice()");
			}
			Reset();
			
			if(jo != null){
				jo.Call("disconnectDevice");
			} 
		}

        public void Release()
        {
			
			if(m_DebugMode) {
				Debug.Log("Release()");
			}
			Reset();
			
			if(jo != null){
				jo.Call("release");
			} 
		}

        public void Default_Callback(string _result) {
			
			if(m_DebugMode) {
				Debug.Log("Default_Callback: "+_result);
			}
			
			result = _result;
			isDone = true;

			if(m_Callback != null){
				m_Callback(_result);
			
			}
		}

        public void Init_Callback(string result)
        {
			// Any reply other than exactly "success" leaves isInit false but still sets isDone, so
			// a waiter stops waiting either way.
			if (result == "success") {
				isInit = true;
			}
			isDone  = true;
		}
	}
