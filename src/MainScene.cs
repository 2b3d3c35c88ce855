/*
 * Runs the main menu scene. It picks the animated background from the saved setting and swaps it
 * on horizontal swipes. It also serves the popups for accounts, profile registration, Bluetooth
 * devices, music, language, background, the usage pages and a two-month score calendar. Public
 * button handlers check and set the shared isWorking flag, then start coroutines that wait on
 * gameManager and httpRequest before they rebuild NGUI grids from prefabs and show a popup.
 * Account state is spread over user_name, user_nameList, the rows under panelUserId's grid and the
 * PlayerPrefs keys "account" and "isDeviceFirst", and the account handlers update these together.
 * Start caches the Bluetooth, image picker and language managers that the handlers use.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using Spine.Unity;
using Spine;
using SmartLocalization;
using System;
using System.IO;
using System.Collections.Generic;

public class MainScene :  SceneClass {

	/// <summary>
	/// Screen states handled by ProcessStep, passed as their int value. StepUserId has no case
	/// there, so requesting it only resets the panels and records the step.
	/// </summary>
	private enum SceneStep
	{
		StepMain,
		StepSetting,
		StepDevice,
		StepUsage,
		StepUserId,
		
	}

	//패널
	public UIPanel panelMain;
	public UIPanel panelBottomUI;
	public UIPanel panelUsage;
	public UIPanel panelSetting;
	public UIPanel panelBluetooth;
	public UIPanel panelUserId;
	public UIPanel panelRegister;
	public UIPanel panelCalendar;
	public UIPanel panelMusic;
	public UIPanel panelLanguage;
	public UIPanel panelBackground;
	
	//애니메이션
	SkeletonAnimation saBackground;
	
	//달력
	public UIPanel panelCurrCalendar;
	public UIPanel panelPrevCalendar;
	
	private BDImagePicker bdImagePicker;
	private BDBluetooth bdBluetooth;
	/// <summary>
	/// Scanned devices, one JSON entry per distinct display name, each with "name", "address" and
	/// "rssi". The row handlers of the Bluetooth grid receive indexes into this list, and every new
	/// scan replaces it with an empty object.
	/// </summary>
	private JSONNode deviceList;
	private JSONNode userInfo;
	
	/// <summary>
	/// isNewProfile is set only after the image picker has produced a new 128×128 picture.
	/// RegisterUser then uploads newProfileData and clears the flag, and opening the form in either
	/// mode clears it without uploading.
	/// </summary>
	private bool isNewProfile;
	private byte[] newProfileData;
	
	private LanguageManager languageManager;
	
	/// <summary>
	/// Starts at -1 so that the first ProcessStep(StepMain) from Start is not taken for a repeat of
	/// the current step.
	/// </summary>
	private int curStep = -1;
	private int prevStep;
	
	/// <summary>
	/// Either "boy" or "girl". It doubles as the sprite name of the gender image and is sent to the
	/// server as 1 for "boy" and 0 otherwise.
	/// </summary>
	private string gender = "girl";
	
	/// <summary>
	/// Form mode read by RegisterUser. "Modify" sends an account update with the old name and
	/// "PlusAccount" creates an account. Any other value, including the empty string it is reset
	/// to, sends a plain user update.
	/// </summary>
	private string strRegister = string.Empty;
	
	/// <summary>
	/// Name shown in the form when it was opened. RegisterUser uses it to let an unchanged name
	/// pass the duplicate check and to find the grid row to rename.
	/// </summary>
	private string preUser_name = string.Empty;
	private string user_name = string.Empty;
	
	/// <summary>
	/// Display names of the account rows, in the same text as the row labels, so that RegisterUser
	/// can reject a name already held by another account.
	/// </summary>
	public List<string> user_nameList = new List<string>();


	//달력
	public UIPlayTween PT_PanelCalander;
	public UIPlayTween PT_PanelPrevCalander;


	//usage
	public GameObject[] GO_PanelUsage;
	/// <summary>
	/// One tween per usage page, filled in Start from GO_PanelUsage. All pages move together by one
	/// page width of 1310 units per turn.
	/// </summary>
	private TweenPosition[] TP_PanelUsage;
	public UISprite[] Usage_sprite;
	public BoxCollider2D[] Usage_Collide;
	/// <summary>
	/// Usage_btnonce marks that a page turn has already run, so later turns shift from the current
	/// position. Usage_StatePage is the page index, kept between 0 and the last page.
	/// Usage_tweenfinish blocks new turns until PageTweenFinish clears it.
	/// </summary>
	bool Usage_btnonce;
	int Usage_StatePage;
	bool Usage_tweenfinish;

	//설정 타원형
	public UIPlayTween _obj;
	public UIPlayTween PT_camera;
	public UIPlayTween PT_character;
	public GameObject goUserIdBtn;
	public GameObject goSlide;

	//배경 스와이핑
	private Touch touch;
	private Vector3 initPos;
	private Vector3 endPos;


	/// <summary>
	/// One busy flag per background character, saBackChar_1 to saBackChar_7, so a character ignores
	/// taps while its one-shot animation plays.
	/// </summary>
	private bool[] charOverlap = new bool[7]; 

	// Use this for initialization
	void Start () {
	
		Debug.Log ("=============MainScene.Start==========111");
	
		//배경
		saBackground = panelMain.transform.Find("saBackGround").gameObject.GetComponent<SkeletonAnimation>();

		// Background keys "btn_1" to "btn_5" each load one Spine skeleton asset. Any other key
		// leaves the asset that was set in the scene. The same mapping appears in
		// btnBackground_Click and _Swaping.
		if( gameManager.background.Equals("btn_1") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/land_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_2") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/sea_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_3") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/space_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_4") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/island_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_5") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/snow_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}

		// Rebuilds the skeleton with the newly assigned data asset; without this call the old
		// animation keeps playing.
		saBackground.Initialize (true);

		//어사지맨트위한 코드
		TP_PanelUsage = new TweenPosition[GO_PanelUsage.Length];
		// Lays the pages out side by side: page i starts at x = i*1310 and its first tween ends
		// one width to the left. So page 1 goes from 1310 to 0 while page 0 leaves to -1310. The
		// tweens stay disabled until a page button enables them.
		for(int i = 0; i < GO_PanelUsage.Length ; i++)
		{
			TP_PanelUsage[i] = GO_PanelUsage[i].GetComponent<TweenPosition>();
			TP_PanelUsage[i].from = new Vector3((i)*1310, 0, 0);
			TP_PanelUsage[i].to = new Vector3(-1310+(i)*1310, 0, 0);
		
			TP_PanelUsage[i].enabled = false;
		}

		//일력 회전
		PT_PanelCalander.Play(false);
		// Playing both calendar tweens backwards puts the current month in front, matching the
		// isCurrentCalendar = true set below.
		PT_PanelPrevCalander.Play(false);

		// Runs before the managers below are cached; the StepMain case needs only soundManager and
		// gameManager.musicTrack.
		StartCoroutine (ProcessStep ((int)SceneStep.StepMain));

		bdBluetooth = gameManager.bdBluetooth;
		bdImagePicker = gameManager.bdImagePicker;
		userInfo = gameManager.userInfo;
		
		Debug.Log ("=============MainScene.Start==========userInfo:" + userInfo);

		languageManager = gameManager.languageManager;
		// Language switches made by the language buttons come back through this callback, which
		// reapplies texts to the language-bound objects.
		languageManager.OnChangeLanguage = OnLanguageChanged;
		
		//신규 : 달력의 현재달 or 지난달 화면표시 여부 초기화
		Singleton<GameManager>.Instance.isCurrentCalendar = true;


		//설정 타원형 기능구현을 위한 초기화.
		PT_camera.Play(false);
		_obj.Play(false);
		PT_character.Play(false);

		// The background key holds the index after the underscore. For example "btn_3" gives
		// bgIndex 3, and the swipe code in Update then steps through 1 to 5 from there.
		string[] tempBg = gameManager.background.Split('_');
		bgIndex = int.Parse(tempBg[1]);


		// The flag is stored as the text "true" or "false". It stays "true" until the account
		// popup is closed with at least one account, or until a registration finishes.
		string strIsDeviceFirst = PlayerPrefs.GetString ("isDeviceFirst", "true");
		
		Debug.Log ("=============MainScene.Start==========isDeviceFirst:" + strIsDeviceFirst);
		
		if( (bool.Parse (strIsDeviceFirst) == true ) ) 
		{
			Debug.Log ("=============MainScene.Start==========hide  btnUserId()");
		}
	}


	///계정3개 사용성 잡기위한 변경점

	IEnumerator UserIdCreate()
	{

		// Rebuilds the account list. It removes all rows, asks gameManager for the device's
		// accounts and adds one row per account with delete, modify and select handlers. It then
		// re-marks the account saved under PlayerPrefs "account" and selects it on gameManager.
		UIGrid grid = panelUserId.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		for (int i = 0; i < grid.transform.childCount; i++) {
			Destroy(grid.transform.GetChild(i).gameObject);
		}
		grid.Reposition();
		user_nameList.Clear();
		
		// Destroy takes effect only after the current frame's update, so waiting here lets the old
		// rows disappear before the new rows are parented to the grid.
		yield return new WaitForEndOfFrame();
		GameObject go_lbUserIdPrefab  = Resources.Load("Prefabs/lbUserId") as GameObject;

		string account = PlayerPrefs.GetString ("account", "-1");

		yield return StartCoroutine(gameManager.DeviceAccountInfo());
		if(gameManager.userAccount != null)
		{
			for (int i = 0; i < gameManager.userAccount.Count; i++) {
				
				UILabel lbUserId = Instantiate (go_lbUserIdPrefab, Vector3.zero, Quaternion.identity)
					.GetComponent<UILabel> ();
				lbUserId.transform.parent = grid.transform;
				lbUserId.transform.localScale = Vector3.one;
				
				lbUserId.text = gameManager.userAccount [i] ["user_name"].Value;
				// An account with an empty name is shown as "User_Id" and is also kept under that
				// text in user_nameList.
				if(gameManager.userAccount [i] ["user_name"].Value == string.Empty){
					lbUserId.text = "User_Id";
				}
				
				user_nameList.Add(lbUserId.text);
				
				AddClickEvent0 (lbUserId.transform.Find ("btnDelete").gameObject, this, "UserId_btnDelete");
				AddClickEvent0 (lbUserId.transform.Find ("btnModify").gameObject, this, "UserId_btnModify");
				AddClickEvent0 (lbUserId.gameObject, this, "UserId_Click");
				
			}
			grid.Reposition ();
		}
		
		// "-1" is the default when no account was ever chosen; in that case no row is marked and
		// no account is selected.
		if (account == "-1") {

		} else {

			for (int i = 0; i < grid.transform.childCount;i++) {

				if (grid.transform.GetChild (i).GetComponent<UILabel> ().text == account) {

					// Each row has two marker children: child 0 is shown when the row is
					// unselected and child 1 when it is selected. Selection stops at the first row
					// whose text equals the saved name.
					grid.transform.GetChild (i).GetChild (0).gameObject.SetActive (false);
					grid.transform.GetChild (i).GetChild (1).gameObject.SetActive (true);
					user_name = grid.transform.GetChild(i).GetComponent<UILabel>().text;
					yield return StartCoroutine (gameManager._SelectUserAccount (user_name));
					break;
				}
		
			}

		}
	}

	void UserId_Click(GameObject sender)
	{
		
		// Keeps a single selection: every row is reset to unselected and the tapped row's selected
		// marker is shown. Its label text becomes both the saved "account" and user_name before
		// gameManager switches to it.
		UIGrid grid = panelUserId.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
			grid.transform.GetChild(i).GetChild(1).gameObject.SetActive(false);
		}
		
		sender.transform.GetChild (1).gameObject.SetActive (true);
		// Saved at once so the selection survives a restart and is restored by UserIdCreate and
		// _Calendar.
		PlayerPrefs.SetString ("account", sender.transform.GetComponent<UILabel> ().text);
		PlayerPrefs.Save ();

		user_name = sender.transform.GetComponent<UILabel>().text;

		StartCoroutine (_UserId_Click ());
	}

	IEnumerator _UserId_Click()
	{
		yield return StartCoroutine (gameManager._SelectUserAccount (user_name));
	}
	
	/// <summary>
	/// Opens the registration form for this row in "Modify" mode. _btnRegister_Click loads the
	/// row's account data into the form before showing it.
	/// </summary>
	void UserId_btnModify(GameObject sender)
	{

		panelRegister.transform.localPosition = Vector3.zero;

		panelUserId.gameObject.SetActive (false);
		user_name = sender.transform.parent.GetComponent<UILabel>().text;
		strRegister = "Modify";
		
		StartCoroutine (_btnRegister_Click ());
		
	}
	
	void UserId_btnDelete(GameObject sender)
	{
		
		StartCoroutine (_UserId_btnDelete (sender));
	}

	IEnumerator _UserId_btnDelete(GameObject sender)
	{
		
		UIGrid grid = panelUserId.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		
		// Whether the deleted row was the selected one is read before the row is destroyed, so
		// that the first remaining row can take over the selection afterwards.
		GameObject go = sender.transform.parent.gameObject;
		bool isSelected = false;
		if(go.transform.GetChild(1).gameObject.activeSelf){
			isSelected = true;
		}
		
		
		string param = "device_id=" + gameManager.deviceId;
		param += "&user_name=" + sender.transform.parent.GetComponent<UILabel>().text;
		
		// The server delete is awaited but its result is not checked; the row and the name are
		// removed locally in any case.
		yield return StartCoroutine(httpRequest.SendData (DefineClass.PROJECT_URL + "/user/delete", param, 
		                                                  null, true, "GET"));
		
		if(user_nameList.Contains (sender.transform.parent.GetComponent<UILabel>().text))
		{
			user_nameList.Remove (sender.transform.parent.GetComponent<UILabel>().text);
		}
		
		
		Destroy (go);
		// Waiting one frame lets Destroy take effect, so childCount and GetChild(0) below already
		// exclude the deleted row.
		yield return new WaitForEndOfFrame();
		grid.Reposition ();
		// When the selected account is deleted and others remain, the top row becomes selected.
		// Deleting the last row leaves user_name and the saved "account" unchanged.
		if(isSelected && grid.transform.childCount > 0){
			grid.transform.GetChild (0).GetChild(0).gameObject.SetActive(false);
			grid.transform.GetChild (0).GetChild(1).gameObject.SetActive(true);
			user_name = grid.transform.GetChild(0).GetComponent<UILabel>().text;
			yield return StartCoroutine (gameManager._SelectUserAccount (user_name));
		}

		StartCoroutine (MessageBox (languageManager.RawTextDatabase["계정이 삭제되었습니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
		
		
	}

	private void OnLanguageChanged(LanguageManager languageManager)
	{
		gameManager.ApplyLangObjects (string.Empty);
	}
	
	/// <summary>
	/// Switches the screen to newStep. A step equal to curStep only clears isWorking, and -1
	/// re-applies the current step. Any other value first hides the calendar, usage and account
	/// panels, then shows what the step needs and records prevStep and curStep.
	/// </summary>
	public IEnumerator ProcessStep(int newStep = -1)
	{
		//newStep을 변경하고 싶으면 여기에!
		
		if (curStep == newStep)
		{
			Debug.Log ("curStep == newStep");
			
			isWorking = false;
			yield break;
		}

		if (newStep == -1)	newStep = curStep;


		//처리를 미리해주는게 좋겠다...싶은것은 여기서!
		panelBottomUI.gameObject.SetActive (true);
		panelCalendar.gameObject.SetActive (false);
		panelUsage.gameObject.SetActive (false);
		panelUserId.gameObject.SetActive (false);

		//신규:배경스와이핑 tween 초기화
		_obj.resetIfDisabled = false;
		// Keeps the ellipse and camera tweens where they are when their objects are disabled, so
		// hiding the settings does not snap them back.
		PT_camera.resetIfDisabled = false;

		
		//newStep으로 현재step을 처리해줘~
		switch (newStep)
		{
		case (int)SceneStep.StepMain:
			
			// Restarts the background music from the saved track on every return to the main step.
			soundManager.PlayBGM( DefineClass.MUSIC_LIST[gameManager.musicTrack] , true);

			panelMain.gameObject.SetActive (true);
			panelBottomUI.gameObject.SetActive (true);
			break;
		case (int)SceneStep.StepSetting:
			
			//신규: 계정버튼 visible true
			goUserIdBtn.SetActive(true);
			
			//신규:설정버튼 모션처리
			_obj.Play(false);
			PT_camera.Play(false);
			PT_character.Play(false);
			break;
		case (int)SceneStep.StepDevice:
			btnBluetooth_Click();
			
			break;
		case (int)SceneStep.StepUsage:
			
			panelUsage.gameObject.SetActive (true);
			panelBottomUI.gameObject.SetActive (false);
			
			break;
		}

		// Updated even for a step with no case, so that StepDeviceOff can later fall back to
		// prevStep.
		prevStep = curStep;
		curStep = newStep;
		isWorking = false;

		yield break;
	}


	//signal
	public void GoMainStep()
	{
		// Clears isWorking unconditionally, so it also releases a handler that an earlier popup
		// left busy.
		isWorking = false;

		soundManager.PlaySFX ("Sounds/effect/popup_close", false);
		StartCoroutine (ProcessStep ((int)SceneStep.StepMain));
	}

	public void btnUsage_Click()
	{
		if (isWorking) {
			return;
		}
		isWorking = true;
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		
		StartCoroutine (ProcessStep ((int)SceneStep.StepUsage));
	}

	public void btnSetting_Click()
	{
		
		if (isWorking) {
			return;
		}
		isWorking = true;

		soundManager.PlaySFX ("Sounds/effect/popup_open", false);


		//신규
		goUserIdBtn.SetActive(false);
		
		//신규
		goSlide.SetActive(false);
		
		panelSetting.gameObject.SetActive (true);

		//설정 타원형 기능구현을 위한 초기화.
		_obj.Play(true);
		PT_camera.Play (true);
		PT_character.Play(true);
		
		// Only prevStep is set, and curStep stays as it was. The settings panel stays open until
		// btnSettingClose_Click plays the tweens back.
		prevStep = (int)SceneStep.StepSetting;
		isWorking = false;
	}


	public void btnSettingClose_Click()
	{
		
		// Reverses btnSetting_Click. It shows the account button and the slide again and plays the
		// three settings tweens backwards, without touching curStep or prevStep.
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/popup_close", false);
		
		
		//신규
		goUserIdBtn.SetActive(true);
		
		//신규
		goSlide.SetActive(true);
		
		//신규:설정버튼 모션처리 
		_obj.Play(false);
		PT_camera.Play (false);
		PT_character.Play(false);
		isWorking = false;
	}


	/// <summary>
	/// isWorking stays set until btnBluetooth_Click clears it after opening the device popup and
	/// starting a scan.
	/// </summary>
	public void btnDevice_Click()
	{
		if (isWorking) {
			return;
		}
		isWorking = true;
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);

		btnBluetooth_Click();


	}

	/// <summary>
	/// Returns curStep to the step before the device popup, without showing or hiding anything.
	/// </summary>
	public void StepDeviceOff()
	{
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		curStep = prevStep;



		isWorking = false;

	}
	#region 유저정보입력
	
	public void btnUserId()
	{
		// The account popup needs the server, so it is refused while offline, before the busy flag
		// is taken.
		if (Application.internetReachability == NetworkReachability.NotReachable) {

			StartCoroutine (MessageBox (languageManager.RawTextDatabase["인터넷 연결을 확인해 주세요."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			return;
		}
		
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		
		StartCoroutine (_btnUserId ());
	}
	
	/// <summary>
	/// The popup is shown only after the list has been rebuilt and the saved account reselected, so
	/// it never opens with stale rows.
	/// </summary>
	IEnumerator _btnUserId()
	{
		yield return StartCoroutine (UserIdCreate());
		
		StartCoroutine (ShowPopup (panelUserId.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}
	
	
	public void btnUserIdClose()
	{
		if (isWorking) 
			return;
		
		isWorking = true;
		
		UIGrid grid = panelUserId.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		// Closing requires at least one account row, and the first successful close also sets
		// "isDeviceFirst" to false.
		if (grid.transform.childCount > 0) {
			
			soundManager.PlaySFX ("Sounds/effect/popup_open", false);
			PlayerPrefs.SetString ("isDeviceFirst", "false");
			PlayerPrefs.Save ();
			
			ClosePopup ();	
			isWorking = false;
		} else {
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["계정을 생성해 주세요."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			isWorking = false;
		}
	}
	
	public void btnPlusAccount()
	{
		// At most five account rows are allowed; the check counts grid children, not
		// user_nameList.
		if (panelUserId.transform.Find ("Scroll View/Grid").childCount >= 5) {
			
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["더 이상 계정을 추가할 수 없습니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			
			return;
		}
		
		panelRegister.transform.localPosition = Vector3.zero;
		
		strRegister = "PlusAccount";
		panelUserId.gameObject.SetActive (false);
		
		StartCoroutine (_btnPlusAccount ());
		
	}
	
	
	IEnumerator _btnPlusAccount()
	{

		if (isWorking) {
			yield break;
		}
		
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		//My Profile Input들
		UIInput txtName = panelRegister.transform.Find ("txtName").GetComponent<UIInput> ();
		UIInput txtAge = panelRegister.transform.Find ("txtAge").GetComponent<UIInput> ();
		
		// Prefills placeholders that RegisterUser rejects ("User_name" and age 0), so a new
		// account cannot be saved until a name and an age are typed. Gender starts as "boy" and
		// the picture as the default profile texture.
		preUser_name = txtName.value = "User_name";
		Debug.Log ("preUser_name : " + preUser_name);
		txtAge.value = "0";
		
		UISprite imgGender = panelRegister.transform.Find ("lblGender/imgGender").GetComponent<UISprite> ();
		gender = "boy";
		imgGender.spriteName = gender;
		
		UITexture tempTexture = panelRegister.transform.Find ("imgProfile/texture").GetComponent<UITexture> ();
		tempTexture.mainTexture = Resources.Load("Texture/profile_img") as Texture;
		isNewProfile = false;
		
		StartCoroutine (ShowPopup (panelRegister.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}
	
	
	/// <summary>
	/// Plays the start effect and loads GameScene when its animation completes. isWorking stays set
	/// on this path, so later taps that check it are ignored.
	/// </summary>
	public void btnStart_Click (SkeletonAnimation saEffect)
	{
		Debug.Log ("=============MainScene.btnStart_Click==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/menu_next", false);
		
		//신규:체크 비활성화 관련
		saEffect.gameObject.SetActive(true);
		saEffect.state.Complete += StartEffectAnimationEnd;
	}
	void StartEffectAnimationEnd(TrackEntry trackEntry){
		Debug.Log ("=============MainScene.StartEffectAnimationEnd==========");
		Singleton<SceneManager>.Instance.LoadLevel("GameScene", null);
	}
	#endregion


	#region 디바이스물려있을때
	
	/// <summary>
	/// Places the device popup higher when the settings panel is open (y = 210) and centred
	/// otherwise, shows it and starts a new scan. It also clears isWorking for btnDevice_Click and
	/// ProcessStep.
	/// </summary>
	public void btnBluetooth_Click()
	{
		if (panelSetting.gameObject.activeSelf) {
			panelBluetooth.gameObject.transform.localPosition = new Vector3 (0, 210, 0);
		} else if (!panelSetting.gameObject.activeSelf) {
			panelBluetooth.gameObject.transform.localPosition = Vector3.zero;

		}
		StartCoroutine (ShowPopup (panelBluetooth.gameObject, "Panel - BlackMask(Clone)"));
		
		ScanDevice ();

		isWorking = false;
	}
	
	#endregion
	#region 디바이스 
	public void ScanDevice()
	{
		Debug.Log ("=============MainScene.ScanDevice==========start");

		StartCoroutine (_ScanDevice ());

		Debug.Log ("=============MainScene.ScanDevice==========end");

	}

	public IEnumerator _ScanDevice()
	{
		Debug.Log ("=============MainScene._ScanDevice==========start");
		// Each scan starts from an empty list and an empty grid, so devices from an earlier scan
		// are dropped.
		deviceList = null;
		deviceList = JSON.Parse("{}");
		
		RefreshDeviceList();
		
		// Init completes later; the coroutine polls isDone once per frame before it starts
		// scanning.
		if (!bdBluetooth.isInit) {
			bdBluetooth.Init();
			Debug.Log ("=============MainScene._ScanDevice bdBluetooth.isInit == false==========");
			
			while(!bdBluetooth.isDone){
				yield return null;
			}
		}
		
		// The callback can run once per report. Empty results, reports without a name and reports
		// of any type other than "scan" are ignored.
		bdBluetooth.StartScan ( delegate(string result) {
			Debug.Log ("=============MainScene._ScanDevice bdBluetooth.StartScan==========result:" + result);
			
			if (result == string.Empty) {
				return;
			}
			
			JSONNode tempResult = JSON.Parse(result);
			
			if (tempResult["name"].Value == string.Empty) {
				return;
			}
			
			if (tempResult["result_type"].Value == "scan") {
				bool isExists = false;
				
				for (int i=0;i<deviceList.Count;i++) {
					// Duplicates are detected by the rewritten name, not by address. Two devices
					// that share a name appear as one entry, and the first address found is kept.
					if (tempResult["name"].Value.Replace("IE Love", "Keeper").Equals(deviceList[i]["name"].Value)) {
						isExists = true;
						break;
					}
				}
				
				Debug.Log ("=============MainScene._ScanDevice bdBluetooth.StartScan==========deviceList.Count:" + deviceList.Count);
				
				if (!isExists) {
					JSONNode tempData = JSON.Parse("{}");
					// The stored name is rewritten with the same Replace used in the duplicate
					// check, so later comparisons and the grid filter see the rewritten form.
					tempData["name"] = tempResult["name"].Value.Replace("IE Love", "Keeper"); 
					tempData["address"] = tempResult["address"].Value;
					tempData["rssi"] = tempResult["rssi"].Value;
					deviceList.Add(tempData);
					
					Debug.Log ("=============MainScene._ScanDevice bdBluetooth.StartScan==========tempData :" + tempData);
					
					RefreshDeviceList();
				}
				
				Debug.Log ("=============MainScene._ScanDevice bdBluetooth.StartScan==========isExists :" + isExists);
			}
		});
		Debug.Log ("=============MainScene._ScanDevice==========end");
		yield break;
	}

	/// <summary>
	/// Stops the running scan and drops an open connection before scanning again, so the list
	/// starts empty and no row shows as connected.
	/// </summary>
	public void btnRefreshDevice_Click()
	{
		Debug.Log ("=============MainScene.btnRefreshDevice_Click==========");
		
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		bdBluetooth.StopScan ();
		
		if(gameManager.isConnected)
		{
			gameManager.bdBluetooth.DisconnectDevice ();
			gameManager.isConnected = false;
		}
		
		ScanDevice ();
	}

	public void RefreshDeviceList()
	{
		StartCoroutine (_RefreshDeviceList ());
	}
	/// <summary>
	/// Rebuilds the device rows from deviceList. It runs once per added device, so several runs can
	/// overlap, and each one destroys the rows present when it starts.
	/// </summary>
	IEnumerator _RefreshDeviceList()
	{
		Debug.Log ("=============MainScene._RefreshDeviceList==========start");
		UIGrid grid = panelBluetooth.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		for (int i = 0; i < grid.transform.childCount; i++) {
			Destroy(grid.transform.GetChild(i).gameObject);
		}
		
		yield return new WaitForEndOfFrame();
		
		grid.Reposition();
		
		bool isAdd = false;
		

		if (deviceList != null) {
			Debug.Log ("=============MainScene._RefreshDeviceList()==========deviceList != null 111");

			GameObject lblDevicePrefab  = (Resources.Load("Prefabs/lblDevice")) as GameObject;
			Debug.Log ("=============MainScene._RefreshDeviceList()==========deviceList != null 222");
			for (int i=0;i<deviceList.Count;i++) {
				// Only devices whose name contains "Keeper" are listed. The index passed to the
				// handlers is the position in deviceList; they find their row from the sender.
				if (deviceList[i]["name"].Value.IndexOf("Keeper") == -1) {
					continue;
				}
				
				isAdd = true;
				
				// A row shows the alias that btnNameChange_Click saved under the device name when
				// one exists, and the name itself otherwise.
				UILabel lblDevice = Instantiate(lblDevicePrefab, Vector3.zero, Quaternion.identity).GetComponent<UILabel>();
				
				//name변경한게 들어있는지 확인하고,  아니면 devicename표시,   있으면 이값을 표시한다.
				if(PlayerPrefs.HasKey(deviceList[i]["name"].Value))
				{
					lblDevice.text = PlayerPrefs.GetString(deviceList[i]["name"].Value);
				}
				else
				{
					lblDevice.text = deviceList[i]["name"].Value;
				}

				Debug.Log ("=============MainScene._RefreshDeviceList()==========devicname："+deviceList[i]["name"].Value);
					
				// The deviceList index is bound as the submit argument, so a rename writes the
				// alias for that list entry, not for the row's position in the grid.
				EventDelegate del = new EventDelegate(this, "btnNameChange_Click");
				del.parameters[0].value = i;
				
				lblDevice.transform.Find("Input").GetComponent<UIInput>().onSubmit.Add(del);
				
				lblDevice.transform.parent = grid.transform;
				lblDevice.transform.localPosition = new Vector3(0, i * -10, 0);
				lblDevice.transform.localScale = new Vector3(1, 1, 1);
				
				lblDevice.gameObject.SetActive(false);
				lblDevice.gameObject.SetActive(true);
				
				// Registers btnConnect_Click with the same deviceList index as its extra argument.
				AddClickEvent1 (lblDevice.transform.Find ("btnConnect").gameObject, this, "btnConnect_Click", i);
			}
		}
		
		yield return new WaitForEndOfFrame();
		grid.Reposition();
		
		UILabel lblNoDevice = panelBluetooth.transform.Find("lblNoDevice").GetComponent<UILabel>();
		
		if (isAdd) {
			Debug.Log("=============MainScene._RefreshDeviceList()==========hide lblNoDevice.gameObject");
			lblNoDevice.gameObject.SetActive(false);
		} else {
			Debug.Log("=============MainScene._RefreshDeviceList()==========show lblNoDevice.gameObject");
			lblNoDevice.gameObject.SetActive(true);
		}
	}
	
	
	/// <summary>
	/// Saves the typed text as the display alias for deviceList[index]. The alias is keyed by the
	/// device name, so devices with the same name share it.
	/// </summary>
	public void btnNameChange_Click(int index)
	{
		Debug.Log("=============MainScene.btnNameChange_Click()==========start");
		UIGrid grid = panelBluetooth.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		
		PlayerPrefs.SetString (deviceList [index] ["name"].Value, UIInput.current.value);
		PlayerPrefs.Save();
		
		Debug.Log("=============MainScene.btnNameChange_Click()==========end");
	}
	
	
	
	public void btnConnect_Click (GameObject sender, int index)
	{
		Debug.Log ("=============MainScene.btnConnect_Click()==========start");
		
		if (isWorking){
			return;
		}	
		isWorking = true;
		
		StartCoroutine (_btnConnect_Click (sender,index));
		
		Debug.Log ("=============MainScene.btnConnect_Click()==========end");
		
	}
	
	IEnumerator _btnConnect_Click (GameObject sender, int index)
	{
		Debug.Log ("=============MainScene._btnConnect_Click()==========start");
		
		UIGrid grid = panelBluetooth.transform.Find("Scroll View/Grid").GetComponent<UIGrid>();
		
		// While connected, a tap disconnects only on the row of the connected address, and taps on
		// other rows do nothing. This keeps at most one device connected.
		if (gameManager.isConnected)
		{
			if (gameManager.lastDevice == deviceList[index]["address"].Value)
			{
				bdBluetooth.DisconnectDevice ();
				sender.transform.parent.GetChild(0).GetComponent<UISprite>().spriteName = "connect";
				gameManager.isConnected = false;
			}
			isWorking = false;
			yield break;
		}
		
		// Scanning stops before connecting; a new scan needs btnRefreshDevice_Click or reopening
		// the popup.
		bdBluetooth.StopScan ();
		
		// The callback keeps the tapped sender and index. Connect and disconnect reports therefore
		// update that row's first child sprite, and a connect saves the address as
		// gameManager.lastDevice.
		bdBluetooth.ConnectDevice (deviceList[index]["address"].Value, delegate(string result) {
			
			Debug.Log ("=============MainScene._btnConnect_Click()==========result:" + result);	
			
			if (result != string.Empty)
			{
				JSONNode tempResult = JSON.Parse(result);
				// Callbacks may report "connect" or "disconnect" at any later time. The sprite of
				// the tapped row follows them.
				if (tempResult["result_type"].Value == "connect")
				{
					gameManager.isConnected = true;
					gameManager.lastDevice = deviceList[index]["address"].Value;
					gameManager.SaveUserSetting ();

					if (gameManager.isConnected)
					{
						sender.transform.parent.GetChild(0).GetComponent<UISprite>().spriteName = "connect_ok";
						StartCoroutine (MessageBox (languageManager.RawTextDatabase["연결되었습니다."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
						
					}else{
						sender.transform.parent.GetChild(0).GetComponent<UISprite>().spriteName = "connect";
						StartCoroutine (MessageBox (languageManager.RawTextDatabase["연결실패"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));

					}
					
				}else if (tempResult["result_type"].Value == "disconnect")
				{
					gameManager.isConnected = false;
					
					if (gameManager.isConnected)
					{
						sender.transform.parent.GetChild(0).GetComponent<UISprite>().spriteName = "connect_ok";
					}else{
						sender.transform.parent.GetChild(0).GetComponent<UISprite>().spriteName = "connect";
					}
				}
			}
		});
		// isWorking is cleared as soon as the request is sent, not when the callback reports a
		// result.
		isWorking = false;
		Debug.Log ("=============MainScene._btnConnect_Click()==========end");
	}
	
	#endregion
	#region 나의 체험 단계 프로필

	public void btnRegister_Click()
	{



		if (Application.internetReachability == NetworkReachability.NotReachable) {
			
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["인터넷 연결을 확인해 주세요."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			return;
		}
		
		if (isWorking) {
			return;
		}
		
		isWorking = true;
		
		// Opened from settings, the form sits at y = 245, while UserId_btnModify and
		// btnPlusAccount centre it. strRegister is left as it is, so RegisterUser takes whatever
		// branch the current mode selects.
		panelRegister.transform.localPosition = new Vector3 (0, 245, 0);
	
		StartCoroutine (_btnRegister_Click ());
	}

	IEnumerator _btnRegister_Click()
	{
		Debug.Log ("=============MainScene._btnRegister_Click==========");
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		
		
		// When no account has been chosen yet, the name "user_id" is selected. The form is then
		// filled from whatever gameManager.userInfo holds after the selection.
		if (user_name == string.Empty) {
			user_name = "user_id";
		}
		yield return StartCoroutine (gameManager._SelectUserAccount (user_name));

		JSONNode userInfo = gameManager.userInfo;
		
		UIInput txtName = panelRegister.transform.Find ("txtName").GetComponent<UIInput> ();
		UIInput txtAge = panelRegister.transform.Find ("txtAge").GetComponent<UIInput> ();
		
		// The loaded name becomes preUser_name, so saving without renaming passes the duplicate
		// check and the rename finds this row.
		preUser_name = txtName.value = userInfo["user_name"].Value;


		Debug.Log("preUser_name : " + preUser_name);
		txtAge.value = userInfo["age"].Value;
		
		
		// The server's numeric gender maps 0 to "girl" and any other value to "boy".
		if (userInfo["gender"].AsInt == 0) {
			gender = "girl";
		} else {
			gender = "boy";
		}
		
		UISprite imgGender = panelRegister.transform.Find ("lblGender/imgGender").GetComponent<UISprite> ();
		imgGender.spriteName = gender;
		isNewProfile = false;
		
		// The picture is loaded only when a profile URL exists. On a download error the previous
		// texture stays, so the form can show an earlier account's picture.
		if (userInfo["profile_url"].Value != string.Empty) {
			UITexture tempTexture = panelRegister.transform.Find ("imgProfile/texture").GetComponent<UITexture> ();
			
			string url = DefineClass.PROJECT_URL + "/" + userInfo["profile_url"].Value;
			
			WWW www = new WWW (url);
			yield return www;
			
			if (www.error == null && www.texture != null && tempTexture != null) {
				tempTexture.mainTexture = www.texture;
			}
		}
		
		StartCoroutine (ShowPopup (panelRegister.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}



	
	/// <summary>
	/// Toggles between the two gender values; any value other than "boy" becomes "boy".
	/// </summary>
	public void btnGender_Click()
	{
		Debug.Log ("=============MainScene.btnGender_Click==========");
		
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UISprite imgGender = panelRegister.transform.Find ("lblGender/imgGender").GetComponent<UISprite> ();
		if (gender != "boy") {
			gender = "boy";
			imgGender.spriteName = gender;
		} else {
			gender = "girl";
			imgGender.spriteName = gender;
		}
	}

	public void btnChangeProfile_Click()
	{
		Debug.Log ("=============MainScene.btnChangeProfile_Click==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		//PickImage
		bdImagePicker.PickImage(delegate(string result) {
			if (result == string.Empty) {
				isWorking = false;
				return;
			}
			
			// The picker reports a file path, or an empty string when cancelled, which only
			// releases isWorking.
			byte[] t = File.ReadAllBytes (result);
			// The 2×2 size is only a start value: LoadImage replaces it with the picture's own
			// size, and the texture is then scaled to 128×128 and kept as PNG bytes for upload.
			Texture2D tempTexture = new Texture2D (2, 2, TextureFormat.RGB24, false);
			tempTexture.LoadImage (t);
			tempTexture = gameManager.ResizeTexture (tempTexture,GameManager.ImageFilterMode.Average, 128, 128);
			
			UITexture tx = panelRegister.transform.Find ("imgProfile/texture").GetComponent<UITexture> ();
			
			tx.mainTexture = tempTexture;
			newProfileData = tempTexture.EncodeToPNG ();
			
			isWorking = false;
			isNewProfile = true;
		});
	}
	
	public void btnRegisterUser_Click()
	{
		Debug.Log ("=============MainScene.btnRegisterUser_Click==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		StartCoroutine (RegisterUser ());
	}
	//프로필 글씨 고유값
	IEnumerator RegisterUser()
	{
		Debug.Log ("=============MainScene.RegisterUser==========111");
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIInput txtName = panelRegister.transform.Find ("txtName").GetComponent<UIInput> ();
		UIInput txtAge = panelRegister.transform.Find ("txtAge").GetComponent<UIInput> ();
		
		Debug.Log ("MainScene.RegisterUser-->txtName:" + txtName.value);
		Debug.Log ("MainScene.RegisterUser-->txtAge:" + txtAge.value);
		
		
		// Checks run in this order: name, then age, then uniqueness. Each failure shows a message,
		// clears isWorking and ends without closing the form.
		if (txtName.value == string.Empty || txtName.value == "User_name") {
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["이름을 입력하세요."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			isWorking = false;
			yield break;
		}
		
		if (txtAge.value == string.Empty || int.Parse(txtAge.value) == 0) {
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["나이를 입력하세요."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			isWorking = false;
			yield break;
		}
		Debug.Log ("=============MainScene.RegisterUser==========222");
		Debug.Log("Input의 값 : " + txtName.value);
	
		// A name equal to another account row fails. The name the form was opened with passes, so
		// an edit without renaming is allowed.
		for (int i = 0 ; i < user_nameList.Count; i++) {
			
			if (user_nameList[i]==txtName.value && preUser_name != txtName.value) {

				StartCoroutine (MessageBox (languageManager.RawTextDatabase["이름이 중복되었습니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
				isWorking = false;
				yield break;
				
			}
			
		}

		// The query string starts with a leading "&" and takes the values as typed. Gender goes
		// out as 1 for "boy" and 0 otherwise.
		string param = string.Empty;

		param += "&device_id=" + gameManager.deviceId;
		param += "&user_name=" + txtName.value;
		param += "&age=" + txtAge.value;
		param += "&gender=" + (gender == "boy" ? 1 : 0);

		Debug.Log ("=============MainScene.RegisterUser==========param：" + param);
	
		if(isNewProfile)
		{
			yield return new WaitForEndOfFrame();
			
			WWWForm form = new WWWForm();
			// The picture upload is tied to the current userInfo's user_id and sent as
			// "uploadFile" in PNG. Only a success result adds the returned path as profile_url; a
			// failed upload still saves the rest of the profile without it.
			form.AddField("user_id", (string)gameManager.userInfo["user_id"]);
			
			form.AddBinaryData("uploadFile", newProfileData, gameManager.deviceId, "image/png");
			
			WWW w = new WWW(DefineClass.PROJECT_URL + "/upload/profile", form);
			yield return w;
			if (w.error == null)
			{
				httpRequest.ParseResult(ref resultCode, ref resultData, w.text);
				
				if (resultCode == DefineClass.SUCCESS)
				{
					string path = resultData.Value;
					
					param += "&profile_url=" + path;
				}else{
					Debug.Log ("이미지 실패 : " + resultData.Value);
				}
			}else{
				
				Debug.Log ("error: " + w.error);
			}
			isNewProfile = false;
		}
		
		// In every mode the form closes and the typed name is saved as the chosen account before
		// the server answers.
		ClosePopup ();
		PlayerPrefs.SetString ("account", txtName.value);
		PlayerPrefs.Save ();
		// For "Modify" the old name is sent as preUser_name so the server can find the account.
		// isWorking stays set until the response callback runs.
		if (strRegister == "Modify") {
			Debug.Log ("=============MainScene.RegisterUser==========Modify");
			param += "&preUser_name=" + preUser_name;
			StartCoroutine (httpRequest.SendData(DefineClass.PROJECT_URL + "/user/userAccountUpdate", param, 
			                                     delegate(string result) {
				isWorking = false;
				
				httpRequest.ParseResult (ref resultCode, ref resultData, string.Empty);
				
				if (resultCode == DefineClass.SUCCESS) {
					gameManager.userInfo ["age"] = txtAge.value;
					gameManager.userInfo["user_name"] = txtName.value;
					gameManager.userInfo["gender"] = (gender == "boy" ? 1 : 0).ToString();
					user_name = txtName.value;
					
					StartCoroutine (MessageBox (languageManager.RawTextDatabase["등록되었습니다."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
					
					UIGrid grid = panelUserId.transform.Find ("Scroll View/Grid").GetComponent<UIGrid>();
					
					for (int i = 0; i < grid.transform.childCount; i++) {
						if (grid.transform.GetChild(i).GetComponent<UILabel>().text == preUser_name) {
							grid.transform.GetChild(i).GetComponent<UILabel>().text = txtName.value;
							break;
						}
						
					}
						
				}else{
					
					StartCoroutine (MessageBox (languageManager.RawTextDatabase["네트워크 오류입니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
				}
				
				
			}, true, "GET"));
		} else if (strRegister == "PlusAccount") {
			// Adding an account waits for its creation and selection, then appends a row for it
			// and marks only the new row as selected.
			Debug.Log ("=============MainScene.RegisterUser==========PlusAccount");
			
			yield return StartCoroutine (gameManager._PlusAccount (param));
		
			user_name = txtName.value;
		
			yield return StartCoroutine (gameManager._SelectUserAccount (user_name));
			
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["등록되었습니다."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
					
		   	UIGrid grid = panelUserId.transform.Find ("Scroll View/Grid").GetComponent<UIGrid>();
			
			GameObject go_lbUserIdPrefab  = Resources.Load("Prefabs/lbUserId") as GameObject;
			UILabel lbUserId = Instantiate (go_lbUserIdPrefab, Vector3.zero, Quaternion.identity)
				.GetComponent<UILabel> ();
			lbUserId.transform.parent = grid.transform;
			lbUserId.transform.localScale = Vector3.one;
			
			AddClickEvent0 (lbUserId.transform.Find ("btnDelete").gameObject, this, "UserId_btnDelete");
			AddClickEvent0 (lbUserId.transform.Find ("btnModify").gameObject, this, "UserId_btnModify");
			AddClickEvent0 (lbUserId.gameObject, this, "UserId_Click");
			
			lbUserId.text = txtName.value;
			
			// The loop includes the new row, which is switched back to selected just below.
			for(int i = 0; i < grid.transform.childCount;i++)
			{
				grid.transform.GetChild(i).GetChild (0).gameObject.SetActive (true);
				grid.transform.GetChild(i).GetChild (1).gameObject.SetActive (false);
				
				
			}
			
			lbUserId.transform.GetChild (0).gameObject.SetActive (false);
			lbUserId.transform.GetChild (1).gameObject.SetActive (true);
			
			grid.Reposition ();
			isWorking = false;

			// On first use the new account also becomes the saved and selected one through
			// _UserId_Click.
			if(PlayerPrefs.GetString("isDeviceFirst","true").Equals("true"))
			{
				PlayerPrefs.SetString ("account", lbUserId.text);
				PlayerPrefs.Save ();
				user_name = lbUserId.text;
				StartCoroutine (_UserId_Click ());
			}
		
		} else {
			
			// Plain profile update. On success, userInfo and the matching row label take the typed
			// values.
			Debug.Log ("=============MainScene.RegisterUser==========update");
			StartCoroutine (httpRequest.SendData(DefineClass.PROJECT_URL + "/user/update", param, 
			                                     delegate(string result) {
				isWorking = false;
				
				httpRequest.ParseResult (ref resultCode, ref resultData, string.Empty);
				
				if (resultCode == DefineClass.SUCCESS) {
					gameManager.userInfo["age"] = txtAge.value;
					gameManager.userInfo["user_name"] = txtName.value;
					gameManager.userInfo["gender"] = (gender == "boy" ? 1 : 0).ToString();
					user_name = txtName.value;
					
					StartCoroutine (MessageBox (languageManager.RawTextDatabase["등록되었습니다."], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
					
					UIGrid grid = panelUserId.transform.Find ("Scroll View/Grid").GetComponent<UIGrid>();
					
					for (int i = 0; i < grid.transform.childCount; i++) {
						if (grid.transform.GetChild(i).GetComponent<UILabel>().text == preUser_name) {
							grid.transform.GetChild(i).GetComponent<UILabel>().text = txtName.value;
							break;
						}
						
					}
					
				}else{
					
					StartCoroutine (MessageBox (languageManager.RawTextDatabase["네트워크 오류입니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
				}
				
				
			}, true, "GET"));
		}
		
		// Runs before the HTTP callbacks, so the local name list holds the new name whatever the
		// server answers.
		if (user_nameList.Contains(preUser_name)) {
			user_nameList.Remove(preUser_name);
			user_nameList.Add(txtName.value);
			
		} else {
			user_nameList.Add (txtName.value);
		}
		
		strRegister = string.Empty;
		
		// Any completed save ends the first-use state; this write is not followed by
		// PlayerPrefs.Save here.
		PlayerPrefs.SetString ("isDeviceFirst", "false");
	}
	#endregion
	#region 공유기능
	
	public void btnShare_Click()
	{
		Debug.Log ("=============MainScene.btnShare_Click==========");
		StartCoroutine (_btnShare_Click ());
	}
	
	/// <summary>
	/// Fetches the ranking, picks the score that matches the count and passes a message in the
	/// current language to the share link. Languages without a branch share nothing, and isWorking
	/// is cleared either way.
	/// </summary>
	IEnumerator _btnShare_Click()
	{
		Debug.Log ("=============MainScene._btnShare_Click==========");
		
		string url = DefineClass.PROJECT_URL + "/score/getRankList";
		
		yield return StartCoroutine (httpRequest.SendData (url, string.Empty, null, true, "GET"));
		
		httpRequest.ParseResult (ref resultCode,ref resultData, string.Empty);
		
		if (resultCode == DefineClass.SUCCESS) {
			
			JSONNode myRank = resultData["my_rank"];
			
			//카운트에 맞는 점수를 공유
			string score;
			// Count "2" shares score_1, "3" shares score_2, and any other value, including "1" or
			// an empty string, shares score_3. For counts 2 and 3 this matches the calendar's star
			// choice.
			switch (myRank["count"].Value) {
			case "2":
				score = myRank["score_1"].Value;
				break;
			case "3":
				score = myRank["score_2"].Value;
				break;
			default:
				score = myRank["score_3"].Value;
				break;
			}
			
			string lang = gameManager.lang;
			
			if (lang == "kr") {
				gameManager.bdShareLink.ShareLink(gameManager.userInfo["user_name"].Value + "님의 양치질 점수가 " + 
				                                  score + "점을 달성했어요. 축하해주세요! - http://www.brushing-share.example" , null);
			} else if (lang == "en" || lang == "en_angle" || lang == "es" || lang == "pt" || lang == "de") {
				gameManager.bdShareLink.ShareLink("the " + gameManager.userInfo["user_name"].Value + 
				                                  " score of " + score + 
				                                  "points is reached， Congratulations! - http://www.brushing-share.example" , null);
			} else if (lang == "zh-CN") {
				gameManager.bdShareLink.ShareLink(gameManager.userInfo["user_name"].Value + "宝宝这次得分 " + 
				                                  score + "分了，大家来庆祝一下吧! - http://www.brushing-share.example" , null);
			} else if (lang == "jp") {
				gameManager.bdShareLink.ShareLink(gameManager.userInfo["user_name"].Value + "さんの歯磨き点数が " + 
				                                  score + "点を達成しました。\u00A0祝ってください! - http://www.brushing-share.example" , null);
			}
		}
		isWorking = false;
	}
	#endregion

	#region 배경음악
	
	/// <summary>
	/// Marks the button named like the current background key, so the grid children must be named
	/// "btn_1" to "btn_5" for Find to succeed.
	/// </summary>
	public void btnBackground()
	{
		Debug.Log ("=============MainScene.btnBackground==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		
		UIGrid grid = panelBackground.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		grid.transform.Find (gameManager.background).GetChild (0).gameObject.SetActive (true);
		StartCoroutine (ShowPopup(panelBackground.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}
	
	/// <summary>
	/// The button's object name becomes the background key; it is saved and picks the Spine asset
	/// through the same mapping as Start.
	/// </summary>
	public void btnBackground_Click(GameObject sender)
	{
		Debug.Log ("=============MainScene.btnBackground_Click==========");
		gameManager.background = sender.gameObject.name;

		gameManager.SaveUserSetting ();
		
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelBackground.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		grid.transform.Find (sender.gameObject.name).GetChild (0).gameObject.SetActive (true);

		if( gameManager.background.Equals("btn_1") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/land_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_2") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/sea_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_3") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/space_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_4") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/island_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_5") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/snow_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}
		
		saBackground.Initialize (true);
	}
	#endregion	
	#region 노래
	
	public void btnMusic_Click()
	{
		Debug.Log ("=============MainScene.btnMusic_Click==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		StartCoroutine (_btnMusic_Click ());
	}
	
	/// <summary>
	/// The music list is rebuilt each time it opens, with one row per MUSIC_LIST entry whose click
	/// handler receives the track index.
	/// </summary>
	IEnumerator _btnMusic_Click()
	{
		Debug.Log ("=============MainScene._btnMusic_Click==========");
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);

		UIGrid grid = panelMusic.transform.Find ("Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			Destroy(grid.GetChild(i).gameObject);
		}
		
		yield return new WaitForEndOfFrame();
		
		int newTrack = gameManager.musicTrack;
		
		// The saved track is clamped to the list range only for marking the row. For example, a
		// saved 9 with six tracks marks row 5, and a negative value marks row 0.
		if(newTrack >= DefineClass.MUSIC_LIST.Count){
			newTrack = DefineClass.MUSIC_LIST.Count-1;
		}
		
		if(newTrack < 0){
			newTrack = 0;
		}
		GameObject lblMusic = Resources.Load("Prefabs/lblMusic_0830") as GameObject;
		
		for (int i = 0; i < DefineClass.MUSIC_LIST.Count; i++)
		{
			UILabel tempLblMusic = Instantiate(lblMusic, Vector3.zero, Quaternion.identity).GetComponent<UILabel>();
			tempLblMusic.transform.parent = grid.transform;
			tempLblMusic.transform.localScale = new Vector3(1, 1, 1);
			tempLblMusic.transform.localPosition = new Vector3(0, -10 * i, 0);
			
			AddClickEvent1(tempLblMusic.gameObject, this, "lblMusic_Click", i);
			
			tempLblMusic.text = DefineClass.MUSIC_LIST[i];
			
			if ( i == newTrack )
			{
				tempLblMusic.transform.GetChild(0).gameObject.SetActive(true);
			}
			
		}
		
		grid.Reposition ();
		yield return new WaitForEndOfFrame();
		
		UISprite imgSwitch = panelMusic.transform.Find ("imgSwitch").GetComponent<UISprite> ();
		if (gameManager.useMusic == 1) {
			imgSwitch.spriteName = "switch";
		} else {
			imgSwitch.spriteName = "off";
		}
		
		StartCoroutine (ShowPopup(panelMusic.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}
	
	/// <summary>
	/// Flips useMusic between 1 and 0, saves it, and starts or stops the background music to match.
	/// </summary>
	public void btnMusicSwitch_Click()
	{
		Debug.Log ("=============MainScene.btnMusicSwitch_Click==========");
		gameManager.useMusic = (gameManager.useMusic == 1 ? 0 : 1);
		gameManager.SaveUserSetting ();
		
		UISprite imgSwitch = panelMusic.transform.Find ("imgSwitch").GetComponent<UISprite> ();
		
		if (gameManager.useMusic == 1) {
			imgSwitch.spriteName = "switch";

			soundManager.PlayBGM( DefineClass.MUSIC_LIST[gameManager.musicTrack] , true);
			
		} else {
			imgSwitch.spriteName = "off";
			soundManager.StopBGM();
		}
	}
	

	/// <summary>
	/// Grid order must equal track order, since the i-th child is marked for track i. The chosen
	/// track starts playing right away.
	/// </summary>
	public void lblMusic_Click(GameObject sender, int newTrack)
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		gameManager.musicTrack = newTrack;
		gameManager.SaveUserSetting ();
		
		UIGrid grid = panelMusic.transform.Find ("Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			if (i == newTrack) {
				grid.transform.GetChild (i).transform.GetChild (0).gameObject.SetActive (true);
			} else {
				grid.transform.GetChild (i).transform.GetChild (0).gameObject.SetActive (false);
			}
		}

		//신규:이제 노래 선곡 바로 재생~
		soundManager.PlayBGM( DefineClass.MUSIC_LIST[gameManager.musicTrack] , true);
		
	}
	
	#endregion
	#region 언어선택
	
	/// <summary>
	/// The language button is found as "btnLang_" plus the current code, so the buttons must be
	/// named with the exact codes the handlers below store.
	/// </summary>
	public void btnLanguage_Click()
	{
		Debug.Log ("=============MainScene.btnLanguage_Click==========");
		if (isWorking) {
			return;
		}
		isWorking = true;
		
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		StartCoroutine (ShowPopup (panelLanguage.gameObject, "Panel - BlackMask(Clone)"));
		isWorking = false;
	}
	#endregion
	#region 달력

	public void btnMainCalendar()
	{
			Debug.Log ("=============MainScene.btnMainCalendar==========");
			StartCoroutine (_Calendar (true));
	}
	/// <summary>
	/// The calendar waits for gameManager to register the user and for the saved account, if any,
	/// to be selected, so both months show that account's data.
	/// </summary>
	IEnumerator _Calendar(bool _isMain)
	{

		yield return StartCoroutine (gameManager.RegisterUser ());

		string account = PlayerPrefs.GetString ("account", "-1");

		if (account != "-1") {
			yield return StartCoroutine (gameManager._SelectUserAccount (account));
		}
		          
		soundManager.PlaySFX ("Sounds/effect/popup_open", false);

		// Opened from the main screen the panel is centred, otherwise it sits at y = 225.
		if(_isMain)
		{
			panelCalendar.transform.localPosition = Vector3.zero;
		}
		else if(!_isMain)
		{
			panelCalendar.transform.localPosition = new Vector3 (0, 225, 0);
		}
		

		panelCalendar.gameObject.SetActive (true);

		// Both months are drawn, each by its own coroutine: RefreshCalandar fills
		// panelCurrCalendar and PrevCalander fills panelPrevCalendar.
		RefreshCalandar (-1, -1);

		PrevCalander (-1,-1);

	}
		
	/// <summary>
	/// Hides the calendar and releases isWorking.
	/// </summary>
	public void OffCalander()
	{
		isWorking = false;

		soundManager.PlaySFX ("Sounds/effect/popup_close", false);

		panelCalendar.gameObject.SetActive (false);
	}

	
	/// <summary>
	/// Removes the day popup if one has been created under the scene root.
	/// </summary>
	public void btnCalDayClose()
	{

		soundManager.PlaySFX ("Sounds/effect/popup_close", false);

		if (this.transform.root.Find ("PanelCalDay(Clone)") != null) {
			Destroy(this.transform.root.Find ("PanelCalDay(Clone)").gameObject);
		}
	}
	#endregion

	
	/// <summary>
	/// Closing any popup also stops the Bluetooth scan and disconnects a connected device, so
	/// closing the account or register form cancels a connection as well.
	/// </summary>
	public void btnClosePopup_Click()
	{
		//신규:고객응대 항목 3번 계정 등록시에도 블루투스 취소하게 설정
		isWorking = false;
		
		bdBluetooth.StopScan ();
		if(gameManager.isConnected)
		{
			gameManager.bdBluetooth.DisconnectDevice ();
			gameManager.isConnected = false;
		}
		ClosePopup ();

		Debug.Log ("=============MainScene.btnClosePopup_Click==========hide btnUserId()");

	}
	
	/// <summary>
	/// Every language handler follows one pattern: clear all check marks, store and save the code,
	/// mark its button, then let languageManager switch texts. That switch reaches
	/// OnLanguageChanged through the callback set in Start.
	/// </summary>
	public void btnLangKr_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "kr";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	public void btnLangEn_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "en";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	//신규: 언어버튼 3가지 추가
	public void btnLangZh_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "zh-CN";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	public void btnLangJp_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "jp";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	public void btnLangEs_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "es";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}

	public void btnLangEs_Angle_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "es_angle";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	public void btnLangDe_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "de";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	
	public void btnLangPt_Click()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);
		
		UIGrid grid = panelLanguage.transform.Find ("Scroll/Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			grid.GetChild (i).GetChild (0).gameObject.SetActive (false);
		}
		gameManager.lang = "pt";
		gameManager.SaveUserSetting ();
		
		grid.transform.Find ("btnLang_" + gameManager.lang).GetChild (0).gameObject.SetActive (true);
		
		languageManager.ChangeLanguage (gameManager.lang);
	}
	
	/// <summary>
	/// Turns to the next page and is ignored while a turn is still running. The index stops at the
	/// last page.
	/// </summary>
	public void btnUsagePageNextTween()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);

		if(!Usage_tweenfinish)
		{
			Usage_StatePage++;
			if(Usage_StatePage > TP_PanelUsage.Length - 1)
			{
				Usage_StatePage = TP_PanelUsage.Length - 1;	
			}
		
			for(int i = 0; i < TP_PanelUsage.Length ; i++)
			{
				TP_PanelUsage[i].enabled = true;
				// The first turn uses the targets set in Start. Later turns move each target one
				// width left and start from where the page is now; for example, page 2 sits at
				// 1310 after the first turn and moves to 0 on the second.
				if(Usage_btnonce)
				{
					TP_PanelUsage[i].to -= new Vector3(1310,0,0);
					TP_PanelUsage[i].from = TP_PanelUsage[i].transform.localPosition;
					
				}
				TP_PanelUsage[i].ResetToBeginning();
				TP_PanelUsage[i].PlayForward();
			}
			
			Usage_btnonce = true;
			Usage_tweenfinish = true;
		}
	}
	
	/// <summary>
	/// Mirrors btnUsagePageNextTween: the index stops at 0, and later turns move each target one
	/// width right.
	/// </summary>
	public void btnUsagePageBackTween()
	{
		soundManager.PlaySFX ("Sounds/effect/menu_click", false);

		if(!Usage_tweenfinish)
		{
			Usage_StatePage--;
			if(Usage_StatePage < 0)
			{
				Usage_StatePage = 0;	
			}
			
			for(int i = 0; i < TP_PanelUsage.Length ; i++)
			{
				TP_PanelUsage[i].enabled = true;
				if(Usage_btnonce)
				{
					TP_PanelUsage[i].to += new Vector3(1310,0,0);
					TP_PanelUsage[i].from = TP_PanelUsage[i].transform.localPosition;
				}
				TP_PanelUsage[i].ResetToBeginning();
				TP_PanelUsage[i].PlayForward();
			}
			
			Usage_btnonce = true;
			Usage_tweenfinish = true;
			
		}
	}
	
	/// <summary>
	/// On the first and last pages this disables the button that would go past the edge; on middle
	/// pages it enables both. Clearing Usage_tweenfinish allows the next turn.
	/// </summary>
	public void PageTweenFinish()
	{
		if(Usage_StatePage == 0)
		{
			Usage_sprite[0].spriteName = "back_off";
            Usage_Collide[0].enabled = false;
			
			Usage_sprite[1].spriteName = "back";
            Usage_Collide[1].enabled = true;
		}
		else if(Usage_StatePage == TP_PanelUsage.Length - 1)
		{
			Usage_sprite[0].spriteName = "back";
            Usage_Collide[0].enabled = true;
			
			Usage_sprite[1].spriteName = "back_off";
            Usage_Collide[1].enabled = false;
		}
		else
		{
			Usage_sprite[0].spriteName = "back";
            Usage_Collide[0].enabled = true;
			
			Usage_sprite[1].spriteName = "back";
            Usage_Collide[1].enabled = true;
		}
		
		Usage_tweenfinish = false;
	}
	
	//어사지 초기화.
	public void Usage_init()
	{
		
	
		// Restores the four-page start layout and tweens and sets the index back to 0;
		// GO_PanelUsage needs at least four entries.
		GO_PanelUsage[0].transform.localPosition = new Vector3(0, 0, 0);
		GO_PanelUsage[1].transform.localPosition = new Vector3(1310, 0, 0);
		GO_PanelUsage[2].transform.localPosition = new Vector3(2620, 0, 0);
		GO_PanelUsage[3].transform.localPosition = new Vector3(3930, 0, 0);
		
		for(int i = 0; i < TP_PanelUsage.Length ; i++)
		{
			TP_PanelUsage[i].from = new Vector3((i)*1310, 0, 0);
			TP_PanelUsage[i].to = new Vector3(-1310+(i)*1310, 0, 0);
			
			TP_PanelUsage[i].enabled = false;
		}
		
		Usage_StatePage = 0;
		Usage_btnonce = false;
		PageTweenFinish();

	}

	#region 달력

	/// <summary>
	/// Shows the previous month by playing both calendar tweens forward, then disables the left
	/// button and enables the right one.
	/// </summary>
	public void btnCalanderTween()
	{

		soundManager.PlaySFX ("Sounds/effect/menu_click", false);

		Singleton<GameManager>.Instance.isCurrentCalendar = false;
		PT_PanelCalander.Play(true);
		PT_PanelPrevCalander.Play(true);

	
		panelCalendar.transform.Find ("Left").GetComponent<UISprite> ().spriteName = "back_off";
		panelCalendar.transform.Find ("Left").GetComponent<BoxCollider2D> ().enabled = false;
		
		panelCalendar.transform.Find ("Right").GetComponent<UISprite> ().spriteName = "back";
		panelCalendar.transform.Find ("Right").GetComponent<BoxCollider2D> ().enabled = true;
	}
	public void btnPrevCalanderTween()
	{

		soundManager.PlaySFX ("Sounds/effect/menu_click", false);

		Singleton<GameManager>.Instance.isCurrentCalendar = true;
		PT_PanelCalander.Play(false);
		PT_PanelPrevCalander.Play(false);


		panelCalendar.transform.Find ("Left").GetComponent<UISprite> ().spriteName = "back";
		panelCalendar.transform.Find ("Left").GetComponent<BoxCollider2D> ().enabled = true;
		
	    panelCalendar.transform.Find ("Right").GetComponent<UISprite> ().spriteName = "back_off";
		panelCalendar.transform.Find ("Right").GetComponent<BoxCollider2D> ().enabled = false;

	}
	/// <summary>
	/// The previous month is taken from today's month. January steps back a year and uses 13, so
	/// the month passed on is 12; January of year y therefore draws December of y-1.
	/// </summary>
	public void PrevCalander(int year = -1, int month = -1)
	{
		if(year == -1)
			year = System.DateTime.Today.Year;
		
		if(month == -1)
			month = System.DateTime.Today.Month;
		
		
		month = System.DateTime.Today.Month;
		
		if(month == 1)
		{
			year--;
			month = 13;
		}
		
		StartCoroutine (_RefreshCalandar (panelPrevCalendar, year, month-1));
		
	}
	/// <summary>
	/// The current panel is drawn for today's month in the given year.
	/// </summary>
	public void RefreshCalandar(int year = -1, int month = -1)
	{
		if(year == -1)
			year = System.DateTime.Today.Year;
		
		if(month == -1)
			month = System.DateTime.Today.Month;
		
		StartCoroutine (_RefreshCalandar (panelCurrCalendar, year, System.DateTime.Today.Month));
	}
	
	/// <summary>
	/// Fills one month panel: title and user header, profile picture, weekday offset, day cells and
	/// score stars from the server. It then shows the panel and clears isWorking. A failed score
	/// request shows an error and leaves the grid empty.
	/// </summary>
	private IEnumerator _RefreshCalandar(UIPanel _panel,int year, int month)
	{	
		
		int leapYearCnt = 0;
		
		UILabel lblMonth = _panel.transform.Find ("lblMonth").GetComponent<UILabel> ();
		lblMonth.text = languageManager.RawTextDatabase[month + "월"];
		
		UILabel lblName = _panel.transform.Find ("lblName").GetComponent<UILabel> ();
		userInfo = gameManager.userInfo;
		
		lblName.text = userInfo["age"].Value + languageManager.RawTextDatabase[ "세" ] + " " + userInfo["user_name"].Value;
		
		UISprite imgGender = lblName.transform.Find ("imgGender").GetComponent<UISprite> ();
		
		int gender = 0;
		
		if (int.TryParse(userInfo["gender"].Value, out gender)) {
			if (gender == 1) {
				imgGender.spriteName = "boy";
			} else {
				imgGender.spriteName = "girl";
			}
		} else {
			imgGender.spriteName = "girl";
		}
		
		UITexture tempTexture = lblName.transform.Find ("imgProfile/texture").GetComponent<UITexture> ();
		
		string profileUrl = DefineClass.PROJECT_URL + "/" + userInfo ["profile_url"].Value;
		
		WWW www = new WWW(profileUrl);
		yield return www;

		if (www.error == null && www.texture != null && userInfo["profile_url"].Value != string.Empty && tempTexture != null) {
			tempTexture.mainTexture = www.texture;
		}
		
		
		// Counts the leap years before the given year, so the offset covers every day from year 1.
		for(int i = 1 ; i < year ;i++)
		{
			leapYearCnt += LeapYear(i);	
		}
		
	
		
		List<int> monthDays = new List<int>() { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
		
		if (LeapYear(year) == 1) {
			monthDays [1] = 29;
		}
		
		// The first weekday column follows from this count. For year 5, month 3: 5*365 + 1 leap
		// year + 59 days = 1885, and 1885 % 7 = 2. The first two cells stay blank and day 1 lands
		// in column 2.
		int dayCount = 0;
		for(int i = 0 ; i < month-1 ;i++)
		{
			dayCount += monthDays[i];
		}
		
		//신규; 시작 요일 call, 7단위 remainder 값 for문으로 돌리기
		int startWeek = (year * 365 + leapYearCnt + dayCount) % 7;
		
		UIGrid grid = _panel.transform.Find ("Grid").GetComponent<UIGrid> ();
		for (int i = 0; i < grid.transform.childCount; i++) {
			Destroy(grid.GetChild(i).gameObject);
		}
		
		yield return new WaitForEndOfFrame();
		
		// Scores are requested by gameManager.user_id; a month other than today's adds
		// "param=prev" to ask for the previous month.
		string param = "realUser_id=" + gameManager.user_id;
		
		//신규:  현재달의 지난달 버튼 클릭시 api param 에 화면넘어감 param 추가
		if (month == System.DateTime.Today.Month)
		{
			yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/score/getMonthScore", param, null, true, "GET"));
		}
		else
		{
			param += "&param=prev";
			
			yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/score/getMonthScore", param, null, true, "GET"));
		}
		
		httpRequest.ParseResult (ref resultCode,ref resultData,string.Empty);
		
		JSONNode scoreData = JSON.Parse ("{}");

		if (resultCode == DefineClass.SUCCESS) {
			
			scoreData = resultData;
			
		} else {
			
			
			StartCoroutine (MessageBox (languageManager.RawTextDatabase["네트워크 오류입니다"], DefineClass.MessageBoxType.MB_OK,"예","아니요"));
			isWorking = false;
			yield break;
		}

		int loopCount = 0;
		int loopDay = 0;
		string loopDayText = string.Empty;
		

			
		// Fills at most six rows of seven cells. Cells before startWeek get an empty label, and
		// filling stops once the day number passes the month length.
		for(int i = 0; i < 6; i++)
		{
			for(int j = 0; j < 7; j++)
			{
				if(loopCount >= startWeek)
				{
					loopDay++;
					loopDayText = loopDay.ToString();
				}
				
				// The check follows the increment, so no cell is created for the day after the
				// last one, and both loops end.
				if(loopDay > monthDays[month-1])
				{
					break;
				}
				
				GameObject go_lblCalDayPrefab  = Resources.Load("Prefabs/lblCalDay") as GameObject;
				
				
				UILabel lblDay = Instantiate(go_lblCalDayPrefab , Vector3.zero, Quaternion.identity).GetComponent<UILabel>();
				
				lblDay.transform.parent = grid.transform;
				lblDay.transform.localScale = new Vector3(1, 1, 1);
				lblDay.transform.localPosition = new Vector3(0, -10 * i, 0);
				
				lblDay.text = loopDayText;
					
				// Score entries are matched by day text; blank cells have empty text and match no
				// entry.
				for(int k = 0; k < scoreData.Count; k++)
				{
					if (scoreData[k]["day"].Value == loopDayText)
					{
						UISprite imgStar = lblDay.transform.GetChild(0).GetComponent<UISprite>();
						
						// The entry's count minus one picks the star set: count 1 shows nothing, 2
						// uses score_1, 3 uses score_2, and larger counts use score_3.
						int count = int.Parse(scoreData[k]["count"]);

						count --;

						int score_1 = int.Parse(scoreData[k]["score_1"]);
						int score_2 = int.Parse(scoreData[k]["score_2"]);
						int score_3 = int.Parse(scoreData[k]["score_3"]);
							
						//스프라이트 이미지들은 다양 처리 해주는거~
						switch(count)
						{

						case 0:
							break;
							
						case 1:
							// Scores 0–30, 31–70 and 71–100 pick sprite prefixes 1, 2 and 3. For
							// example, count 2 with score_1 = 45 gives "2_1star". A value outside
							// 0–100 keeps the prefab's sprite.
							if(score_1 >= 0 && score_1 <= 30)
							{
								imgStar.spriteName = "1_1star";
								
							}
							else if(score_1 >= 31 && score_1 <= 70)
							{
								imgStar.spriteName = "2_1star";
							}
							else if(score_1 >= 71 && score_1 <= 100)
							{
								imgStar.spriteName = "3_1star";
							}

							// The star is shown only for a positive score, so a score of 0 keeps
							// it hidden even though a sprite was set.
							if(score_1 > 0)
							{
								imgStar.gameObject.SetActive(true);
							}	
								
							break;
							
						case 2:
							if(score_2 >= 0 && score_2 <= 30)
							{
								imgStar.spriteName = "1_2star";
								
							}
							else if(score_2 >= 31 && score_2 <= 70)
							{
								imgStar.spriteName = "2_2star";
							}
							else if(score_2 >= 71 && score_2 <= 100)
							{
								imgStar.spriteName = "3_2star";
							}
							
							if(score_2 > 0)
							{
								imgStar.gameObject.SetActive(true);
							}	
							
							break;
						default:
							if(score_3 >= 0 && score_3 <= 30)
							{
								imgStar.spriteName = "1_3star";
								
							}
							else if(score_3 >= 31 && score_3 <= 70)
							{
								imgStar.spriteName = "2_3star";
							}
							else if(score_3 >= 71 && score_3 <= 100)
							{
								imgStar.spriteName = "3_3star";
							}
							
							if(score_3 > 0)
							{
								imgStar.gameObject.SetActive(true);
							}	
							
							break;
						}
						break;
					}
					
				}
				
				loopCount++;
			}
			
			if(loopDay > monthDays[month-1])
			{
				break;
			}
		}
		
		grid.Reposition ();
		
		yield return new WaitForEndOfFrame();
		
		_panel.gameObject.SetActive (true);
		
		
		isWorking = false;
		
	}
	
	/// <summary>
	/// Returns 1 or 0 rather than a bool so callers can add the results. For example, 1900 gives 0
	/// and 2000 gives 1.
	/// </summary>
	private int LeapYear(int year)
	{
		if(year % 4 == 0 && year % 100 != 0) return 1;
		if(year % 400 == 0) return 1;
		
		return 0;
	}
	#endregion
	
	/// <summary>
	/// Plays a character's "_on" animation once on track 1. On completion it clears the character's
	/// busy flag and loops its idle animation. Names other than saBackChar_1 to saBackChar_7 do
	/// nothing.
	/// </summary>
	public void BtnCharAni(SkeletonAnimation _go)
	{

		if (_go.name.Equals ("saBackChar_1")) {
			
			if(charOverlap[0])	return;

			charOverlap[0] = true;

			_go.state.SetAnimation (1, "bird1_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {

				charOverlap[0] = false;
				_go.state.SetAnimation (1, "bird1", true);
				
			};
			
			
		} else if (_go.name.Equals ("saBackChar_2")) { 
			
			if(charOverlap[1])	return;
			
			charOverlap[1] = true;
			
			_go.state.SetAnimation (1, "bird2_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[1] = false;
				_go.state.SetAnimation (1, "bird2", true);
				
			};
			
		} else if (_go.name.Equals ("saBackChar_3")) {
			
			if(charOverlap[2])	return;
			
			charOverlap[2] = true;
			
			_go.state.SetAnimation (1, "bird3_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[2] = false;
				_go.state.SetAnimation (1, "bird3", true);
				
			};
			
			
		} else if (_go.name.Equals ("saBackChar_4")) {
			
			if(charOverlap[3])	return;
			
			charOverlap[3] = true;
			
			_go.state.SetAnimation (1, "bird4_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[3] = false;
				_go.state.SetAnimation (1, "bird4", true);
				
			};
			
			
		} else if (_go.name.Equals ("saBackChar_5")) {
			if(charOverlap[4])	return;
			
			charOverlap[4] = true;
			
			_go.state.SetAnimation (1, "bird5_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[4] = false;
				_go.state.SetAnimation (1, "bird5", true);
				
			};
			
			
		} else if (_go.name.Equals ("saBackChar_6")) {
			if(charOverlap[5])	return;
			
			charOverlap[5] = true;
			
			_go.state.SetAnimation (1, "bird6_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[5] = false;
				_go.state.SetAnimation (1, "bird6", true);
				
			};
			
			
		} else if (_go.name.Equals ("saBackChar_7")) {
			if(charOverlap[6])	return;

			charOverlap[6] = true;

			_go.state.SetAnimation (1, "bird7_on", false);
			
			_go.state.Complete += delegate(TrackEntry entry) {
				charOverlap[6] = false;
				_go.state.SetAnimation (1, "bird7", true);
				
			};
			
			
		}
	
	}

	//신규:배경화면 swaping 만들기

	private int bgIndex ;

	/// <summary>
	/// Swipes change the background only while a touch is present, no popup is open, nothing is
	/// busy, the exit popup is hidden and the usage panel is closed.
	/// </summary>
	public override void Update ()
	{	
		base.Update ();
		
		//2017 04 19  펝업열려있으면 swiping 멈추기
		if ((Input.touchCount > 0) && (popupList.Count <= 0))
		{
			if(!isWorking && !gameManager.isExitPopupShowing && !panelUsage.gameObject.activeSelf) //어사지판넬 일때
			{
				touch = Input.GetTouch(0);

				if(touch.phase == TouchPhase.Began)
				{
					// Start and end points use viewport coordinates from 0 to 1, so the threshold
					// is a fraction of the screen width whatever the resolution.
					initPos = Camera.main.ScreenToViewportPoint(touch.position);
				}
				else if(touch.phase == TouchPhase.Ended)
				{
					endPos = Camera.main.ScreenToViewportPoint(touch.position);
					
					
					// A move of at least 0.2 of the width counts as a swipe. From x 0.3 to 0.55
					// (+0.25) goes to the next background, and from 0.6 to 0.35 (-0.25) goes to
					// the previous one.
					if(endPos.x - initPos.x >= 0.2f)
					{
						bgIndex++;
						
						// The index wraps within 1 to 5: stepping past 5 gives 1, and stepping
						// back from 1 gives 5.
						if(bgIndex > 5)
						{
							bgIndex = 1;
						}
						_Swaping();
					}
					else if(endPos.x - initPos.x <= -0.2f)
					{
						bgIndex--;
						
						if(bgIndex < 1)
						{
							bgIndex = 5;
						}
						_Swaping();
					}
				}
				
			}
		}
	}
	
	//스와이핑처리 함수	
	void _Swaping()
	{
		
		// Builds the key from bgIndex, saves it and loads its Spine asset through the same mapping
		// as Start.
		gameManager.background = "btn_"+bgIndex;
		
		gameManager.SaveUserSetting ();
		Debug.Log("gameManager.background : " + gameManager.background);

	

		if( gameManager.background.Equals("btn_1") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/land_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_2") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/sea_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_3") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/space_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_4") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/island_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}else if( gameManager.background.Equals("btn_5") ){
			saBackground.skeletonDataAsset = Resources.Load("Spine/snow_SkeletonData", typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		}
		
		saBackground.Initialize (true);
	}
}
