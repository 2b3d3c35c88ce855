/*
 * Runs a timed, step-by-step toothbrushing game. Start picks per-age timer and score tables from
 * the user's age, caches the guide, UI and animation objects, then starts the ProcessStep
 * coroutine at StepReady. ProcessStep sets up each step (label, voice line, guide point, germ
 * cells, brush tween) and then sets isGameReady, which lets Update count the timer down. When the
 * timer runs out, Update advances curStep and curTimerIndex and starts ProcessStep again. Each
 * call to the public AddBrushCount clears one cell, reads the step's points from its score table
 * and can award a half or full star; StepResult adds a bonus and hands the total to
 * GameResultPanel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using SimpleJSON;
using Spine.Unity;

public class GameScene : SceneClass
{
    /// <summary>
    /// User profile read for age and gender. Start replaces it with a local profile holding age "2"
    /// and gender "2" when the device is offline or no profile exists, so the later gender checks
    /// always have a profile to read.
    /// </summary>
    private JSONNode userInfo = null;
    /// <summary>
    /// Source of the step label texts; ProcessStep looks up the stepText entries in its
    /// RawTextDatabase.
    /// </summary>
    private LanguageManager languageManager = null;
    
    /// <summary>
    /// Panels set in the Inspector. panelStart holds the saReady animation, panelGuide holds the
    /// two character views and the nine guide points, and panelUI holds the labels, brush icon and
    /// score bar that Start finds by name.
    /// </summary>
    public UIPanel panelStart;
    public UIPanel panelGuide;
    public UIPanel panelUI;
    public UIPanel panelPause;
    /// <summary>
    /// Shown only during the rinse step; StepTongue and StepResult hide it again.
    /// </summary>
    public UIPanel panelGargle;
    /// <summary>
    /// Activated at StepResult, where its GameResultPanel receives the final score.
    /// </summary>
    public UIPanel panelResult;
    
    // Guide
    private Transform imgPoint_OuterBottom;
    /// <summary>
    /// Guide points, one for each brushing step from 1 to 9, found under panelGuide by name. Each
    /// has a "Cells" child that AddCells fills and RemoveCells clears, and the points of steps 1 to
    /// 8 also have an "imgBrush" child whose TweenPosition ProcessStep starts. ProcessStep hides
    /// all of them and then shows only the current step's point.
    /// </summary>
    private Transform imgPoint_OuterTop;
    private Transform imgPoint_InnerBottom;
    private Transform imgPoint_InnerTop;
    private Transform imgPoint_FrontBottomLeft;
    private Transform imgPoint_FrontBottomRight;
    private Transform imgPoint_FrontTopLeft;
    private Transform imgPoint_FrontTopRight;
    private Transform imgPoint_Tongue;
    /// <summary>
    /// Front-facing character. imgCharOutside is the second view, used for the inner steps and the
    /// rinse, and ChangeChar cross-fades between the two so that one is left active.
    /// </summary>
    private GameObject imgChar;
    private GameObject imgCharOutside;
    
    // UI
    private UILabel lblInfo;
    /// <summary>
    /// Brush count label. It is hidden during the rinse, and RefreshBrushCount leaves it unchanged
    /// while it is hidden.
    /// </summary>
    private UILabel lblCount;
    /// <summary>
    /// Shows curTimer rounded by the "N0" format, so 14.6 s reads as 15.
    /// </summary>
    private UILabel lblTimer;
    /// <summary>
    /// spBrush and saScoreBar are hidden for the rinse step and shown again by the tongue and
    /// result steps.
    /// </summary>
    private GameObject spBrush;
    private GameObject saScoreBar;
    /// <summary>
    /// Star slots, read by child index: RefreshScore shows child starIndex and, on a full star,
    /// hides the child before it.
    /// </summary>
    [SerializeField]
    private GameObject starGrid;
    
    // Game Logic
    public int curStep = (int)SceneStep.StepReady;
    /// <summary>
    /// Seconds left in the current step. Update counts it down in scaled time, and each step resets
    /// it from stepTimer.
    /// </summary>
    private float curTimer = 0f;
    /// <summary>
    /// Index into stepTimer. From step 1 to step 10 it equals curStep - 1, and it reaches
    /// stepTimer.Length (10) only when the rinse timer runs out, which both Update and ProcessStep
    /// treat as the end.
    /// </summary>
    private int curTimerIndex = 0;
    /// <summary>
    /// Three score tables picked in Start by age: index 0 serves steps 1 to 4, index 1 steps 5 to
    /// 8, and index 2 the tongue step.
    /// </summary>
    private List<int[]> stepScore = new List<int[]>();
    /// <summary>
    /// The entry at index n is the step's points after n brushes, so index 0 is 0 and the last
    /// entry, 10, is the most one step can earn. The last index is the brush count for the full
    /// star, and half of it, rounded down, gives the half star. For example, step1Score3_4 has 11
    /// entries, so 10 brushes give the full star and 5 the half star.
    /// </summary>
    private int[] step1Score3_4 = new int[]{ 0, 2, 2, 5, 5, 5, 5, 8, 8, 8, 10 };
    private int[] step2Score3_4 = new int[]{ 0, 2, 2, 5, 5, 8, 10 };
    private int[] step3Score3_4 = new int[]{ 0, 5, 5, 10, 10 };
    private int[] step1Score5_7 = new int[]{ 0, 2, 2, 2, 2, 5, 5, 5, 5, 7, 7, 7, 7, 8, 8, 8, 8, 8, 10 };
    private int[] step2Score5_7 = new int[]{ 0, 2, 2, 5, 5, 5, 7, 7, 9, 9, 10 };
    private int[] step3Score5_7 = new int[]{ 0, 5, 5, 5, 5, 10, 10, 10, 10 };
    /// <summary>
    /// Older ages need more brushes for the same points. step1Score8 has 23 entries, so the full
    /// star comes at 22 brushes and the half star at 11.
    /// </summary>
    private int[] step1Score8 = new int[]{ 0, 2, 2, 2, 2, 5, 5, 5, 5, 5, 7, 7, 7, 7, 7, 8, 8, 8, 8, 8, 8, 8, 10 };
    private int[] step2Score8 = new int[]{ 0, 2, 2, 5, 5, 5, 7, 7, 7, 9, 9, 9, 10 };
    private int[] step3Score8 = new int[]{ 0, 5, 5, 5, 5, 10, 10, 10, 10, 10, 10 };
    /// <summary>
    /// Both are set from curStep on each brush in AddBrushCount; scoreCountLimit is the last valid
    /// index of the chosen table.
    /// </summary>
    private int scoreTableIndex = 0;
    private int scoreCountLimit = 0;
    /// <summary>
    /// One of the three timer tables, chosen in Start. Entry i is the length in seconds of step i +
    /// 1, so index 8 is the tongue step and index 9 the rinse. Only the first four entries differ
    /// between ages.
    /// </summary>
    private int[] stepTimer = null;
    private int[] stepTimer3_4 = new int[]{ 15, 15, 15, 15, 12, 12, 12, 12, 8, 12 };
    private int[] stepTimer5_7 = new int[]{ 18, 18, 18, 18, 12, 12, 12, 12, 8, 12 };
    private int[] stepTimer8 = new int[]{ 20, 20, 20, 20, 12, 12, 12, 12, 8, 12 };
    /// <summary>
    /// Ten lookup keys for languageManager.RawTextDatabase, one for each step from 1 to 10 in
    /// SceneStep order; ProcessStep reads entry curStep - 1.
    /// </summary>
    private string[] stepText = new string[]{ "아래 바깥쪽", "위 바깥쪽", "위 안쪽", "아래 안쪽", "아래 수평(왼쪽)", "아래 수평(오른쪽)", "위 수평(왼쪽)", "위 수평(오른쪽)", "혀", "행구기" };
    /// <summary>
    /// score is the running total. tempScore holds the current step's points and is added to score
    /// when ProcessStep starts the next step, so the tongue step's points are counted when the
    /// rinse begins.
    /// </summary>
    private int score = 0;
    private int tempScore = 0;
    /// <summary>
    /// Next star slot in starGrid. It is never reset, so slots are used in order across the whole
    /// game.
    /// </summary>
    private int starIndex = 0;
    private int brushCount = 0;
    /// <summary>
    /// True after a step's half star, so the next RefreshScore draws the full star.
    /// </summary>
    private bool isHalfStar = false;
    /// <summary>
    /// Gates the countdown and brushing. ProcessStep sets it once a step is set up, and Update
    /// clears it before starting the next step.
    /// </summary>
    private bool isGameReady = false;
    [System.NonSerialized]
    public bool isGameEnd = false;
    private bool isPause = false;
    /// <summary>
    /// Set once brushCount reaches scoreCountLimit. After that, tempScore keeps its final value and
    /// the table is no longer indexed by the growing brushCount, which would run past the table's
    /// end.
    /// </summary>
    private bool isScoreAdded = false;
    
    /// <summary>
    /// Ready animation under panelStart. Start picks its clip by language, and StepReady shows it.
    /// </summary>
    private SkeletonAnimation saReady;
    
    /// <summary>
    /// Warning tween, shown when half of a step has passed with three or fewer brushes. warningTime
    /// is half the step length in whole seconds, and isWarning limits it to one showing per step.
    /// </summary>
    [SerializeField]
    private TweenAlpha taWarning;
    private int warningTime = 0;
    private bool isWarning = false;
    
    /// <summary>
    /// Step order of the game. The values must stay consecutive: Update and the StepReady case move
    /// on with curStep++, and for steps 1 to 10 stepText and stepTimer are indexed by value - 1.
    /// </summary>
    public enum SceneStep
    {
        StepReady = 0,
        StepOuterBottom = 1,
        StepOuterTop = 2,
        StepInnerTop = 3,
        StepInnerBottom = 4,
        StepFrontBottomLeft = 5,
        StepFrontBottomRight = 6,
        StepFrontTopLeft = 7,
        StepFrontTopRight = 8,
        StepTongue = 9,
        StepGargle2 = 10,
        StepResult = 11
    };
    
    /// <summary>
    /// Chooses the age tables, falling back to the age 8 tables and a local profile when offline.
    /// It then caches the scene objects, picks the language-specific label and ready animation,
    /// preloads the voice lines and starts ProcessStep at StepReady. Each Find here expects the
    /// named child to exist.
    /// </summary>
    void Start()
    {
        gameManager.soundManager.PlayBGM("Sounds/ingame", true);
        
        languageManager = gameManager.languageManager;
        
        userInfo = gameManager.userInfo;
        
        // With no network, the stored profile is dropped and the else branch below builds the
        // local one.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            userInfo = null;
        }
        
        Debug.Log("=============GameScene.Start==========userInfo" + userInfo);
        if (userInfo != null) {
            Debug.Log("=============GameScene.Start==========userInfo is not null");
            
            // An empty age becomes "0", which falls to the 3 to 4 tables. Any other non-numeric
            // age makes int.Parse throw.
            if (userInfo["age"] == string.Empty) {
                userInfo["age"] = "0";
            }
            
            // Ages 3–4, 5–7 and 8 and up each get their own timer and score tables, and ages below
            // 3 use the 3–4 tables. For example, age 6 gets stepTimer5_7, so the outer and inner
            // steps last 18 s.
            if (int.Parse(userInfo["age"].Value.ToString()) >= 3 && int.Parse(userInfo["age"].Value.ToString()) <= 4) {
                stepTimer = stepTimer3_4;
                
                stepScore.Add(step1Score3_4);
                stepScore.Add(step2Score3_4);
                stepScore.Add(step3Score3_4);
            } else if (int.Parse(userInfo["age"].Value.ToString()) >= 5 && int.Parse(userInfo["age"].Value.ToString()) <= 7) {
                stepTimer = stepTimer5_7;
                
                stepScore.Add(step1Score5_7);
                stepScore.Add(step2Score5_7);
                stepScore.Add(step3Score5_7);
            } else if (int.Parse(userInfo["age"].Value.ToString()) >= 8) {
                stepTimer = stepTimer8;
                
                stepScore.Add(step1Score8);
                stepScore.Add(step2Score8);
                stepScore.Add(step3Score8);
            } else {
                stepTimer = stepTimer3_4;
                
                stepScore.Add(step1Score3_4);
                stepScore.Add(step2Score3_4);
                stepScore.Add(step3Score3_4);
            }
        } else {
            stepTimer = stepTimer8;
                
            stepScore.Add(step1Score8);
            stepScore.Add(step2Score8);
            stepScore.Add(step3Score8);
            
            // Gender 2 is not 0, so the local profile gets the boy animations.
            userInfo = new JSONClass();
            userInfo["age"] = "2";
            userInfo["gender"] = "2";
        }
        
        // Init
        curTimer = stepTimer[curTimerIndex];
        
        gameManager.bluetoothManager.ConnectDevice(string.Empty);
        Debug.Log("=============GameScene.start()==========hide ConnectDevice()");
        // Example: a 20 s first step gives a warningTime of 10.
        warningTime = (int)(curTimer * 0.5f);
        taWarning.enabled = false;
        
        // Guide
        imgChar = panelGuide.transform.Find("imgChar").gameObject;
        imgCharOutside = panelGuide.transform.Find("imgCharOutside").gameObject;
        imgCharOutside.SetActive(false);
        
        Debug.Log("=============GameScene.Start==========userInfo.gebder==>" + userInfo["gender"]);
        // Gender 0 picks the girl animations; any other value, including the local profile's 2,
        // picks the boy ones.
        if (userInfo["gender"].AsInt == 0) {
            imgChar.GetComponent<SkeletonAnimation>().AnimationName = "girl_f_1";
            imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "girl_b_1";
        } else {
            imgChar.GetComponent<SkeletonAnimation>().AnimationName = "boy_f_1";
            imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "boy_b_1";
        }
        
        panelUI.gameObject.SetActive(false);
        
        imgPoint_OuterBottom = panelGuide.transform.Find("imgPoint_OuterBottom").transform;
        imgPoint_OuterTop = panelGuide.transform.Find("imgPoint_OuterTop").transform;
        imgPoint_InnerTop = panelGuide.transform.Find("imgPoint_InnerTop").transform;
        imgPoint_InnerBottom = panelGuide.transform.Find("imgPoint_InnerBottom").transform;
        imgPoint_FrontTopLeft = panelGuide.transform.Find("imgPoint_FrontTopLeft").transform;
        imgPoint_FrontTopRight = panelGuide.transform.Find("imgPoint_FrontTopRight").transform;
        imgPoint_FrontBottomLeft = panelGuide.transform.Find("imgPoint_FrontBottomLeft").transform;
        imgPoint_FrontBottomRight = panelGuide.transform.Find("imgPoint_FrontBottomRight").transform;
        imgPoint_Tongue = panelGuide.transform.Find("imgPoint_Tongue").transform;
        saReady = panelStart.transform.Find("saReady").GetComponent<SkeletonAnimation>();
        
        imgPoint_OuterBottom.gameObject.SetActive(false);
        imgPoint_OuterTop.gameObject.SetActive(false);
        imgPoint_InnerTop.gameObject.SetActive(false);
        imgPoint_InnerBottom.gameObject.SetActive(false);
        imgPoint_FrontTopLeft.gameObject.SetActive(false);
        imgPoint_FrontBottomLeft.gameObject.SetActive(false);
        imgPoint_FrontTopRight.gameObject.SetActive(false);
        imgPoint_FrontBottomRight.gameObject.SetActive(false);
        imgPoint_Tongue.gameObject.SetActive(false);
        
        // UI
        lblInfo = panelUI.transform.Find("lblInfo").GetComponent<UILabel>();
        lblCount = panelUI.transform.Find("lblInfo/lblCount").GetComponent<UILabel>();
        lblTimer = panelUI.transform.Find("imgClock/lblTimer").GetComponent<UILabel>();
       
        Debug.Log("=============GameScene.Start==========gameManager.lang==>" + gameManager.lang);
        // Sets step 1's label for the listed language codes; other codes keep the label's existing
        // text. ProcessStep replaces this text from the text database when step 1 starts.
        if (gameManager.lang.Equals("kr")) {
            lblInfo.text = "아래 바깥쪽";
        }
        else if (gameManager.lang.Equals("en")) {
            lblInfo.text = "Outer of the Bottom";
        }
        else if (gameManager.lang.Equals("zh-CN")) {
            lblInfo.text = "刷一刷外侧下牙齿";
        }
        else if (gameManager.lang.Equals("jp")) {
            lblInfo.text = "下の歯の外側";
        }
        else if (gameManager.lang.Equals("es_angle")) {
            lblInfo.text = "Dientes de abajo (por afuera)";
        }
        else if (gameManager.lang.Equals("es")) {
            lblInfo.text = "Dientes de abajo (por afuera)";
        }
        else if (gameManager.lang.Equals("pt")) {
            lblInfo.text = "Dentes abaixo (fora)";
        }
        else if (gameManager.lang.Equals("de")) {
            lblInfo.text = "Untere Zähne (aussen)";
        }
        spBrush = lblInfo.transform.Find("imgBrush").gameObject;
        saScoreBar = panelUI.transform.Find("imgScoreBar").gameObject;
        
        // Picks the ready clip by language. Both Spanish codes share one clip, and unlisted codes
        // keep the component's clip.
        if (gameManager.lang.Equals("kr")) {
            saReady.AnimationName = "animation_k";
        }
        else if (gameManager.lang.Equals("en")) {
            saReady.AnimationName = "animation_e";
        }
        else if (gameManager.lang.Equals("zh-CN")) {
            saReady.AnimationName = "animation_c";
        }
        else if (gameManager.lang.Equals("jp")) {
            saReady.AnimationName = "animation_j";
        }
        else if (gameManager.lang.Equals("es_angle") || gameManager.lang.Equals("es")) {
            saReady.AnimationName = "animation_sp";    
        }
        else if (gameManager.lang.Equals("pt")) {
            saReady.AnimationName = "animation_po";
        }
        else if (gameManager.lang.Equals("de")) {
            saReady.AnimationName = "animation_g";    
        }
        // Kept hidden until StepReady shows it.
        saReady.gameObject.SetActive(false);
        
        // Sound
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/1");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/2");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/3");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/4");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/5");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/6");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/7");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/8");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/9");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/10");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/11");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/12");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/13");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/14");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/15");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/16");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/17");
        soundManager.PreloadSFX("Sounds/ment_" + gameManager.lang + "/18");
        
        // The first run has curStep 0, the ready step.
        StartCoroutine(ProcessStep());
    }

    /// <summary>
    /// Drives the countdown. If the game is running but the device is disconnected, it opens the
    /// connect popup (the popup flag prevents repeats) and skips the frame. The timer also stops
    /// while disconnected, after the end and between steps. When the timer runs out, it advances
    /// the step and restarts ProcessStep.
    /// </summary>
    public override void Update()
    { // Update is called once per frame
        base.Update();
        
        if (isGameReady && !isGameEnd && !gameManager.isConnected && !gameManager.bluetoothManager.isShowConnectPopup) {
            StartCoroutine(gameManager.bluetoothManager.ShowConnectPopup(this));
            return;
        }
        
        if (isGameEnd || !isGameReady || !gameManager.isConnected) {
            return;
        }
        
        if (!isGameReady) {
            return;
        }
        
        // Uses scaled delta time, so a Time.timeScale of 0 during pause freezes the countdown; the
        // value is clamped at 0.
        curTimer = curTimer - 1 * Time.deltaTime;
        if (curTimer < 0) {
            curTimer = 0;
        }
        lblTimer.text = curTimer.ToString("N0");
        Debug.Log("=============GameScene.update==========curTimer===>" + curTimer);
        
        // for warning
        if ((curStep < (int)SceneStep.StepGargle2) && (!isWarning) && (warningTime > (int)curTimer) && (brushCount <= 3)) { // warning
            Debug.Log("=============GameScene.update==========show warning===>");
            taWarning.gameObject.SetActive(true);
            isWarning = true;    
            taWarning.enabled = true;
        }
        
        // Because the cast truncates, a step ends once less than one second remains. A 20 s step
        // therefore runs for about 19 s, which matches the stepTimer - 1 duration given to the
        // brush tweens.
        if ((int)curTimer <= 0) {
            Debug.Log("=============GameScene.update==========  curTimer <= 0 and curTimerIndex++===>:" + curTimerIndex);
            curTimerIndex++;
            
            // Past the rinse entry, the game moves to StepResult. Clearing isGameReady keeps this
            // branch from running again while ProcessStep works.
            if (curTimerIndex >= stepTimer.Length) {
                curStep++;
                isGameReady = false;
                Debug.Log("=============GameScene.update==========show ProcessStep11111===>");
                StartCoroutine(ProcessStep());
                
                return;
            } else {
                // Loads the next step's length and resets the warning so it can show once in the
                // new step.
                curTimer = stepTimer[curTimerIndex];
                
                // for warning
                isWarning = false;
                warningTime = (int)(curTimer * 0.5f);
                taWarning.enabled = false;
                taWarning.tweenFactor = 0;
                taWarning.GetComponent<UISprite>().alpha = 0;
                taWarning.gameObject.SetActive(false);
            }
            
            // isGameReady stays false until the new ProcessStep run finishes its setup, so the
            // timer and brushing wait for it.
            curStep++;
            isGameReady = false;
            
            Debug.Log("=============GameScene.update==========show ProcessStep222222===>");
            StartCoroutine(ProcessStep());
        }
        
        // The A key also counts as a brush stroke.
        if (Input.GetKeyDown(KeyCode.A)) {
            AddBrushCount();
        }
    }
    
    /// <summary>
    /// Counts one brush stroke: it plays the score sound, updates the count label, starts one
    /// cell's disappear animation, then reads the step's points and awards a star at the half and
    /// full brush counts. Calls are ignored while paused, after the end, between steps and during
    /// the rinse.
    /// </summary>
    public void AddBrushCount()
    {
        if (isPause) {
            return;
        }
        
        if (isGameEnd) {
            return;
        }
        
        if (!isGameReady) {
            return;
        }
        
        // The rinse has no score table and no stars.
        if (curStep == (int)SceneStep.StepGargle2) {
            return;
        }
        
        soundManager.PlaySFX("Sounds/effect/get_score", false);
        brushCount++;
        RefreshBrushCount();
        RemoveCells();
        
        // Steps 1–4 use table 0, steps 5–8 table 1 and the tongue step table 2; the limit is the
        // chosen table's last index.
        switch (curStep) {
            case (int)SceneStep.StepOuterBottom: 
            case (int)SceneStep.StepOuterTop: 
            case (int)SceneStep.StepInnerTop:
            case (int)SceneStep.StepInnerBottom:
            scoreTableIndex = 0;
            scoreCountLimit = stepScore[scoreTableIndex].Length - 1;
            break;
            case (int)SceneStep.StepFrontBottomLeft:
            case (int)SceneStep.StepFrontBottomRight: 
            case (int)SceneStep.StepFrontTopLeft:
            case (int)SceneStep.StepFrontTopRight:
            scoreTableIndex = 1;
            scoreCountLimit = stepScore[scoreTableIndex].Length - 1;
            break;
            case (int)SceneStep.StepTongue:
            scoreTableIndex = 2;
            scoreCountLimit = stepScore[scoreTableIndex].Length - 1;
            break;
        }
        
        if (!isScoreAdded) {
            // Example with step1Score8: the 11th brush sets tempScore to 7 and draws the half star
            // (22 / 2 = 11), and the 22nd sets it to 10 and draws the full star.
            tempScore = stepScore[scoreTableIndex][brushCount];
            
            if (brushCount == scoreCountLimit / 2 || brushCount == scoreCountLimit) { // Refresh Score Star
                RefreshScore();
            }
            
            if (brushCount >= scoreCountLimit) {
                isScoreAdded = true;
            }
        }
    }
    
    /// <summary>
    /// Instantiates one of five cell prefabs at the origin, each with equal chance. Random.Range
    /// with int bounds excludes 5, so randCell is 0 to 4. The caller parents and places the cell.
    /// </summary>
    private GameObject MakeCell()
    {
        Debug.Log("=============GameScene.MakeCell==========>start");
        GameObject cell;
        int randCell = Random.Range(0, 5);
        if (randCell == 0) {
            Debug.Log("=============GameScene.MakeCell==========>imgBlueCell");
            cell = Instantiate(Resources.Load("Prefabs/imgBlueCell"), Vector3.zero, Quaternion.identity) as GameObject;
        } else if (randCell == 1) {
            Debug.Log("=============GameScene.MakeCell==========>imgGreenCell");
            cell = Instantiate(Resources.Load("Prefabs/imgGreenCell"), Vector3.zero, Quaternion.identity) as GameObject;
        } else if (randCell == 2) {
            Debug.Log("=============GameScene.MakeCell==========>imgOrangeCell");
            cell = Instantiate(Resources.Load("Prefabs/imgOrangeCell"), Vector3.zero, Quaternion.identity) as GameObject;
        } else if (randCell == 3) {
            Debug.Log("=============GameScene.MakeCell==========>imgPinkCell");
            cell = Instantiate(Resources.Load("Prefabs/imgPinkCell"), Vector3.zero, Quaternion.identity) as GameObject;
        } else {
            Debug.Log("=============GameScene.MakeCell==========>imgPurpleCell");
            cell = Instantiate(Resources.Load("Prefabs/imgPurpleCell"), Vector3.zero, Quaternion.identity) as GameObject;
        }
        Debug.Log("=============GameScene.MakeCell==========>end");
        return cell;
    }
    
    /// <summary>
    /// Fills the current step's Cells node with randomly sized cells. Each Vector4 is a band: x to
    /// y is its horizontal span and z to w its vertical span. The span is cut into as many equal
    /// slices as the band has cells, and one cell goes at a random x in each slice, which spreads
    /// the cells along the band.
    /// </summary>
    private void AddCells()
    {
        Debug.Log("=============GameScene.AddCells==========>start");
        int MAX_CELL = 12;
        int MAX_CELL_2 = 0;
        int MAX_CELL_3 = 0;
        Vector4 rangeCell = Vector4.zero;
        Vector4 rangeCell2 = Vector4.zero;
        Vector4 rangeCell3 = Vector4.zero;

        Transform parentCells = null;
        
        // Chooses the parent and bands from curStep, which equals the step ProcessStep is setting
        // up because ProcessStep is always started without an argument.
        switch (curStep) {
            case (int)SceneStep.StepOuterBottom:
            parentCells = imgPoint_OuterBottom.transform.Find("Cells");
            rangeCell = new Vector4(400, -400, -50, -100);
            break;
            
            case (int)SceneStep.StepOuterTop:
            parentCells = imgPoint_OuterTop.transform.Find("Cells");
            rangeCell = new Vector4(-400, 400, 110, 80);
            break;
            
            // The inner steps spread 5, 8 and 5 cells over three bands, 18 in all. Every other
            // step uses one band, and the loops for bands with zero cells do not run.
            case (int)SceneStep.StepInnerTop:
            parentCells = imgPoint_InnerTop.transform.Find("Cells");
            rangeCell = new Vector4(300, 200, 220, 200);
            rangeCell2 = new Vector4(200, -240, 140, 120);
            rangeCell3 = new Vector4(-240, -340, 220, 200);
            MAX_CELL = 5;
            MAX_CELL_2 = 8;
            MAX_CELL_3 = 5;
            break;
            
            case (int)SceneStep.StepInnerBottom:
            parentCells = imgPoint_InnerBottom.transform.Find("Cells");
            rangeCell = new Vector4(-340, -200, -170, -190);
            rangeCell2 = new Vector4(-200, 200, -100, -70);
            rangeCell3 = new Vector4(200, 330, -170, -190);
            MAX_CELL = 5;
            MAX_CELL_2 = 8;
            MAX_CELL_3 = 5;
            break;
            
            case (int)SceneStep.StepFrontBottomLeft:
            parentCells = imgPoint_FrontBottomLeft.transform.Find("Cells");
            rangeCell = new Vector4(-260, -240, -50, -100);
            MAX_CELL = 6;
            break;
            
            case (int)SceneStep.StepFrontBottomRight:
            parentCells = imgPoint_FrontBottomRight.transform.Find("Cells");
            rangeCell = new Vector4(260, 240, -50, -100);
            MAX_CELL = 6;
            break;
            
            case (int)SceneStep.StepFrontTopLeft:
            parentCells = imgPoint_FrontTopLeft.transform.Find("Cells");
            rangeCell = new Vector4(-250, -230, 80, 130);
            MAX_CELL = 6;
            break;
            
            case (int)SceneStep.StepFrontTopRight:
            parentCells = imgPoint_FrontTopRight.transform.Find("Cells");
            rangeCell = new Vector4(260, 280, 80, 130);
            MAX_CELL = 6;
            break;
            
            case (int)SceneStep.StepTongue:
            parentCells = imgPoint_Tongue.transform.Find("Cells");
            rangeCell = new Vector4(-50, 50, -60, -100);
            MAX_CELL = 8;
            break;
        }
        
        Debug.Log("=============GameScene.AddCells==========>MAX_CELL" + MAX_CELL);
        // Example for StepOuterBottom: 400 to -400 over 12 cells gives slices about -66.7 wide.
        // Cell 0 lands between 400 and 333.3 and cell 11 between -333.3 and -400, each at a y from
        // -50 to -100.
        for (int i = 0; i < MAX_CELL; ++i) {
            GameObject cell = MakeCell();
            // The cell is parented before localPosition is set, so its position is relative to the
            // Cells node.
            cell.transform.parent = parentCells.transform;
            
            // Uniform scale between 0.5 and 1 in x and y.
            float scale = Random.Range(0.5f, 1f);
            cell.transform.localScale = new Vector3(scale, scale, 1f);
            
            float width = (rangeCell.y - rangeCell.x) / MAX_CELL;
            float from = i == 0 ? rangeCell.x : rangeCell.x + width * i;
            float to = rangeCell.x + width * (i + 1);
            
            float x = Random.Range(from, to);
            cell.transform.localPosition = new Vector3(x, Random.Range(rangeCell.z, rangeCell.w), 0f);
            
            cell.SetActive(true);
        }
        
        Debug.Log("=============GameScene.AddCells==========>MAX_CELL_2" + MAX_CELL_2);
        // Second and third bands, used only by the inner steps.
        for (int i = 0; i < MAX_CELL_2; ++i) {
            GameObject cell = MakeCell();
            cell.transform.parent = parentCells.transform;
            
            float scale = Random.Range(0.5f, 1f);
            cell.transform.localScale = new Vector3(scale, scale, 1f);
            
            float width = (rangeCell2.y - rangeCell2.x) / MAX_CELL_2;
            float from = i == 0 ? rangeCell2.x : rangeCell2.x + width * i;
            float to = rangeCell2.x + width * (i + 1);
            
            float x = Random.Range(from, to);
            cell.transform.localPosition = new Vector3(x, Random.Range(rangeCell2.z, rangeCell2.w), 0f);
            
            cell.SetActive(true);
        }
        
        Debug.Log("=============GameScene.AddCells==========>MAX_CELL_3" + MAX_CELL_3);
        for (int i = 0; i < MAX_CELL_3; ++i) {
            GameObject cell = MakeCell();
            cell.transform.parent = parentCells.transform;
            
            float scale = Random.Range(0.5f, 1f);
            cell.transform.localScale = new Vector3(scale, scale, 1f);
            
            float width = (rangeCell3.y - rangeCell3.x) / MAX_CELL_3;
            float from = i == 0 ? rangeCell3.x : rangeCell3.x + width * i;
            float to = rangeCell3.x + width * (i + 1);
            
            float x = Random.Range(from, to);
            cell.transform.localPosition = new Vector3(x, Random.Range(rangeCell3.z, rangeCell3.w), 0f);
      
            cell.SetActive(true);
        }
        
        Debug.Log("=============GameScene.AddCells==========>end");
    }
    
    /// <summary>
    /// Starts the disappear animation of one cell in the current step's Cells node. The first child
    /// whose SkeletonAnimation name lacks "sarajim" gets that name plus "_sarajim", played once on
    /// track 0, and the loop stops there. Children whose name already contains the marker are
    /// skipped, and if none are left, nothing happens. The cells are not destroyed here.
    /// </summary>
    private void RemoveCells()
    {
        Debug.Log("=============GameScene.RemoveCells==========>start");
        Transform parentCells = null;
        
        switch (curStep) {
            case (int)SceneStep.StepOuterBottom:
            parentCells = imgPoint_OuterBottom.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepOuterTop:
            parentCells = imgPoint_OuterTop.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepInnerTop:
            parentCells = imgPoint_InnerTop.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepInnerBottom:
            parentCells = imgPoint_InnerBottom.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepFrontBottomLeft:
            parentCells = imgPoint_FrontBottomLeft.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepFrontBottomRight:
            parentCells = imgPoint_FrontBottomRight.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepFrontTopLeft:
            parentCells = imgPoint_FrontTopLeft.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepFrontTopRight:
            parentCells = imgPoint_FrontTopRight.transform.Find("Cells");
            break;
            
            case (int)SceneStep.StepTongue:
            parentCells = imgPoint_Tongue.transform.Find("Cells");
            break;
        }
        
        if (parentCells == null) {
            return;
        }
        
        for (int i = 0; i < parentCells.transform.childCount; i++) {
            SkeletonAnimation saCell = parentCells.GetChild(i).GetComponent<SkeletonAnimation>();
            Debug.Log("=============GameScene.RemoveCells==========>cells" + i + "==>" + saCell);
            if (saCell != null && saCell.AnimationName != null) {
                if (!(saCell.AnimationName.Contains("sarajim"))) {
                    string animation = saCell.AnimationName + "_sarajim";
                    saCell.state.SetAnimation(0, animation, false);
                    break;
                }
            }
        }
        
        Debug.Log("=============GameScene.RemoveCells==========>end");
    }
    
    /// <summary>
    /// Shows the star in slot starIndex and advances the index. The first call in a step plays the
    /// half-star clips start2 then loop2. The second plays start and loop and hides the previous
    /// slot after 1 s through PreStarEnable, so the full star takes the half star's place. Each
    /// loop clip is queued with a 1.367 s delay.
    /// </summary>
    private void RefreshScore()
    {
        SkeletonAnimation imgScore = starGrid.transform.GetChild(starIndex).GetComponent<SkeletonAnimation>();
        imgScore.gameObject.SetActive(true);
        soundManager.PlaySFX("Sounds/effect/get_star", false);
        
        if (!isHalfStar) {
            isHalfStar = true;
            imgScore.state.SetAnimation(0, "start2", false);
            imgScore.state.AddAnimation(0, "loop2", true, 1.367f);
        } else {
            isHalfStar = false;
            GameObject imgScorePre = starGrid.transform.GetChild(starIndex - 1).gameObject;
            StartCoroutine(PreStarEnable(imgScorePre));
            imgScore.state.SetAnimation(0, "start", false);
            imgScore.state.AddAnimation(0, "loop", true, 1.367f);
        }
        
        starIndex++;
    }
    
    /// <summary>
    /// Waits one second of scaled time, so a pause delays the hiding.
    /// </summary>
    private IEnumerator PreStarEnable(GameObject imgScorePre)
    {
        yield return new WaitForSeconds(1f);
        
        imgScorePre.SetActive(false);
    }
    
    /// <summary>
    /// Writes brushCount to the count label unless the label is hidden, as it is during the rinse.
    /// </summary>
    private void RefreshBrushCount()
    {
        if (lblCount != null && !lblCount.gameObject.activeSelf) {
            return;
        }
        
        lblCount.text = brushCount.ToString();
    }
    
    /// <summary>
    /// Opens the pause popup once and freezes scaled time; a second press while paused does
    /// nothing.
    /// </summary>
    public void btnPause_Click()
    {
        if (isPause) {
            return;
        }
        isPause = true;
        StartCoroutine(ShowPopup(panelPause.gameObject, "Panel - BlackMask(Clone)"));
        
        Time.timeScale = 0f;
    }
    
    /// <summary>
    /// Closes the popup and restores normal time, which resumes the countdown and any pending
    /// coroutine waits.
    /// </summary>
    public void btnResume_Click()
    {
        ClosePopup();
        isPause = false;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Leaves for MainScene. Time is restored first because Time.timeScale is global and keeps its
    /// value across scene loads. isGameEnd stops Update and brushing, and a connected device is
    /// disconnected and its flag cleared.
    /// </summary>
    public void btnGoMain_Click()
    {
        ClosePopup();
        Time.timeScale = 1f;
        
        isGameEnd = true;
        
        if (gameManager.isConnected) {
            gameManager.bdBluetooth.DisconnectDevice();
            gameManager.isConnected = false;
        }
        
        Singleton<SceneManager>.Instance.LoadLevel("MainScene", null);
    }
    
    /// <summary>
    /// Application.Quit has no effect in the Unity editor.
    /// </summary>
    public void btnQuit()
    {
        Application.Quit ();
    }
    
    /// <summary>
    /// Sets up one step, given by newStep or, when it is omitted, by curStep. For steps 1 to 10 it
    /// first resets the per-step state: label text, brush count, tempScore folded into score, star
    /// state and timer. It then hides every guide point and runs the step's case. At the end it
    /// sets isGameReady so Update resumes, except after StepResult, when curTimerIndex has reached
    /// stepTimer.Length.
    /// </summary>
    private IEnumerator ProcessStep(int newStep = -1)
    {
        Debug.Log("=============GameScene.ProcessStep==========gamenewStep==>" + newStep);
        if (newStep == -1) {
            newStep = curStep;
        }
        
        // stepText.Length is 10, so this block covers steps 1 to 10 and skips StepReady and
        // StepResult.
        if (newStep > 0 && newStep <= stepText.Length) {
            lblInfo.text = languageManager.RawTextDatabase[stepText[newStep - 1]];
            brushCount = 0;
            score += tempScore;
            tempScore = 0;
            isScoreAdded = false;
            // Each step starts with its half star, even when the last one ended before its full star.
            isHalfStar = false;
            RefreshBrushCount();
            // Reloads the timer from curTimerIndex, which Update has already advanced to this
            // step's entry.
            curTimer = stepTimer[curTimerIndex];
            lblTimer.text = curTimer.ToString("N0");
        }
        
        imgPoint_OuterBottom.gameObject.SetActive(false);
        imgPoint_OuterTop.gameObject.SetActive(false);
        imgPoint_InnerTop.gameObject.SetActive(false);
        imgPoint_InnerBottom.gameObject.SetActive(false);
        imgPoint_FrontTopLeft.gameObject.SetActive(false);
        imgPoint_FrontTopRight.gameObject.SetActive(false);
        imgPoint_FrontBottomLeft.gameObject.SetActive(false);
        imgPoint_FrontBottomRight.gameObject.SetActive(false);
        imgPoint_Tongue.gameObject.SetActive(false);
        SkeletonAnimation saBrushSA = null;
        
        Debug.Log("=============GameScene.ProcessStep==========curStep==>" + curStep);
        switch (newStep) 
        {
            case (int)SceneStep.StepReady:
            Debug.Log("=============GameScene.ProcessStep==========StepReady==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/2", false);
            saReady.gameObject.SetActive(true);
            // Starts the first TweenPosition on the character.
            imgChar.GetComponents<TweenPosition>()[0].enabled = true;
            // Waits 4.1 s of scaled time for the ready animation before showing the UI.
            yield return new WaitForSeconds(4.1f);
            panelUI.gameObject.SetActive(true);
            
            // Set before the connection wait so that Update can open the connect popup while the
            // device is disconnected.
            isGameReady = true;
            
            while (!gameManager.isConnected) {
                yield return null;    
            }
            Debug.Log("=============MainScene.ProcessStep==========hide checkisConnected");
            
            // Starts step 1 as a separate coroutine; this run then falls through to the end and
            // sets isGameReady again.
            curStep++;
            StartCoroutine(ProcessStep());
            break;
                
            case (int)SceneStep.StepOuterBottom:
            Debug.Log("=============GameScene.ProcessStep==========StepOuterBottom==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/3", false);
            imgPoint_OuterBottom.gameObject.SetActive(true);
            saBrushSA = imgPoint_OuterBottom.Find("imgBrush").GetComponent<SkeletonAnimation>();
            // The brush tween lasts stepTimer - 1 seconds, which is how long the countdown runs
            // before the step ends; for example, 19 s for a 20 s step.
            saBrushSA.GetComponent<TweenPosition>().duration = stepTimer[curTimerIndex] - 1f;
            AddCells();
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
            
            break;
            
            case (int)SceneStep.StepOuterTop:
            Debug.Log("=============GameScene.ProcessStep==========StepOuterTop==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/4", false);
            imgPoint_OuterTop.gameObject.SetActive(true);
            saBrushSA = imgPoint_OuterTop.Find("imgBrush").GetComponent<SkeletonAnimation>();
            saBrushSA.GetComponent<TweenPosition>().duration = stepTimer[curTimerIndex] - 1f;
            AddCells();
            // Waits 2 s after the cells appear before moving the brush. The countdown is not
            // running yet, because isGameReady is still false.
            yield return new WaitForSeconds(2f);
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
            
            break;
            
            case (int)SceneStep.StepInnerTop:
            Debug.Log("=============GameScene.ProcessStep==========StepInnerTop==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/5", false);
            // Cross-fades from the front character to imgCharOutside and waits for the fade before
            // showing the inner guide.
            yield return StartCoroutine(ChangeChar(imgChar, imgCharOutside));
            imgPoint_InnerTop.gameObject.SetActive(true);
            saBrushSA = imgPoint_InnerTop.Find("imgBrush").GetComponent<SkeletonAnimation>();
            TweenPosition[] twPos = saBrushSA.GetComponents<TweenPosition>();
            // Three tweens split the step into a quarter, a half and a quarter of stepTimer - 1.
            // Example: 20 s gives 4.75, 9.5 and 4.75 s.
            twPos[0].duration = (stepTimer[curTimerIndex] - 1f) / 4f;
            twPos[1].duration = (stepTimer[curTimerIndex] - 1f) / 2f;
            twPos[2].duration = (stepTimer[curTimerIndex] - 1f) / 4f;
            AddCells();
            yield return new WaitForSeconds(2f);
            // Each tween's end plays the next one forward, so enabling only the first runs all
            // three in order.
            EventDelegate eventDelegate = new EventDelegate(twPos[1], "PlayForward");
            twPos[0].AddOnFinished(eventDelegate);
            eventDelegate = new EventDelegate(twPos[2], "PlayForward");
            twPos[1].AddOnFinished(eventDelegate);
            twPos[0].enabled = true;
            
            break;
            
            case (int)SceneStep.StepInnerBottom:
            Debug.Log("=============GameScene.ProcessStep==========StepInnerBottom==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/6", false);
            // Keeps imgCharOutside from the previous step and chains its three tweens the same way
            // as StepInnerTop.
            imgPoint_InnerBottom.gameObject.SetActive(true);
            saBrushSA = imgPoint_InnerBottom.Find("imgBrush").GetComponent<SkeletonAnimation>();
            TweenPosition[] twPos2 = saBrushSA.GetComponents<TweenPosition>();
            twPos2[0].duration = (stepTimer[curTimerIndex] - 1f) / 4f;
            twPos2[1].duration = (stepTimer[curTimerIndex] - 1f) / 2f;
            twPos2[2].duration = (stepTimer[curTimerIndex] - 1f) / 4f;
            AddCells();
            yield return new WaitForSeconds(2f);
            EventDelegate eventDelegate2 = new EventDelegate(twPos2[1], "PlayForward");
            twPos2[0].AddOnFinished(eventDelegate2);
            eventDelegate2 = new EventDelegate(twPos2[2], "PlayForward");
            twPos2[1].AddOnFinished(eventDelegate2);
            twPos2[0].enabled = true;
            
            break;
            
            case (int)SceneStep.StepFrontBottomLeft:
            Debug.Log("=============GameScene.ProcessStep==========StepFrontBottomLeft==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/10", false);
            // The front steps switch back to the front-facing character. Here gender 0 gets the
            // "girl_1" animation, and any other value gets "boy_1", as in Start.
            if (userInfo["gender"].AsInt != 0) {
                imgChar.GetComponent<SkeletonAnimation>().AnimationName = "boy_1";
            } else {
                imgChar.GetComponent<SkeletonAnimation>().AnimationName = "girl_1";
            }
            
            // Places the front character before fading it back in from imgCharOutside.
            imgChar.transform.localPosition = new Vector3(0f, -50f, 0f);
            yield return StartCoroutine(ChangeChar(imgCharOutside, imgChar));
            imgPoint_FrontBottomLeft.gameObject.SetActive(true);
            saBrushSA = imgPoint_FrontBottomLeft.Find("imgBrush").GetComponent<SkeletonAnimation>();
            AddCells();
            yield return new WaitForSeconds(2f);
            // The front steps keep the duration already set on the tween component.
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
            
            break;
            
            case (int)SceneStep.StepFrontBottomRight:
            Debug.Log("=============GameScene.ProcessStep==========StepFrontBottomRight==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/11", false);
            imgPoint_FrontBottomRight.gameObject.SetActive(true);
            saBrushSA = imgPoint_FrontBottomRight.Find("imgBrush").GetComponent<SkeletonAnimation>();
            AddCells();
            yield return new WaitForSeconds(2f);
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
                
            break;
            
            case (int)SceneStep.StepFrontTopLeft:
            Debug.Log("=============GameScene.ProcessStep==========StepFrontTopLeft==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/13", false);
            imgPoint_FrontTopLeft.gameObject.SetActive(true);
            saBrushSA = imgPoint_FrontTopLeft.Find("imgBrush").GetComponent<SkeletonAnimation>();
            AddCells();
            yield return new WaitForSeconds(2f);
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
            
            break;
            
            case (int)SceneStep.StepFrontTopRight:
            Debug.Log("=============GameScene.ProcessStep==========StepFrontTopRight==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/12", false);
            imgPoint_FrontTopRight.gameObject.SetActive(true);
            saBrushSA = imgPoint_FrontTopRight.Find("imgBrush").GetComponent<SkeletonAnimation>();
            AddCells();
            yield return new WaitForSeconds(2f);
            saBrushSA.GetComponent<TweenPosition>().enabled = true;
            
            break;
            
            case (int)SceneStep.StepTongue:
            Debug.Log("=============GameScene.ProcessStep==========StepTongue==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/9", false);
            // Makes the count, brush icon and score bar visible and hides the rinse panel for the
            // tongue step.
            lblCount.gameObject.SetActive(true);
            spBrush.SetActive(true);
            saScoreBar.SetActive(true);
            panelGargle.gameObject.SetActive(false);
            yield return null;
            
            if (userInfo["gender"].AsInt != 0) {
                imgChar.GetComponent<SkeletonAnimation>().AnimationName = "boy_1";
            } else {
                imgChar.GetComponent<SkeletonAnimation>().AnimationName = "girl_1";
            }
            imgChar.transform.localPosition = new Vector3(0f, -50f, 0f);
            // After the front steps imgChar is already the active view, so this call sets its
            // alpha to 0 and fades it in again.
            yield return StartCoroutine(ChangeChar(imgCharOutside, imgChar));
            
            // The tongue step adds cells but starts no brush tween.
            imgPoint_Tongue.gameObject.SetActive(true);
            AddCells();
            yield return new WaitForSeconds(2f);
            
            break;
            case (int)SceneStep.StepGargle2:
            Debug.Log("=============GameScene.ProcessStep==========StepGargle2==>");
            soundManager.PlaySFX("Sounds/ment_" + (gameManager.lang) + "/7", false);
            // Set early so that Update counts the rinse timer down during the animation below.
            // When that timer runs out, Update starts StepResult; AddBrushCount ignores this step.
            isGameReady = true;
            if (userInfo["gender"].AsInt != 0) {
                imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "boy_water_12";
            } else {
                imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "girl_water_12";
            }
            // Places the rinse view lower before fading it in from the front character.
            imgCharOutside.transform.localPosition = new Vector3(0f, -350f, 0f);
            yield return StartCoroutine(ChangeChar(imgChar, imgCharOutside));
            lblCount.gameObject.SetActive(false);
            spBrush.SetActive(false);
            saScoreBar.SetActive(false);
            panelGargle.gameObject.SetActive(true);
            // The gargle sounds play at 1 s and 6.3 s. The last wait reads stepTimer[9], so a 12 s
            // rinse waits a further 12 - 1 - 5.3 = 5.7 s.
            yield return new WaitForSeconds(1f);
            soundManager.PlaySFX("Sounds/effect/gargle_short", false);
            yield return new WaitForSeconds(5.3f);
            soundManager.PlaySFX("Sounds/effect/gargle_long", false);
            yield return new WaitForSeconds(stepTimer[newStep - 1] - 1f - 5.3f);
            
            break;
            case (int)SceneStep.StepResult:
            Debug.Log("=============GameScene.ProcessStep==========StepResult==>");
            // Switches the outside view's clip after the rinse, then restores the count, brush
            // icon and score bar and hides the rinse panel.
            if (userInfo["gender"].AsInt != 0) {
                imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "boy";
            } else {
                imgCharOutside.GetComponent<SkeletonAnimation>().AnimationName = "girl";
            }
            yield return new WaitForSeconds(1f);
            lblCount.gameObject.SetActive(true);
            spBrush.SetActive(true);
            saScoreBar.SetActive(true);
            panelGargle.gameObject.SetActive(false);
            yield return null;
            
            // Any positive score earns a 10-point bonus; a score of 0 stays 0.
            if (score > 0) {
                score += 10;    
            }
            
            // Clear UI
            panelUI.gameObject.SetActive(false);
            
            // Show game result panel
            panelResult.gameObject.SetActive(true);
            // Hands the final score to the result panel; isGameEnd then stops Update and further
            // brushes.
            panelResult.GetComponent<GameResultPanel>().Init(score);

            isGameEnd = true;
            lblTimer.text = "0";
            
            break;
        }
        
        // Only true after the rinse timer has run out, so the result step never sets isGameReady.
        if (curTimerIndex >= stepTimer.Length) {
            yield break;
        }
        
        isGameReady = true;
    }
    
    /// <summary>
    /// Cross-fades two Spine characters by skeleton alpha. next is shown at alpha 0; each loop pass
    /// lowers current by 3 × deltaTime, waits a frame, raises next at the same rate and waits
    /// again. At 60 fps a pass changes alpha by 0.05 over two frames, so the fade takes about 20
    /// passes, roughly 0.67 s. Callers yield on it, so their step waits for the fade.
    /// </summary>
    private IEnumerator ChangeChar(GameObject current, GameObject next)
    {
        SkeletonAnimation saCurrent = current.GetComponent<SkeletonAnimation>();
        SkeletonAnimation saNext = next.GetComponent<SkeletonAnimation>();
        
        saCurrent.skeleton.a = 1f;
        saNext.skeleton.a = 0f;
        next.SetActive(true);
        
        while (saCurrent.skeleton.a > 0f) {
            float newAlpha = saCurrent.skeleton.a - 3f * Time.deltaTime;

            if (newAlpha < 0) {
                newAlpha = 0;
            }
    
            saCurrent.skeleton.a = newAlpha;
            yield return null;
            newAlpha = saNext.skeleton.a + 3f * Time.deltaTime;
            
            if (newAlpha > 1) {
                newAlpha = 1;
            }
            
            saNext.skeleton.a = newAlpha;
            yield return null;
        }
        // Forces full alpha, since the per-frame steps on next need not add up to exactly 1;
        // current is then deactivated.
        saNext.skeleton.a = 1f;
        current.SetActive(false);
    }

    /// <summary>
    /// Passes the language change on to gameManager.ApplyLangObjects.
    /// </summary>
    void OnLanguageChanged(LanguageManager languageManager)
    {
        // Apply language
        gameManager.ApplyLangObjects("");
    }
}
