/*
 * Singleton that changes Unity scenes behind a black fade and keeps a back history of scene names
 * with their JSON parameters. LoadLevel records the target and starts ReplaceScene. ReplaceScene
 * loads the scene in the background, fades to black, activates it, fades back and then updates the
 * history. While isReplacing is set, further LoadLevel and GoBack calls do nothing. MakeParam and
 * ParseParam convert a string dictionary to and from a key=value&key=value string.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;

public class SceneManager : Singleton<SceneManager> {

	public string levelName = string.Empty;
	public JSONNode levelParam;
	public string levelResult = string.Empty;
	public JSONNode resultData;
	private int resultCode = -1;
	private bool isGoBack = false;
	[HideInInspector]
	public bool isDataLoaded;
	private bool isError = false;
	private float fadeAlpha;
	
	/// <summary>
	/// Parallel lists: prevParam[i] holds the parameter that prevSceneList[i] was opened with.
	/// </summary>
	private List<string> prevSceneList = new List<string>();
	private List<JSONNode> prevParam = new List<JSONNode>();
	private float fadeInTime = 0.3f, fadeOutTime = 0.3f;
	private Color fadeColor = Color.black;
	
	private Texture2D whiteTexture;								// the texture for fading during transition used when fading to white
	private Texture2D blackTexture;								// the texture for fading during transition used when fading to black
	public string currentSceneName = string.Empty;
	public SceneClass currentScene;
	private bool isReplacing = false;
	private int loadLevelTimeOut = 5000; //(miliseconds)	
	private string imageList;
	
	private GameObject obj;
	
	public string MakeParam(Dictionary<string,string> paramData)
	{
		string retStr = string.Empty;
		// Pairs are joined as given, with no escaping. {a:1, b:2} gives "a=1&b=2" in enumeration
		// order, and an empty dictionary gives an empty string.
		foreach(KeyValuePair<string, string> item in paramData) {
			if(retStr != string.Empty) {
				retStr += "&";
			}
			retStr += item.Key + "=" + item.Value;
		}
		return retStr;
	}
	
	public Dictionary<string,string> ParseParam(string param)
	{
		Dictionary<string,string> retData = new Dictionary<string, string>();
		// Pieces without "=" are skipped, and a repeated key keeps its last value. A value is cut
		// at a second "=", so "a=1&b=x=y" maps a to 1 and b to x.
		string[] splitedText = (param + "&").Split('&');
		for(int i = 0; i < splitedText.Length; i++) {
			string[] boundedText = splitedText[i].Split('=');
			if(boundedText.Length < 2) continue;
			retData[boundedText[0]] = boundedText[1];
		}
		
		return retData;
	}

	public void SetPrevParam(JSONNode param)
	{
		prevParam[prevParam.Count - 1] = param;
	}

	void Awake()
	{
		whiteTexture = new Texture2D (1, 1, TextureFormat.ARGB32, false);
		whiteTexture.SetPixel(1, 1, Color.white);
		whiteTexture.Apply ();
		
		blackTexture = new Texture2D (1, 1, TextureFormat.ARGB32, false);
		blackTexture.SetPixel(1, 1, Color.black);
		blackTexture.Apply ();
	}
	
	public void GoBack()
	{
		// LoadLevel drops a request made during a running change, so back waits for it to end and
		// leaves the history as it is.
		if(isReplacing) {
			return;
		}
		if(prevSceneList.Count == 0) {
			if(currentSceneName != "MainScene") {
				LoadLevel ("MainScene");
			}
			return;
		}

		isGoBack = true;
		if(prevSceneList.Count < 2) {
			LoadLevel ("MainScene");
			return;
		}
		
		// With history [A, B, C], back reopens B with its saved parameter and trims the list to
		// [A, B]. isGoBack keeps ReplaceScene from adding B again.
		LoadLevel (prevSceneList[ prevSceneList.Count - 2 ], prevParam[prevSceneList.Count - 2]);
		
		prevParam.RemoveAt(prevSceneList.Count - 1);
		prevSceneList.RemoveAt(prevSceneList.Count - 1);
	}

	public void GoBackStep()
	{
		if(currentScene.popupList.Count > 0) {
			currentScene.ClosePopup ();
		} else {
			if(prevSceneList.Count > 0) {
				GoBack ();
			}
		}
	}

	
	private IEnumerator ReplaceScene()
	{
		isDataLoaded = false;
		isError = false;

		yield return new WaitForEndOfFrame();
		
		var asyncOp = Application.LoadLevelAsync (levelName);
		// With activation held back, Unity stops progress at 0.9, so the loop ends once loading is
		// done but before the new scene appears.
		asyncOp.allowSceneActivation = false;
		
		while (asyncOp.progress <= 0.8) {
			yield return null;
		}

		yield return new WaitForSeconds(0.3f);

		int prevTickCount = System.Environment.TickCount;
		// isDataLoaded was cleared at the start, so this waits only while something sets it true.
		// After loadLevelTimeOut ms (5000) it gives up, leaving the new scene unactivated and
		// isError set.
		while(isDataLoaded) {
			yield return null;

			if(System.Environment.TickCount - prevTickCount >= loadLevelTimeOut){
				isError = true;
				
				Debug.Log("Scene Load Failed!");
				isReplacing = false;
				yield break;
			}
		}
		
		yield return StartCoroutine (FadeIn ());
	
		asyncOp.allowSceneActivation = true;
		
		yield return new WaitForEndOfFrame(); // Wait for UI to update.

		yield return new WaitForSeconds (0.2f);
		
		yield return StartCoroutine (FadeOut ());
		
		bool isPrevScene = false;
		// Reaching MainScene empties the history. A forward move appends the scene unless it is
		// StartScene or repeats the last entry. A back move leaves the list as GoBack trimmed it.
		if(levelName == "MainScene") {
			prevSceneList.Clear();
			prevParam.Clear();
		} else if(isGoBack == false) {
			if(prevSceneList.Count > 0 && prevSceneList[ prevSceneList.Count - 1] == levelName) {
				isPrevScene = true;
			}
			if(levelName != "StartScene" && isPrevScene == false) {
				prevSceneList.Add(levelName);
				prevParam.Add (levelParam);
			}
		}
		
		currentSceneName = levelName;
		isGoBack = false;
		isReplacing = false;
	}
	
	void OnGUI()
	{
		GUI.color = new Color(fadeAlpha, fadeAlpha, fadeAlpha, fadeAlpha);
		if (fadeColor == Color.white)
			GUI.DrawTexture (new Rect(0, 0, Screen.width, Screen.height), whiteTexture);
		else
			GUI.DrawTexture (new Rect(0, 0, Screen.width, Screen.height), blackTexture);
	}
	
	IEnumerator FadeIn()
	{       
		yield return new WaitForEndOfFrame(); // Wait for UI to update.
		
		fadeAlpha = 0f;
		while (fadeAlpha < 1f) {
			yield return null; // Wait for next frame.
			// Each frame adds deltaTime / 0.3, so the fade lasts about 0.3 s, about 18 frames at
			// 60 fps. OnGUI draws the overlay at this alpha.
			fadeAlpha += Mathf.Clamp01( Time.deltaTime / fadeInTime );
		}
	}
	
	IEnumerator FadeOut()
	{       
		fadeAlpha = 1f;
		while( fadeAlpha > 0f ) {
			yield return null; // Wait for next frame.
			fadeAlpha -= Mathf.Clamp01( Time.deltaTime / fadeOutTime );
		}
		yield return new WaitForEndOfFrame(); // Wait for UI to update.
	}
	
	public void LoadLevel(string _levelName, JSONNode param  = null)
	{
		if(_levelName == string.Empty) {
			DefineClass.printLog("levelName is empty");
			return;
		}
		if(isReplacing == true) {
			return;
		}
		
		DefineClass.printLog("LoadLevel: " + _levelName);
		
		fadeColor = Color.black;
		levelName = _levelName;
		levelParam = param;

		isReplacing = true;	
		
		StartCoroutine (ReplaceScene ());
	}
}
