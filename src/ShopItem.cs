using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one catalogue image; SetItemImage is a coroutine and must be started with StartCoroutine.
/// </summary>
public class ShopItem : MonoBehaviour
{
    //블로그 이미지 url
    private string _url;
    
    //이미지 받아오기
    public IEnumerator SetItemImage(string s_url)
    {
        WWW www = new WWW(s_url);
        yield return www;

        // The item stays hidden from when the download ends until its texture has been assigned,
        // and stays so when the download failed.
        gameObject.SetActive(false);    //set active false

        if(www.isDone && www.error == null)
        {
            GetComponent<UITexture>().material.mainTexture = www.texture;    //이미지 할당
            gameObject.SetActive(true); //set active
        }
        www.Dispose();
    }

    public Texture getimgTexure()
    {
        return GetComponent<UITexture>().material.mainTexture;
    }
}
