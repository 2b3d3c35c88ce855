/*
 * Registers this component with GameManager on Awake and localizes it on Start using
 * GameManager.lang.
 */
using UnityEngine;

public class LangObject : MonoBehaviour
{
    public string key = "";

    void Awake()
    {
        Singleton<GameManager>.Instance.AddLangObject(this);
    }

	// Use this for initialization
	void Start()
    {
        Singleton<GameManager>.Instance.ApplyLangObject(this, Singleton<GameManager>.Instance.lang);
    }
}
