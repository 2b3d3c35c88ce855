/*
 * Gives an NGUI widget a press effect and a delayed click. Pressing scales it up 5% over 0.05 s,
 * and releasing scales it back. A click runs onButtonDelegate only when a tween then finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubEventTrigger : MonoBehaviour {
	TweenScale tweener;
	UIEventTrigger eventTrigger;
	bool isClick = false;

	public List<EventDelegate> onButtonDelegate = new List<EventDelegate>();

	void Start()
	{
		GameObject go = gameObject;

		tweener = go.AddComponent<TweenScale>();
		tweener.enabled = false;
		tweener.AddOnFinished(TweenerFinished);
		tweener.from = new Vector3(1, 1, 1);
		tweener.to = new Vector3(1.05f, 1.05f, 1.05f);
		tweener.duration = 0.05f;

		eventTrigger = go.AddComponent<UIEventTrigger>();
		EventDelegate.Add(eventTrigger.onClick, EventTriggerClick);
		EventDelegate.Add(eventTrigger.onPress, tweener.PlayForward);
		EventDelegate.Add(eventTrigger.onRelease, tweener.PlayReverse);
	}

	public void EventTriggerClick() {
		isClick = true;
	}

	void TweenerFinished() {
		// The flag is cleared first, so one click runs the delegates only once.
		if(isClick == false) return;
		isClick = false;

		EventDelegate.Execute(onButtonDelegate);
	}
}
