/*
 * Builds and holds the app's shared services and state. On Awake it creates the HTTP, resource,
 * sound, native-plugin, Bluetooth and language components as its children, loads local settings
 * and reads the device screen size. When a PlayerPrefs flag allows, it also registers the device
 * with the server. Setup is one chained coroutine (InitModule, then InitCommon, then
 * registration), and isInit turns true only at its end. Every server call goes through the single
 * httpRequest child, whose user_id and e_id come from register and plus-account replies and are
 * then appended to later requests. Registered LangObjects are re-fonted, relabelled and re-skinned
 * for a language code on demand.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using SmartLocalization;

public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Resampling mode for ResizeTexture: Nearest picks one source pixel, Biliner blends the four
    /// around the sample point, Average takes the mean of the source block that one output pixel
    /// covers.
    /// </summary>
    public enum ImageFilterMode
    {
        Nearest,
        Biliner,
        Average,
    }

    /// <summary>
    /// InitCommon fills osType, market and uuid, LoadUserSetting fills lang and background, and
    /// osVersion is not assigned in this class.
    /// </summary>
    public string osVersion = "";
    public string osType = "";
    public string market = "";
    public string bundleVersion = "1";
    public string uuid = "";
    public string lang = "";
    public string background = "";
    public bool isMainCal = true;

    /// <summary>
    /// These are not serialized, and only deviceId is assigned here, from
    /// SystemInfo.deviceUniqueIdentifier in InitModule; the ids that requests actually carry are
    /// held inside httpRequest.
    /// </summary>
    [NonSerialized]
    public string userId = "";
    [NonSerialized]
    public string eId = "";
    [NonSerialized]
    public string deviceId = "";

    public string resVersion = "1";

    /// <summary>
    /// 사용되는 Device의 화면 Width 값 | Device's screen width
    /// </summary>
    public int deviceScreenWidth;
    /// <summary>
    /// 사용되는 Device의 화면 Height 값 | Device's screen height
    /// </summary>
    public int deviceScreenHeight;

    /// <summary>
    /// InitModule creates these at runtime, so anything assigned in the Inspector is replaced;
    /// languageManager is taken from LanguageManager.Instance instead.
    /// </summary>
    public HttpRequest httpRequest;
    public ResourceManager resourceManager;
    public SoundManager soundManager;
    public BDBluetooth bdBluetooth;
    public BDShareLink bdShareLink;
    public BDImagePicker bdImagePicker;
    public BDCommon bdCommon;
    public RawPacket rawPacket;
    public BluetoothManager bluetoothManager;
    public LanguageManager languageManager;

    /// <summary>
    /// userInfo and userAccount are reset to empty objects in _Init and are then replaced whole by
    /// successful server replies; a failed call leaves the previous value in place.
    /// </summary>
    [NonSerialized]
    public JSONNode userInfo;  //사용자 정보
    [NonSerialized]
    public JSONNode userAccount;  //사용자 계정 정보列表
    [NonSerialized]
    public GameObject topUI;  //주 인터페이스
    [NonSerialized]
    public JSONNode tutorialData;  //튜토리얼 관련
    [NonSerialized]
    public JSONNode serverInfo;  //服务器信息

    /// <summary>
    /// Each LangObject adds itself here in its Awake, and entries stay until ResetLangObjects
    /// clears the list.
    /// </summary>
    [NonSerialized]
    public List<LangObject> langObjects = new List<LangObject>();
    public bool debugMode = true;

    /// <summary>
    /// Only _SelectUserAccount sets this, and it is separate from the user id that httpRequest
    /// sends.
    /// </summary>
    public string user_id = "";

    /// <summary>
    /// useSound, usePVPNoti, useChocobar and isAgree are 0/1 ints exchanged with the server, not
    /// PlayerPrefs; useMusic and musicTrack are the ones saved locally.
    /// </summary>
    public int useSound = 1;
    public int usePVPNoti = 1;
    public int useChocobar = 1;
    public int isAgree = 0;
    public int useMusic = 1;
    public int musicTrack = 0;

    /// <summary>
    /// Init checks this flag, but it is set only when _Init ends, so a second Init call before
    /// setup finishes starts another run.
    /// </summary>
    public bool isInit = false;
    public bool isPurchaseProgress = false;
    public bool isCurrentCalendar = true;

    public string lastDevice = "";

    public int hpTime = 0;

    [NonSerialized]
    public bool isConnected = false;

    /// <summary>
    /// Loaded once in InitModule from Resources and picked per language code in ApplyLangObject.
    /// </summary>
    Font koFont;
    Font zhFont;
    Font enFont;
    Font jpFont;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (isInit)
        {
            return;
        }

        StartCoroutine(_Init());
    }

    IEnumerator _Init()
    {
        // The order matters: InitModule creates bdCommon and httpRequest, which InitCommon and
        // RegisterUser then use.
        yield return StartCoroutine(InitModule());
        yield return StartCoroutine(InitCommon());

        // Both nodes are set before any request runs, even when registration is skipped or fails.
        userInfo = JSON.Parse("{}");
        userAccount = JSON.Parse("{}");

        //只有注册游戏时设备才会获取账户及用户信息
        if (PlayerPrefs.GetString("isDeviceFirst", "true").Equals("false"))
        {
            // Registration runs only when the stored "isDeviceFirst" pref is "false"; with no
            // stored value, the default "true" skips it.
            yield return StartCoroutine(RegisterUser());
        }

        Debug.Log("=============GameManager._Init==========hide DeviceAccountInfo()RefreshUserInfo");

        isInit = true;
    }

    public IEnumerator RegisterUser()
    {
        // SendData appends user_id and e_id only after SetUserId has given it both, so this first
        // request may carry just the device id.
        string param = "device_id=" + deviceId;

        // Unlike the other account calls, this one is sent unencrypted (the false argument). On
        // success the reply becomes userInfo, and its user_id and e_id are handed to httpRequest
        // so that later requests carry them.
        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/proc/register", param, delegate(string result)
        {
            int resultCode = -1;
            JSONNode resultData = null;

            // With no text argument, ParseResult reads httpRequest.result, the same reply text
            // this callback receives.
            httpRequest.ParseResult(ref resultCode, ref resultData);

            if (resultCode == DefineClass.SUCCESS)
            {
                userInfo = resultData;

                httpRequest.SetUserId(resultData["user_id"].Value, resultData["e_id"].Value);
            }
        }, false));
    }

    /// <summary>
    /// //获取由此设备控制的账户信息。
    /// </summary>
    public IEnumerator DeviceAccountInfo()
    {


        Debug.Log("=============GameManager.DeviceAccountInfo==========start");

        string param = "device_id=" + deviceId;

        // This is an encrypted GET. On success the reply replaces userAccount; otherwise it keeps
        // the empty object from _Init or an earlier reply.
        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/user/deviceAccountInfo", param, delegate(string result)
        {
            int resultCode = -1;
            JSONNode resultData = null;

            httpRequest.ParseResult(ref resultCode, ref resultData);

            if (resultCode == DefineClass.SUCCESS)
            {
                userAccount = resultData;
            }
        }));

		Debug.Log("=============GameManager.DeviceAccountInfo==========end|userAccount:" + userAccount.Value);
    }

    /// <summary>
    /// _param is sent as the caller built it. On success only httpRequest's ids change, so later
    /// requests act for that user, but userInfo is not reloaded here.
    /// </summary>
    public IEnumerator _PlusAccount(string _param)
    {
        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/user/plusAccount", _param, delegate(string result)
        {
            int resultCode = -1;
            JSONNode resultData = null;

            httpRequest.ParseResult(ref resultCode, ref resultData);

            if (resultCode == DefineClass.SUCCESS)
            {
                httpRequest.SetUserId(resultData["user_id"].Value, resultData["e_id"].Value);
            }
        }));
    }

    public void RefreshUserInfo()
    {
        StartCoroutine(_RefreshUserInfo());
    }

    public IEnumerator _RefreshUserInfo()
    {
        // The empty param means the request carries only the user_id and e_id that SendData
        // appends, when both are set.
        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/user/get", "", delegate(string result)
        {
            int resultCode = -1;
            JSONNode resultData = null;

            httpRequest.ParseResult(ref resultCode, ref resultData);

            if (resultCode == DefineClass.SUCCESS)
            {
                userInfo = resultData;
            }
        }));
    }

    /// <summary>
    /// On success, userInfo becomes the selected account and user_id its id.
    /// </summary>
    public IEnumerator _SelectUserAccount(string _user_name)
    {
        // _user_name goes in as given; SendData then encrypts the whole string and URL-escapes the
        // result.
        string param = "device_id=" + deviceId;
        param += "&user_name=" + _user_name;

        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/user/selectUserAccount", param, delegate(string result)
        {
            int resultCode = -1;
            JSONNode resultData = null;

            httpRequest.ParseResult(ref resultCode, ref resultData);

            if (resultCode == DefineClass.SUCCESS)
            {
                userInfo = resultData;
                // httpRequest's ids are left unchanged here; only this class's user_id field
                // follows the selected account.
                user_id = resultData["user_id"].Value;
            }
        }));
    }

    IEnumerator InitModule()
    {
        Debug.Log("=============GameManager.InitModule==========start");


        // Object names get a random 0–9999 suffix, so the rest of the class reaches these helpers
        // through the stored references, not by name.
        httpRequest = new GameObject("HttpRequest" + UnityEngine.Random.Range(0, 10000)).AddComponent<HttpRequest>();
        httpRequest.transform.parent = this.transform;
        // Request logging is forced on here, whatever the component's own default is.
        httpRequest.debugMode = true;

        resourceManager = new GameObject("ResourceManager" + UnityEngine.Random.Range(0, 10000)).AddComponent<ResourceManager>();
        resourceManager.transform.parent = this.transform;

        soundManager = new GameObject("SoundManager" + UnityEngine.Random.Range(0, 10000)).AddComponent<SoundManager>();
        soundManager.transform.parent = this.transform;
        soundManager.Init();

        for (int i = 0; i < DefineClass.MUSIC_LIST.Count; i ++)
        {
            soundManager.AddBGMTrack(DefineClass.MUSIC_LIST[i]);
        }

        bdImagePicker = new GameObject("BDImagePicker").AddComponent<BDImagePicker>();
        bdImagePicker.transform.parent = this.transform;
        bdImagePicker.SetDebugMode(true);
        DontDestroyOnLoad(bdImagePicker);

        bdBluetooth = new GameObject("BDBluetooth").AddComponent<BDBluetooth>();
        bdBluetooth.transform.parent = this.transform;
        bdBluetooth.SetDebugMode(true);
        bdBluetooth.Init();
        DontDestroyOnLoad(bdBluetooth);

        bdShareLink = new GameObject("BDShareLink").AddComponent<BDShareLink>();
        bdShareLink.transform.parent = this.transform;
        bdShareLink.SetDebugMode(true);
        DontDestroyOnLoad(bdShareLink);

        bdCommon = new GameObject("BDCommon").AddComponent<BDCommon>();
        bdCommon.transform.parent = this.transform;
        bdCommon.SetDebugMode(true);
        DontDestroyOnLoad(bdCommon);

        rawPacket = new GameObject("RawPacket").AddComponent<RawPacket>();
        rawPacket.transform.parent = this.transform;
        DontDestroyOnLoad(rawPacket);

        bluetoothManager = new GameObject("BluetoothManager").AddComponent<BluetoothManager>();
        bluetoothManager.transform.parent = this.transform;
        DontDestroyOnLoad(bluetoothManager);

        // LanguageManager comes from its own singleton rather than a new object. It must be
        // assigned before LoadUserSetting below, which calls ChangeLanguage on it.
        languageManager = LanguageManager.Instance;
        languageManager.transform.parent = this.transform;
        DontDestroyOnLoad(languageManager);

        // Resources.Load returns null for a missing path, and the as-cast then leaves that font
        // null, which ApplyLangObject would assign to labels.
        zhFont = Resources.Load("Fonts/Calista") as Font;
        koFont = Resources.Load("Fonts/BM-JUA") as Font;
        enFont = Resources.Load("Fonts/English") as Font;
        jpFont = Resources.Load("Fonts/bokutachi") as Font;

        deviceId = SystemInfo.deviceUniqueIdentifier;

        Debug.Log("=============GameManager.InitModule==========deviceId:" + deviceId);

        // Keeps the screen from dimming or sleeping while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        LoadUserSetting();

        DontDestroyOnLoad(httpRequest);
        DontDestroyOnLoad(resourceManager);
        DontDestroyOnLoad(soundManager);
        DontDestroyOnLoad(bdBluetooth);

        yield break;
    }

    IEnumerator InitCommon()
    {
        DefineClass.printLog("GetDeviceScreenSize...");

        // 初始化Device的screen width and height值
        deviceScreenWidth = Screen.width;
        deviceScreenHeight = Screen.height;

        // bdCommon.result is read right after the native call. A value such as "1080,2340" gives a
        // width of 1080 and a height of 2340, while an empty or one-part result keeps the Screen
        // values; int.Parse throws on a non-numeric part.
        yield return StartCoroutine(bdCommon.GetDeviceScreenSize());
        string deviceScreenSize = bdCommon.result;
        if (deviceScreenSize != string.Empty)
        {
            string[] sizeParts = deviceScreenSize.Split(',');
            if (sizeParts.Length >= 2)
            {
                deviceScreenWidth = int.Parse(sizeParts[0]);
                deviceScreenHeight = int.Parse(sizeParts[1]);
            }
        }

        // Applies the chosen size in full-screen mode.
        Screen.SetResolution(deviceScreenWidth, deviceScreenHeight, true);

        // These values are fixed whatever platform runs the code, and uuid gets the same
        // identifier that InitModule stored in deviceId.
        osType = "Android";
        market = "google";
        uuid = SystemInfo.deviceUniqueIdentifier;

        yield break;
    }

    //加载系统配置
    public void LoadUserSetting()
    {
        // The system language only picks the default, and a saved "lang" pref is used instead when
        // present. For example, a Korean device with no pref gets "ko", which becomes "kr", and an
        // unlisted language such as French falls back to "zh-CN".
        useMusic = PlayerPrefs.GetInt("useMusic", 1);
        switch (Application.systemLanguage.ToString())
        {
            case "Korean":
                lang = PlayerPrefs.GetString("lang", "ko");
                if (lang == "ko")
                {
                    lang = "kr";
                }
                break;
            case "Chinese":
            case "ChineseSimplified":
            case "ChineseTraditional":
                lang = PlayerPrefs.GetString("lang", "zh-CN");
                break;
            case "English":
                lang = PlayerPrefs.GetString("lang", "en");
                break;
            case "Japanese":
                lang = PlayerPrefs.GetString("lang", "jp");
                break;
            case "Spanish":
                lang = PlayerPrefs.GetString("lang", "es");
                break;
            case "Portuguese":
                lang = PlayerPrefs.GetString("lang", "pt");
                break;
            case "German":
                lang = PlayerPrefs.GetString("lang", "de");
                break;
            default:
                lang = PlayerPrefs.GetString("lang", "zh-CN");
                if (lang == "zh-CN")
                {               
                    lang = "zh-CN";
                }
                break;
        }

        languageManager.ChangeLanguage(lang);
        // These keys match the ones SaveUserSetting writes, and the defaults apply on first run.
        musicTrack = PlayerPrefs.GetInt("musicTrack", 0);
        lastDevice = PlayerPrefs.GetString("lastDevice", "");
        background = PlayerPrefs.GetString("background", "btn_1");
    }

    /// <summary>
    /// Reads the four server-held flags. The request has no callback, so the reply is read from
    /// httpRequest.result after the coroutine ends; int.Parse throws when a field is missing or not
    /// a number.
    /// </summary>
    IEnumerator LoadUserSettingFromWeb()
    {
        int resultCode = -1;
        JSONNode resultData = null;

        yield return StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/member/getSetting", "", null, true, "GET"));
        httpRequest.ParseResult(ref resultCode, ref resultData);

        if (resultCode == DefineClass.SUCCESS)
        {
            useSound = int.Parse(resultData["use_sound"]);
            usePVPNoti = int.Parse(resultData["use_pvp_noti"]);
            useChocobar = int.Parse(resultData["use_chocobar"]);
            isAgree = int.Parse(resultData["is_agree"]);
        }
        
    }

    //保存系统配置
    public void SaveUserSetting()
    {
        // Saves only the local settings, since the server flags go through SaveUserSettingToWeb;
        // PlayerPrefs.Save writes them out at once.
        PlayerPrefs.SetInt("useMusic", useMusic);
        PlayerPrefs.SetString("lang", lang);
        PlayerPrefs.SetInt("musicTrack", musicTrack);
        PlayerPrefs.SetString("lastDevice", lastDevice);
        PlayerPrefs.SetString("background", background);
        PlayerPrefs.Save();
    }

    public void SaveUserSettingToWeb()
    {
        // With the field defaults this builds
        // "use_sound=1&use_pvp_noti=1&use_chocobar=1&is_agree=0". It is sent encrypted as a GET
        // with no callback, so the reply is not checked.
        string param = string.Empty;
        param += "use_sound=" + useSound;
        param += "&use_pvp_noti=" + usePVPNoti;
        param += "&use_chocobar=" + useChocobar;
        param += "&is_agree=" + isAgree;

        StartCoroutine(httpRequest.SendData(DefineClass.PROJECT_URL + "/member/setSetting", param, null, true, "GET"));
    }

    /// <summary>
    /// Set while the exit dialog is open, so ExitGame ignores repeat calls until the dialog closes.
    /// </summary>
    public bool isExitPopupShowing = false;

    public void ExitGame()
    {
        if (isExitPopupShowing)
        {
            return;
        }

        isExitPopupShowing = true;
        StartCoroutine(_ExitGame());
    }

    IEnumerator _ExitGame()
    {
        // Waits for the current scene's yes/cancel box, whose prompt is looked up in
        // RawTextDatabase by its Korean key; that lookup throws if the key is missing. Only "yes"
        // quits, and any other answer closes the box and clears the guard.
        yield return StartCoroutine(Singleton<SceneManager>.Instance.currentScene.MessageBox(languageManager.RawTextDatabase["앱을 종료하시겠습니까?"], DefineClass.MessageBoxType.MB_YESCANCEL, "예", "아니요"));
        if (Singleton<SceneManager>.Instance.currentScene.messageBoxResult == "yes")
        {
            Application.Quit();
        }

        isExitPopupShowing = false;
    }

    /// <summary>
    /// 调整图像大小。
    /// </summary>
    public Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float newWidth, float newHeight)
    {
        // GetPixels needs a readable source and returns rows from the bottom-left, so index y *
        // width + x addresses pixel (x, y).
        Color[] texColors = pSource.GetPixels(0);
        Vector2 texSize = new Vector2(pSource.width, pSource.height);

        // The requested size is truncated to whole pixels for the buffer, and the result is RGBA32
        // without mipmaps.
        int w = (int)newWidth;
        int h = (int)newHeight;
        Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
        int len = w * h;
        Color[] texColorsNew = new Color[len];

        // ratio is source pixels per output pixel and is used only by Average; for example, 4x4 to
        // 2x2 gives (2, 2).
        Vector2 ratio = new Vector2(texSize.x / newWidth, texSize.y / newHeight);
        Vector2 px = new Vector2();
        for (int i=0;i<len; i++)
        {
            float column = i % newWidth;
            float row = (float)Math.Floor(i / newWidth);

            // Maps the output pixel to a source position measured from the left and bottom edges.
            // For example, 4x4 to 2x2 with i = 3 gives column 1 and row 1, so px = (2, 2).
            px.x = column / newWidth * texSize.x;
            px.y = row / newHeight * texSize.y;

            if (pFilterMode == ImageFilterMode.Nearest)
            {
                // Rounds and clamps to the last column and row; for px (2, 2) on a 4-wide source,
                // this reads index 2 * 4 + 2 = 10.
                px.x = (int)Mathf.Min(Mathf.Round(px.x), texSize.x - 1);
                px.y = (int)Mathf.Min(Mathf.Round(px.y), texSize.y - 1);

                int nearestLeftPixel = (int)(px.y * texSize.x + px.x);
                texColorsNew[i] = texColors[nearestLeftPixel];
            }
            else if (pFilterMode == ImageFilterMode.Biliner)
            {
                // Blends the floor and ceiling neighbours by the fractional parts, with the
                // ceilings clamped at the edge. At whole positions both fractions are 0, so the
                // bottom-left pixel is used as is.
                float fracX = px.x - (float)Math.Floor(px.x);
                float fracY = px.y - (float)Math.Floor(px.y);

                float ceilX = Mathf.Min(Mathf.Ceil(px.x), texSize.x - 1);
                float ceilY = Mathf.Min(Mathf.Ceil(px.y), texSize.y - 1);

                int pixelBL = (int)(Mathf.Floor(px.y) * texSize.x + Mathf.Floor(px.x));    //매핑. 좌하
                int pixelBR = (int)(Mathf.Floor(px.y) * texSize.x + ceilX);     //매핑. 우하
                int pixelUL = (int)(ceilY * texSize.x + Mathf.Floor(px.x));     //매핑. 좌상
                int pixelUR = (int)(ceilY * texSize.x + ceilX);      //매핑. 우상

                texColorsNew[i] = Color.Lerp(Color.Lerp(texColors[pixelBL], texColors[pixelBR], fracX), Color.Lerp(texColors[pixelUL], texColors[pixelUR], fracX), fracY);
            }
            else if (pFilterMode == ImageFilterMode.Average)
            {
                // Averages a window about ratio pixels wide, centred on px and clamped to the
                // texture. For px (2, 2) and ratio (2, 2), x and y each run 1 to 2, so four pixels
                // are summed and divided by a count of 4.
                int left_x = (int)Mathf.Max(Mathf.Floor(px.x - (ratio.x * 0.5f)), 0);
                int right_x = (int)Mathf.Min(Mathf.Ceil(px.x + (ratio.x * 0.5f)), texSize.x);

                int bottom_y = (int)Mathf.Max(Mathf.Floor(px.y - (ratio.y * 0.5f)), 0);
                int up_y = (int)Mathf.Min(Mathf.Ceil(px.y + (ratio.y * 0.5f)), texSize.y);

                Color pix = new Color();

                float pixelCount = 0.0f;

                for (int y_new = bottom_y; y_new < up_y; y_new++)
                {
                    for (int x_new = left_x; x_new < right_x; x_new++)
                    {
                        pix += texColors[(int)(y_new * texSize.x + x_new)];
                        pixelCount++;
                    }
                }

                texColorsNew[i] = pix / pixelCount;
            }
        }

        // Apply uploads the new pixels; without it the texture would not show them.
        result.SetPixels(texColorsNew);
        result.Apply();

        return result;
    }

    public void AddLangObject(LangObject obj)
    {
        // Duplicates are found by reference, so an object that registers twice is kept only once;
        // the check scans the whole list.
        bool isDup = false;
        for (int i = 0; i < langObjects.Count; i ++)
        {
            if (langObjects[i] == obj)
            {
                isDup = true;
                break;
            }
        }

        if (!isDup)
        {
            langObjects.Add(obj);
        }
    }

    /// <summary>
    /// Clears the list but leaves the objects alone; live LangObjects are not re-added, because
    /// they register only in Awake.
    /// </summary>
    public void ResetLangObjects()
    {
        if (langObjects != null)
        {
            langObjects.Clear();
        }
    }

    public void ApplyLangObject(LangObject langObj, string langCode = "")
    {
        // An empty code falls back to the code of the currently loaded culture.
        if (langCode == string.Empty)
        {
            langCode = languageManager.CurrentlyLoadedCulture.languageCode;
        }

        // This local lang is the text table, and it hides the lang setting field inside this
        // method.
        Dictionary<string, string> lang = languageManager.RawTextDatabase;

        UILabel lbl = langObj.GetComponent<UILabel>();
        if (lbl != null)
        {
            // The font is picked by substring in this order: "zh-CN" gets zhFont, "en" gets
            // enFont, "jp" gets jpFont, and any other code, such as "kr", "es" or "de", falls to
            // koFont.
            if (langCode.Contains("zh"))
            {
                lbl.trueTypeFont = zhFont;
                lbl.spacingY = 0;
            }
            else if (langCode.Contains("en"))
            {
                lbl.trueTypeFont = enFont;
                lbl.spacingY = 0;
            }
            else if (langCode.Contains("jp"))
            {
                lbl.trueTypeFont = jpFont;
                lbl.spacingY = 0;
            }
            else
            {
                lbl.trueTypeFont = koFont;
                lbl.spacingY = 0;
            }
                
            // On the first apply, an empty key takes the label's current text, so the prefab text
            // becomes the lookup key for every later language. The text is replaced only when the
            // table has that key; otherwise it stays.
            if (langObj.key == string.Empty)
            {
                langObj.key = lbl.text;
            }
            if (lang.ContainsKey(langObj.key))
            {
                lbl.text = lang[langObj.key];
            }
        }
        UISprite spr = langObj.GetComponent<UISprite>();
        if (spr != null)
        {
            // The atlas path joins key and code, so key "title" with "en" loads Atlases/title_en;
            // a missing atlas leaves the sprite with a null atlas.
            spr.atlas = Resources.Load("Atlases/" + langObj.key + "_" + langCode, typeof(UIAtlas)) as UIAtlas;
            Debug.Log("Atlases/" + langObj.key + "_" + langCode);
            spr.MakePixelPerfect();
        }

        UITexture tex = langObj.GetComponent<UITexture>();
        if (tex != null)
        {
            // The texture path is Texture/key/code/object name, for example Texture/title/en/Logo;
            // a missing file gives a null texture.
            tex.mainTexture = Resources.Load("Texture/" + langObj.key + "/" + langCode + "/" + langObj.name, typeof(Texture)) as Texture;
        }
    }

    public void ApplyLangObjects(string langCode = "")
    {
        if (langCode == string.Empty)
        {
            // An "es_angle" setting is passed on as is, instead of the loaded culture's code.
            if (lang.Equals("es_angle"))
            {
                langCode = "es_angle";
            }
            else
            {
                langCode = languageManager.CurrentlyLoadedCulture.languageCode;
            }
        }

        for (int i = 0; i < langObjects.Count; i ++)
        {
            LangObject temp = langObjects[i];
            // Unity's null check also skips LangObjects that were destroyed but are still in the
            // list.
            if (temp != null)
            {
                ApplyLangObject(temp, langCode);
            }
        }
    }
}
