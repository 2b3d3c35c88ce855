/*
 * Base for each scene's root script. On Awake it caches the game manager's services, registers
 * itself as the scene manager's current scene and starts UpdateInfo, which subclasses override to
 * load their data. It also pauses and resumes music with the app, and maps the Android back key to
 * one step back, with a short lock against repeats.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class SceneClass : DefineClass {
	public bool isWorking = false;
	public bool isBackButtonEnabled = true;
	protected GameManager gameManager;
	protected HttpRequest httpRequest;
	protected SimpleJSON.JSONNode resultData;
	protected int resultCode = -1;
	protected bool isRequested = false;
	
	protected ResourceManager resourceManager;
	protected SoundManager soundManager;
	
	public virtual void Awake() {
		this.gameManager = GameManager.Instance;
		this.httpRequest = GameManager.Instance.httpRequest;
		this.resourceManager = GameManager.Instance.resourceManager;
		this.soundManager = GameManager.Instance.soundManager;

		SceneManager.Instance.currentScene = this;

		StartCoroutine(UpdateInfo());
	}

	void OnApplicationPause(bool pauseStatus) {
		if(!pauseStatus) {
			isWorking = false;
			printLog ("OnResume");

			soundManager.ResumeBGM();
		} else {
			printLog ("OnPause");

			soundManager.PauseBGM();
		}
	}
	
	public virtual IEnumerator UpdateInfo()
	{
		// The base version has no data to load, so it only marks the data as loaded for the scene
		// manager.
		SceneManager.Instance.isDataLoaded = true;
		yield break;
	}

	public virtual void GoBackScene()
	{
		SceneManager.Instance.GoBack();
	}

	public string Base64Encode(string inputText)  
	{  
	    // Encode the text.
	    byte[] textBytes = Encoding.UTF8.GetBytes(inputText);  
	    return System.Convert.ToBase64String(textBytes);  
	}  

	public string Base64Decode(string encodedText)  
		{  
	    // Decode the text.
	    byte[] encodedBytes = System.Convert.FromBase64String(encodedText);  
	    return Encoding.UTF8.GetString(encodedBytes);  
	}  

	private IEnumerator isWorkingTurnOff()
	{
		yield return new WaitForSeconds(1.2f);
		isWorking = false;
	}

	public virtual void Update()
	{
		if(Application.platform == RuntimePlatform.Android) {
			// GetKey is true on every frame the key is held, so isWorking blocks further steps
			// until the 1.2 s timer clears it. On the main scene the key quits, and on the intro
			// scene it does nothing.
			if( Input.GetKey (KeyCode.Escape)
			   && !isWorking
			   && isBackButtonEnabled) {

				if(Singleton<SceneManager>.Instance.currentSceneName == "MainScene") {
					Singleton<GameManager>.Instance.ExitGame();
				}else if(Singleton<SceneManager>.Instance.currentSceneName != "IntroScene") {
					isWorking = true;

					Singleton<SceneManager>.Instance.GoBackStep();

					StartCoroutine(isWorkingTurnOff());
				}
			}
		}
	}
}
