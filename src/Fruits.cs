/*
 * A rising bubble in the mini game. Tapping it adds 100 to the score, and passing the top costs a
 * heart. Either way it bursts once, lowers the scene's fruit count and is destroyed a second
 * later.
 */
using UnityEngine;
using Spine.Unity;

public class Fruits : MonoBehaviour {

	private bool	isBoom = false;
	private float	upSpeed = 0.2f;
	private MiniGameScene miniGameScene;

	void Start () {
		// Random.Range with ints excludes 7, so one of the animations "1" to "6" loops.
		GetComponent<SkeletonAnimation>().state.SetAnimation(0, Random.Range (1, 7).ToString(), true);
		upSpeed = Random.Range (0.2f, 0.8f);
		miniGameScene = (MiniGameScene)Singleton<SceneManager>.Instance.currentScene;
	}

	void Update () {
		if(isBoom)	return;
		this.transform.Translate(Vector3.up * upSpeed * Time.deltaTime);

		if(this.transform.localPosition.y >= 400) {
			miniGameScene.heart--;
			miniGameScene.RefreshHeart();
			Boom ();
		}
	}

	public	void Boom()
	{
		if(isBoom)	return;

		Singleton<GameManager>.Instance.soundManager.PlaySFX ("Sounds/bubble_touch", false);
		GetComponent<Collider2D>().enabled = false;
		isBoom = true;
		GetComponent<SkeletonAnimation>().state.SetAnimation(0, "boom", false);
		miniGameScene.fruitCount--;
		Invoke ("DestroySelf", 1f);
	} 

	public	void OnClick()
	{
		if(isBoom)	return;
		miniGameScene.score += 100;
		miniGameScene.RefreshScore();

		Boom();
	}

	void DestroySelf()
	{
		DestroyImmediate(this.gameObject);
	}
}
