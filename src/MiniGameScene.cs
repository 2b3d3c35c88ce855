/*
 * Runs a fruit mini game: Update spawns fruit prefabs under panelGame while fewer than five are
 * counted and the game is not over. The public heart and score fields reach the UI only when
 * RefreshHeart or RefreshScore runs. Zero hearts sets isGameOver, which stops spawning and opens
 * the game-over popup. Pause freezes Time.timeScale, resume and going to the main scene restore
 * it, and retry resets hearts, score and fruit.
 */
using UnityEngine;

public class MiniGameScene : SceneClass 
{
    private const int MAX_HEART = 5;

	public Transform panelGame;
	public Transform panelUI;
	public Transform panelPause;
	public Transform panelGameOver;

	[HideInInspector]
	public int fruitCount = 0;
	[HideInInspector]
	public int heart = MAX_HEART;
	[HideInInspector]
	public int score = 0;

  	private UILabel lblScore;
	private UISprite[] imgHeart;
	private bool isGameOver = false;

	void Start () {
		Singleton<GameManager>.Instance.soundManager.PlayBGM ("Sounds/track_2", true);

        lblScore = panelUI.Find("lblScore").GetComponent<UILabel>();
        imgHeart = new UISprite[MAX_HEART];
        imgHeart[0] = panelUI.Find("imgHeart1").GetComponent<UISprite>();
        imgHeart[1] = panelUI.Find("imgHeart2").GetComponent<UISprite>();
        imgHeart[2] = panelUI.Find("imgHeart3").GetComponent<UISprite>();
        imgHeart[3] = panelUI.Find("imgHeart4").GetComponent<UISprite>();
        imgHeart[4] = panelUI.Find("imgHeart5").GetComponent<UISprite>();

		RefreshHeart ();
        RefreshScore();
	}

	void Update () {
		if (isGameOver)
			return ;

		// Random.Range with ints excludes 10, so each frame has a 1 in 10 chance to add one fruit.
		if ((fruitCount < 5) && (Random.Range(0, 10) == 1))
			AddFruit ();
	}

    public void RefreshHeart() 
    {
		print ("heart: " + heart);
		if (heart < 0)
			return ;

		for (int i = 0; i < heart; i++) 
        {
			imgHeart[i].transform.Find ("imgFillHeart").gameObject.SetActive (true);		
		}

		// Clears the remaining hearts from the end: with heart 3, i runs 0 and 1 and empties
		// images 4 and 3.
		for (int i = 0; i < (MAX_HEART - heart); i++) 
        {
			imgHeart[MAX_HEART - i - 1].transform.Find ("imgFillHeart").gameObject.SetActive (false);
		}

		// The flag makes game over fire once, even if RefreshHeart runs again at zero hearts.
		if (heart == 0 && !isGameOver) {

			isGameOver = true;
            StartCoroutine(ShowPopup(panelGameOver.gameObject, "Panel - BlackMask(Clone)"));
		}
	}

    public void RefreshScore()
    {
        lblScore.text = score.ToString("#,0");
    }

	void AddFruit() {
		fruitCount++;

		GameObject fruit = Instantiate(Resources.Load("Prefabs/imgFruit"), Vector3.zero, Quaternion.identity) as GameObject;
		fruit.transform.parent = panelGame;
		fruit.transform.localScale = new Vector3(1, 1, 1);
		fruit.transform.localPosition = new Vector3(Random.Range(-400, 400), -450, 0);
    }

    public void btnPause_Click() {

        Time.timeScale = 0;

        StartCoroutine(ShowPopup(panelPause.gameObject, "Panel - BlackMask(Clone)"));
    }

    public void btnResume_Click()
    {
        ClosePopup();
        Time.timeScale = 1;
    }

    public void btnRetry_Click()
    {
        ClosePopup();

        heart = MAX_HEART;
        score = 0;
        RefreshHeart();
        RefreshScore();

        //모든 과일을 terminate 합니다.
        for (int i = 0; i < panelGame.childCount; i++) 
        {
            // Spawned clones take their name from the prefab, so this test picks out fruit among
            // panelGame's children.
            if (panelGame.GetChild(i).name.Contains("imgFruit"))
            {
                panelGame.GetChild(i).GetComponent<Fruits>().Boom();
            }
        }
        
        fruitCount = 0;
        isGameOver = false;
    }

    public void btnGoMain_Click()
    {
        ClosePopup();

        Time.timeScale = 1;
        Singleton<SceneManager>.Instance.LoadLevel("MainScene");
    }

}
