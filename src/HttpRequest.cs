/*
 * Sends game-server requests through Unity's WWW and passes the reply text to a callback. SendData
 * appends the stored user_id and e_id and can AES-encrypt the whole parameter string into one q
 * field. It then issues a GET or POST and waits in WaitForRequest, which enforces a timeout and
 * shows a loading panel for slow calls. A failed attempt is resent through Retry from the saved
 * prev fields, up to three more times. The reply stays in result, where ParseResult splits it into
 * result_code and result_data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class HttpRequest : MonoBehaviour
{
    /// <summary>
    /// Passed as the key and IV to MCrypt.EncryptAES256 for every encrypted request.
    /// </summary>
    const string key = "YOUR_AES_KEY_HERE_32_BYTES_LONG!";
    const string iv = "YOUR_AES_IV_HERE_32_BYTES_LONG!!";

    private Action<string> m_Callback;

    /// <summary>
    /// Both are milliseconds from the start of the current attempt: after 1200 the loading panel
    /// appears, and after 5000 the attempt is dropped as an error.
    /// </summary>
    [HideInInspector]
    public int timeOut = 5000;
    [HideInInspector]
    public int loadingWaitTime = 1200;

    [HideInInspector]
    public bool debugMode = false;

    /// <summary>
    /// result, isDone, isError and m_Callback belong to the instance, so a SendData started before
    /// the previous one ends replaces them.
    /// </summary>
    [HideInInspector]
    public string result = "";
    [HideInInspector]
    public bool isDone = false;
    [HideInInspector]
    public bool isError = false;

    /// <summary>
    /// lastOriginUrl keeps the plain parameters with the ids, while lastUrl keeps what was actually
    /// sent, the q= form when encrypted; lastUrl is not updated when the parameter string is empty.
    /// </summary>
    [HideInInspector]
    public string lastUrl = "";

    [HideInInspector]
    public string lastOriginUrl = "";

    const int MAX_RETRY_COUNT = 3;
    private int m_RequestStartTime;
    private string userId = "";
    private string eId = "";

    private GameObject imgLoading;

    /// <summary>
    /// These hold the arguments of the latest SendData for Retry to replay. retryCount counts
    /// resends of the current request and returns to 0 when SendData ends.
    /// </summary>
    private string prevUrl = "";
    private string prevParam = "";
    private Action<string> prevCallback;
    private bool prevIsEncrypt;
    private string prevMethod = "";
    private int retryCount = 0;
    /// <summary>
    /// In background mode, no loading panel is created or removed.
    /// </summary>
    private bool isBackgroundMode = false;

    public void SetBackgroundMode(bool isEnabled)
    {
        this.isBackgroundMode = isEnabled;
    }

    /// <summary>
    /// An empty jsonResult means the last reply in result. Unparsable text gives code -1 and the
    /// text "result is null"; otherwise int.Parse on result_code throws when that field is missing
    /// or not numeric.
    /// </summary>
    public void ParseResult(ref int resultCode, ref JSONNode resultData, string jsonResult = "")
    {
        if (jsonResult == string.Empty)
        {
            jsonResult = result;
        }

        JSONNode resultJson = JSON.Parse(jsonResult);
        if (resultJson == null)
        {
            resultCode = -1;
            resultData = "result is null";
            Debug.Log("ParseResult(ERROR): result is null");
            return;
        }
        resultCode = int.Parse((string)resultJson["result_code"]);
        resultData = resultJson["result_data"];
    }

    /// <summary>
    /// Same rules as above, but result_data is returned as a string.
    /// </summary>
    public void ParseResult(ref int resultCode, ref string resultData, string jsonResult = "")
    {
        if (jsonResult == string.Empty)
        {
            jsonResult = result;
        }

        JSONNode resultJson = JSON.Parse(jsonResult);
        if (resultJson == null)
        {
            resultCode = -1;
            resultData = "result is null";
            Debug.Log("ParseResult(ERROR): result is null");
            return;
        }
        resultCode = int.Parse((string)resultJson["result_code"]);
        resultData = (string)resultJson["result_data"];
    }

    /// <summary>
    /// SendData appends the ids only when both are non-empty, so passing an empty one stops both
    /// being sent.
    /// </summary>
    public void SetUserId(string _userId, string _eId)
    {
        this.userId = _userId;
        this.eId = _eId;
    }

    public IEnumerator Retry()
    {
        yield return StartCoroutine(SendData(prevUrl, prevParam, prevCallback, prevIsEncrypt, prevMethod));
    }

    /// <summary>
    /// The steps are: append the ids, save the call for Retry, encrypt, send, and resend on error
    /// while retryCount is below 3. A call that keeps failing therefore makes at most four
    /// attempts.
    /// </summary>
    public IEnumerator SendData(string url, string param = "", Action<string> callback = null, bool isEncrypt = true, string method = "GET")
    {
        isDone = false;
        result = "";

        m_Callback = callback;

        string encParam = "";

        // Saved before the IDs are appended, so a retry sends the caller's params and adds the IDs
        // once.
        prevParam = param;

        if (userId != string.Empty && eId != string.Empty)
        {
            if (param != string.Empty)
            {
                param = param + "&";
            }
            // For example, "device_id=abc" with ids 7 and 9 becomes
            // "device_id=abc&user_id=7&e_id=9".
            param = param + "user_id=" + userId + "&e_id=" + eId;
        }

        prevUrl = url;
        prevCallback = callback;
        prevIsEncrypt = isEncrypt;
        prevMethod = method;

        lastOriginUrl = url + "?" + param;

        if (isEncrypt)
        {
            // The ciphertext is URL-escaped so it can travel as the q value in a query string.
            MCrypt mCrypt = new MCrypt();
            encParam = mCrypt.EncryptAES256(key, iv, param);
            encParam = WWW.EscapeURL(encParam);
            param = "q=" + encParam;
            mCrypt = null;
        }

        // The timer restarts for every attempt, so each retry gets its own timeOut.
        m_RequestStartTime = Environment.TickCount;
        isError = false;
        if (param != string.Empty)
        {
            lastUrl = url + "?" + param;
        }
        if (method.Equals("POST"))
        {
            Dictionary<string, string> paramData = new Dictionary<string, string>();
            // POST sends the encrypted q, or without encryption the params as fields.
            if (isEncrypt)
            {
                paramData.Add("q", encParam);
            }
            else
            {
                // Without encryption, SceneManager.ParseParam turns the plain parameter string,
                // ids included, into the form fields.
                paramData = SceneManager.Instance.ParseParam(param);
            }
            if (debugMode)
            {
                Debug.Log("HttpRequest(POST): " + url + "?" + param);
            }
            yield return StartCoroutine(POST(url, paramData));
        }
        else
        {
            if (debugMode)
            {
                Debug.Log("HttpRequest(GET): " + url + "?" + param);
            }
            yield return StartCoroutine(GET(url + "?" + param));
        }

        // Retry calls SendData again, which checks and resends in turn; the nested calls share
        // retryCount and isError.
        if (isError == true && retryCount < MAX_RETRY_COUNT)
        {
            retryCount++;
            if (debugMode)
            {
                Debug.Log("HttpRequest(RETRY): " + url + "?" + param);
            }
            yield return StartCoroutine(Retry());
        }

        if (isError)
        {
            yield return StartCoroutine(ShowNetworkError());
        }

        // Reset here so the next request starts with a full set of retries.
        retryCount = 0;
    }

    private IEnumerator GET(string url)
    {
        WWW www = new WWW(url);
        yield return StartCoroutine(WaitForRequest(www));
    }

    private IEnumerator POST(string url, Dictionary<string, string> post)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> p in post)
        {
            form.AddField(p.Key, p.Value);
        }
        WWW www = new WWW(url, form);
        yield return StartCoroutine(WaitForRequest(www));
    }

    private IEnumerator WaitForRequest(WWW www)
    {
        while (!www.isDone)
        {
            yield return new WaitForEndOfFrame();
            yield return null;

            // On timeout the request is disposed and the coroutine ends here, before isDone is set
            // and without running the callback; SendData then sees isError.
            if (Environment.TickCount - m_RequestStartTime > timeOut)
            {
                Debug.Log("HttpRequest(TIMEOUT): +" + timeOut);

                isError = true;

                www.Dispose();

                if (imgLoading != null && !isBackgroundMode)
                {
                    Destroy(imgLoading);
                    imgLoading = null;
                }

                yield return new WaitForEndOfFrame();
                yield break;
            }
            else if (Environment.TickCount - m_RequestStartTime > loadingWaitTime && imgLoading == null && !isBackgroundMode)
            {
                // The panel is created once per wait, after loadingWaitTime, and parented under
                // the UI Root panel; if the prefab is missing, no panel is shown.
                UnityEngine.Object obj = Resources.Load("Prefabs/Panel - Loading");
                if (obj != null)
                {
                    imgLoading = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
                    UIPanel panel = GameObject.Find("UI Root").GetComponent<UIPanel>();
                    imgLoading.transform.parent = panel.transform;
                    imgLoading.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
            }
            
        }

        yield return www;

        if (imgLoading != null && !isBackgroundMode)
        {
            Destroy(imgLoading);
            imgLoading = null;
        }

        yield return new WaitForEndOfFrame();

        // On error, result stays empty, because SendData cleared it.
        if (www.error == null)
        {
            result = www.text;
        }
        else
        {
            isError = true;
            Debug.Log("HttpRequest(ERROR): " + www.error + "\n" + www.text);
        }

        isDone = true;
        www.Dispose();

        // A failed attempt that SendData will retry does not call back; the last one runs the
        // callback on failure too, with an empty result.
        if (m_Callback != null && (!isError || retryCount >= MAX_RETRY_COUNT))
        {
            m_Callback(result);
        }
    }

    IEnumerator ShowNetworkError()
    {
        yield break;
    }
}
