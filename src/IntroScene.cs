/*
 * Plays the intro: on Awake it plays a narration clip for the current language and picks the
 * background Spine skeleton from gameManager.background. It plays that background's "start" once,
 * and on completion switches it to "loop" and reveals a language-specific words animation. It also
 * logs Firebase token and message events, starts background music after two seconds, and loads
 * MainScene from btnGoNextScene.
 */
using UnityEngine;

public class IntroScene : SceneClass
{
    [SerializeField]
    private Spine.Unity.SkeletonAnimation saBg;
    [SerializeField]
    private Spine.Unity.SkeletonAnimation saWords;
    [SerializeField]
    private UILabel lbTouch;
    
    public override void Awake ()
    {
        base.Awake();
        // The clip path is built from the language code, so "kr" plays "Sounds/ment_kr/1".
        soundManager.PlaySFX("Sounds/ment_"+Singleton<GameManager>.Instance.lang+"/1");
        
        // Hidden until EndDelegate runs, so the words appear only after the background's start
        // animation.
        saWords.gameObject.SetActive(false);
        
        //bg 선택
        if(gameManager.background.Equals("btn_1"))
        {
            // A background value that matches none of the five buttons leaves the asset assigned
            // in the inspector.
            saBg.skeletonDataAsset 
                = Resources.Load<Spine.Unity.SkeletonDataAsset>("Spine/land_SkeletonData");
        }
        else if(gameManager.background.Equals("btn_2"))
        {
            saBg.skeletonDataAsset 
                = Resources.Load<Spine.Unity.SkeletonDataAsset>("Spine/sea_SkeletonData");
        }
        else if(gameManager.background.Equals("btn_3"))
        {
            saBg.skeletonDataAsset 
                = Resources.Load<Spine.Unity.SkeletonDataAsset>("Spine/space_SkeletonData");
        }
        else if(gameManager.background.Equals("btn_4"))
        {
            saBg.skeletonDataAsset 
                = Resources.Load<Spine.Unity.SkeletonDataAsset>("Spine/island_SkeletonData");
        }
        else if(gameManager.background.Equals("btn_5"))
        {
            saBg.skeletonDataAsset 
                = Resources.Load<Spine.Unity.SkeletonDataAsset>("Spine/snow_SkeletonData");
        }
            
        // Initialize(true) rebuilds the skeleton after the asset swap, so state below belongs to
        // the new asset.
        saBg.Initialize(true);
        saBg.state.SetAnimation(1, "start", false);
        // The handler unsubscribes itself, so it runs only once, on the first completion.
        saBg.state.Complete += EndDelegate;
        
        lbTouch.text = "Touch to start";
        
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
        
        // Invoked by name, so renaming PlayMusic would silently stop the music.
        Invoke("PlayMusic", 2.0f);

    }

    private void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
    {
        UnityEngine.Debug.Log("Received\u00A0Registration\u00A0Token:\u00A0" + token.Token);
    }

    private void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
    {
        UnityEngine.Debug.Log("Received\u00A0a\u00A0new\u00A0message\u00A0from:\u00A0" + e.Message.From);
    }
    
    private void PlayMusic()
    {
        // musicTrack must be a valid index into MUSIC_LIST.
        soundManager.PlayBGM(DefineClass.MUSIC_LIST[gameManager.musicTrack], true);
    }
    
    private void EndDelegate(Spine.TrackEntry trackEntry)
    {
        // The loop replaces "start" on track 1, so the finished start track no longer drives the
        // pose once the loop begins.
        saBg.state.SetAnimation(1, "loop", true);
        // Removed here so each cycle of the looping animation does not re-run this handler.
        saBg.state.Complete -= EndDelegate;
        saWords.gameObject.SetActive(true);
        // Only "kr", "zh-CN" and "jp" get their own words; every other language code uses the
        // "_angle" animations.
        if(gameManager.lang=="kr")
        {
            saWords.state.SetAnimation(0, "start_k", false);
            // A delay of 0 queues the loop to start right as the one-shot start animation ends.
            saWords.state.AddAnimation(0, "loop_k", true,0.0f);
        }
        else if(gameManager.lang=="zh-CN")
        {
            saWords.state.SetAnimation(0, "start_c", false);
            saWords.state.AddAnimation(0, "loop_c", true,0.0f);
        }
        else if(gameManager.lang=="jp")
        {
            saWords.state.SetAnimation(0, "start_j", false);
            saWords.state.AddAnimation(0, "loop_j", true,0.0f);
        }
        else
        {
            saWords.state.SetAnimation(0, "start_angle", false);
            saWords.state.AddAnimation(0, "loop_angle", true,0.0f);
        }
    }
    
    public void btnGoNextScene()
    {
        soundManager.PlaySFX("Sounds/effect/menu_next");
        Singleton<SceneManager>.Instance.LoadLevel("MainScene");
    }    

}
