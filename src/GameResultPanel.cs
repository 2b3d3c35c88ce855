/*
 * Plays the end-of-game result for a given score. Init stores the score and starts a timed
 * sequence: three steps are revealed half a second apart, and the score label counts up one per
 * frame. It then picks a grade by score range, which sets the localized text, the looping Spine
 * animation and the voice line. Last, the grade animation fades in. The language and sound
 * managers are taken from the game manager in Start.
 */
using UnityEngine;
using System.Collections;

public class GameResultPanel : MonoBehaviour {
	private SoundManager soundManager;
	private SmartLocalization.LanguageManager languageManager;

	[SerializeField]
	private GameObject goStep1;
	[SerializeField]
	private GameObject goStep2;
	[SerializeField]
	private GameObject goStep3;
	[SerializeField]
	private UILabel lblScore;
	[SerializeField]
	private UILabel lblResult;
	[SerializeField]
	private Spine.Unity.SkeletonAnimation saResult;

	private int score;

	void Start() {
		soundManager = Singleton<GameManager>.Instance.soundManager;
		languageManager = Singleton<GameManager>.Instance.languageManager;
	}

	public void Init(int _score) {
		score = _score;
		StartCoroutine(_Init());
	}

	private IEnumerator _Init() {
		goStep1.SetActive (true);
		yield return new WaitForSeconds(0.5f);

		goStep2.SetActive (true);
		yield return new WaitForSeconds(0.5f);

		int count = 0;
		// Counting adds one point per frame, so a score of 60 takes 60 frames, about one second at
		// 60 fps. A score of zero or below leaves the label as it was.
		while(count < score) {
			count++;
			lblScore.text = count.ToString();

			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		goStep3.SetActive (true);

		// Alpha starts at 0 and rises only after the grade is chosen, so the old grade animation
		// never shows.
		saResult.skeleton.a = 0;
		yield return null;

		if(score >= 11 && score <= 30) {
			lblResult.text = languageManager.RawTextDatabase ["조금더 열심히!"];
			saResult.state.SetAnimation (0, "4grade", true);
			soundManager.PlaySFX ("Sounds/ment_" + Singleton<GameManager>.Instance.lang + "/17", false);
		}else if(score >= 31 && score <= 50) {
			lblResult.text = languageManager.RawTextDatabase ["잘했어요"];
			saResult.state.SetAnimation (0, "3grade", true);
			soundManager.PlaySFX ("Sounds/ment_" + Singleton<GameManager>.Instance.lang + "/16", false);
		}else if(score >= 51 && score <= 70) {
			lblResult.text = languageManager.RawTextDatabase ["참 잘했어요"];
			saResult.state.SetAnimation (0, "2grade", true);
			soundManager.PlaySFX ("Sounds/ment_" + Singleton<GameManager>.Instance.lang + "/15", false);
		}else if(score >= 71 && score <= 100) {
			lblResult.text = languageManager.RawTextDatabase ["착한 어린이군요"];
			saResult.state.SetAnimation (0, "1grade", true);
			soundManager.PlaySFX ("Sounds/ment_" + Singleton<GameManager>.Instance.lang + "/14", false);
		}else { 
			lblResult.text = languageManager.RawTextDatabase ["충치는 싫어요"];
			saResult.state.SetAnimation (0, "5grade", true);
			soundManager.PlaySFX ("Sounds/ment_" + Singleton<GameManager>.Instance.lang + "/18", false);
		}
		yield return null;
	
		float deltaTime = 0;
		// Alpha rises by 2.5 per second, so the fade lasts about 0.4 s. The last step can pass 1,
		// which is why alpha is set to exactly 1 afterwards.
		while(deltaTime < 1) {
			saResult.skeleton.a = deltaTime;
			deltaTime += Time.deltaTime * 2.5f;
			yield return null;
		}
		saResult.skeleton.a = 1;
		yield return null;
	}
}
