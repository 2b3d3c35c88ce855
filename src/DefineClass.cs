/*
 * A shared helper component for a Unity UI toolkit that runs a stack of modal popups and message
 * boxes, plus small utilities for shuffling, hashing, logging and time formatting. ShowPopup
 * pushes a popup onto popupList, gives it a panel depth above the popups already open, and pairs
 * it with a dimming mask kept at the same index in blackMaskList. ClosePopup pops only the topmost
 * entry, hides or destroys it, and moves or destroys its mask. MessageBox builds a popup from a
 * prefab and wires its buttons to btnButton_Click. That handler stores the chosen string in
 * messageBoxResult and closes the top popup, so the waiting coroutine can finish and the caller
 * can read the result.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

public class DefineClass : MonoBehaviour {
    /// <summary>
    /// Chooses which buttons MessageBox shows. Only MB_OK and MB_CANCEL have fixed values; the rest
    /// count up from 1 (MB_CANCEL_WAIT is 2).
    /// </summary>
    public enum MessageBoxType {
        MB_OK = 0,
        MB_CANCEL = 1,
        MB_CANCEL_WAIT,
        MB_RETRYCANCEL, 
        MB_YESNO,
        MB_YESCANCEL,
    }
    
	public static string 	SERVER_URL 	    		= "http://dev.example"; 
    public static string 	PROJECT_NAME 			= "iloveckck_dev";
	public static string 	PROJECT_URL 			= "http://dev.example/iloveckck_dev";
    public static bool      DEBUG_MODE              = true;

    /// <summary>
    /// Integer result codes from 0 to 5, shared through static fields rather than read from this
    /// component's instance.
    /// </summary>
    [HideInInspector]
    public static int       FAIL                    = 0;  
    [HideInInspector]
    public static int       SUCCESS                 = 1;  
    [HideInInspector]
    public static int       NOT_EXISTS              = 2;  
    [HideInInspector]
    public static int       ALREADY_EXISTS          = 3;  
    [HideInInspector]
    public static int       INVALID_USER            = 4;  
    [HideInInspector]
    public static int       BLOCKED                 = 5;  

    /// <summary>
    /// Open popups in the order they were shown; the last entry is the topmost, and it is the only
    /// one ClosePopup acts on.
    /// </summary>
    [HideInInspector]
    public List<GameObject> popupList               = new List<GameObject>();
    /// <summary>
    /// Kept index-for-index with popupList: entry i is the mask shown with popup i. It can be null,
    /// and the same mask can appear more than once.
    /// </summary>
    [HideInInspector]
    List<GameObject>        blackMaskList           = new List<GameObject>();
    /// <summary>
    /// Set on each ShowPopup call to the mask used for that popup, or left null when none was found
    /// or made.
    /// </summary>
    public GameObject       blackMask;
    bool                    isPopupShow             = false;

    bool                    isMessageBoxShow        = false;
    bool                    destroyObject           = false;
    [HideInInspector]
    public GameObject       objMessageBox;
    [HideInInspector]
    public string           messageBoxResult        = string.Empty;
    string                  originMessage           = string.Empty;
    /// <summary>
    /// Countdown state for MB_CANCEL_WAIT: waitMessageTime counts one-second ticks, and the time
    /// left is the timeout minus that count, floored at zero.
    /// </summary>
    float                   waitMessageTimeLeft     = 0;
    float                   waitMessageTime         = 0;
    float                   waitMessageTimeOut      = 10;

    /// <summary>
    /// Scale curve for the popup entrance: it overshoots to 1.2 at 70% of the tween and settles at
    /// 1.0 at the end.
    /// </summary>
    AnimationCurve          popupCurve              = new AnimationCurve(new Keyframe(0f, 0f, 0, 1), new Keyframe(0.7f, 1.2f, 1, 1), new Keyframe(1f, 1.0f, 1, 0));
    public int              lastPopupDepth          = 0;

    [HideInInspector]
    public static List<string> MUSIC_LIST           = new List<string>() { "Sounds/track_0", "Sounds/track_1", "Sounds/track_2" };
    [HideInInspector]
    public static List<string> DUBB_LIST            = new List<string>() { "Sounds/ment_0", "Sounds/ment_1" };
    [HideInInspector]
    public static List<string> FONT_LIST            = new List<string>() { "Fonts/BM-JUA", "Fonts/Calista" };
    [HideInInspector]
    public static List<string> BG_LIST              = new List<string>() { "Spine/BG_0", "Spine/BG_1", "Spine/BG_2", "Spine/BG_3", "Spine/BG_4" };

    //================================================
    // 터치이벤트를 차단합니다.
    //================================================
    public void SetButtonEnabled(GameObject node, bool bEnabled) {
        // Goes only two levels down: the BoxCollider on each direct child, and on the direct
        // children of any child that carries a UIPanel. Colliders nested any deeper keep their
        // state.
        foreach (Transform child in node.transform) {
            BoxCollider childCollider = child.gameObject.GetComponent<BoxCollider>();
            if (childCollider != null) {
                childCollider.enabled = bEnabled;
            }

            UIPanel childPanel = child.gameObject.GetComponent<UIPanel>();
            if (childPanel != null) {
                foreach (Transform gradeChild in childPanel.transform) {
                    BoxCollider gradeChildCollider = gradeChild.gameObject.GetComponent<BoxCollider>();
                    if (gradeChildCollider != null) {
                        gradeChildCollider.enabled = bEnabled;
                    }
                }
            }
        }
    }

    //================================================
    // List 를 셔플합니다.
    //================================================
    public void Shuffle<T>(IList<T> list) {
        // Fisher-Yates shuffle in place. For 3 items it swaps index 2 with a random index in 0..2,
        // then index 1 with one in 0..1, and stops. Lists of 0 or 1 items are left unchanged.
        System.Random rng = new System.Random();
        int nCount = list.Count;
        while (nCount > 1) {
            nCount--;
            int randIdx = rng.Next(nCount + 1);
            T value = list[randIdx];
            list[randIdx] = list[nCount];
            list[nCount] = value;
        }
    }

    //================================================
    // 확인창
    //================================================
    public IEnumerator MessageBox(string message, MessageBoxType mbType = MessageBoxType.MB_OK, string yesText = "예", string noText = "아니요") {
        // The box is parented under the object named "UI Root" and its scale is reset, so it shows
        // at prefab size inside the UI hierarchy.
        GameObject popupObject = (GameObject) Instantiate(Resources.Load("Prefabs/MessageBoxPrefab_Camera"), Vector3.zero, Quaternion.identity);
        popupObject.transform.parent                                    = GameObject.Find("UI Root").transform;
        popupObject.transform.localScale                                = new Vector3(1f, 1f, 1f);
        
        UILabel lblText = popupObject.transform.Find("lblMessage").GetComponent<UILabel>();
        lblText.text                                                    = message;

        objMessageBox                                                   = popupObject;
        originMessage                                                   = message;
        // Cleared here, because the wait loop at the end of this method runs until a button
        // handler makes it non-empty.
        messageBoxResult                                                = string.Empty;

        waitMessageTime                                                 = 0;
        waitMessageTimeLeft                                             = 0;

        // All five buttons start hidden; the switch below turns on only the ones this box type
        // uses.
        UISprite btnOK = popupObject.transform.Find("btnOK").GetComponent<UISprite>();
        btnOK.gameObject.SetActive(false);

        UISprite btnYes = popupObject.transform.Find("btnYes").GetComponent<UISprite>();
        btnYes.gameObject.SetActive(false);

        UISprite btnNo = popupObject.transform.Find("btnNo").GetComponent<UISprite>();
        btnNo.gameObject.SetActive(false);

        UISprite btnRetry = popupObject.transform.Find("btnRetry").GetComponent<UISprite>();
        btnRetry.gameObject.SetActive(false);

        UISprite btnCancel = popupObject.transform.Find("btnCancel").GetComponent<UISprite>();
        btnCancel.gameObject.SetActive(false);

        switch (mbType) {
            case MessageBoxType.MB_OK : {
                btnOK.spriteName                                        = "ok_btn";
                btnOK.gameObject.SetActive(true);
                AddClickEvent1(btnOK.gameObject, this, "btnButton_Click", "ok");
            } break;

            // For MB_CANCEL the OK button is reused with a cancel sprite and reports "cancel".
            case MessageBoxType.MB_CANCEL: {
                btnOK.spriteName                                        = "cancel";
                btnOK.gameObject.SetActive(true);
                AddClickEvent1(btnOK.gameObject, this, "btnButton_Click", "cancel");
            } break;

            case MessageBoxType.MB_CANCEL_WAIT: {
                btnOK.spriteName                                        = "ok_btn";
                btnOK.gameObject.SetActive(true);
                // Starts a once-per-second tick, with the first tick right away, that rewrites the
                // label with the seconds left. ClosePopup and the timeout both stop it.
                InvokeRepeating("CheckMessageWait", 0, 1f);
                AddClickEvent1(btnOK.gameObject, this, "btnButton_Click", "cancel_wait");
            }
            break;

            case MessageBoxType.MB_YESNO : {
                btnYes.gameObject.SetActive(true);
                btnNo.gameObject.SetActive(true);
            } break;

            case MessageBoxType.MB_RETRYCANCEL : {
                btnRetry.gameObject.SetActive(true);
                btnCancel.gameObject.SetActive(true);
            } break;

            case MessageBoxType.MB_YESCANCEL : {
                btnYes.gameObject.SetActive(true);
                btnCancel.gameObject.SetActive(true);
            } break;
        }

        //------------ addEvent message box buttonss ----------------
        AddClickEvent1(btnYes.gameObject, this, "btnButton_Click", "yes");
        // Yes, No, Retry and Cancel are wired for every box type, including the types that keep
        // them hidden. The result string each one sends is what the caller reads from
        // messageBoxResult.
        AddClickEvent1(btnNo.gameObject, this, "btnButton_Click", "no");
        AddClickEvent1(btnRetry.gameObject, this, "btnButton_Click", "retry");
        AddClickEvent1(btnCancel.gameObject, this, "btnButton_Click", "cancel");
        //-----------------------------------------------------------

        destroyObject = true;
        // ShowPopup returns only once this popup has left popupList. btnButton_Click sets the
        // result first and then closes the popup, so the loop below normally ends at once.
        yield return StartCoroutine(ShowPopup(popupObject));

        while (messageBoxResult == string.Empty) {
            yield return null;
        }
    }
    
    //================================================
    // 서버에서 응답이 없는 경우 체크
    //================================================
    void CheckMessageWait() {
        StartCoroutine(_CheckMessageWait());
    }
    IEnumerator _CheckMessageWait() {
        if (objMessageBox == null) {
            yield break;
        }
        // Example with the timeout of 10: the first tick makes the count 1 and shows 9 seconds
        // left; the tenth tick brings the time left to 0.
        waitMessageTime++;
        waitMessageTimeLeft = waitMessageTimeOut - waitMessageTime;
        if (waitMessageTimeLeft < 0) {
            waitMessageTimeLeft = 0;
        }
        
        UILabel lblText = objMessageBox.transform.Find("lblMessage").GetComponent<UILabel>();
        // While time remains, the label is the original message followed by the remaining count
        // and a suffix. At zero it gets a different suffix, the OK sprite changes, and the
        // repeating tick is cancelled.
        if (waitMessageTimeLeft > 0) {
            lblText.text = originMessage + waitMessageTimeLeft + "초";
        }
        else {
            lblText.text = originMessage + "(응답없음)";
            UISprite btnOK = objMessageBox.transform.Find("btnOK").GetComponent<UISprite>();
            btnOK.spriteName = "green_btn_s";
            CancelInvoke("CheckMessageWait");
        }

        yield return null;
    }
    //================================================

    //================================================
    // 확인창 버튼 클릭
    //================================================
    public void btnButton_Click(GameObject sender, string result) {
        // ClosePopup acts on whichever popup is topmost, so the box should be on top when its
        // buttons are pressed.
        messageBoxResult = result;
        ClosePopup();
    }
    //================================================

    //================================================
    // 팝업 보이기
    //================================================
    public IEnumerator ShowPopup(GameObject popupNode, string blackMaskName = "Panel - BlackMask(Clone)") {
        UIPanel currentNode         = popupNode.GetComponent<UIPanel>();

        GameObject parentNode       = null;
        if (popupNode.transform.parent != null) {
            parentNode              = popupNode.transform.parent.gameObject;
        }
        
        blackMask                   = null;
        
        if (parentNode != null) {
            // Reuses a mask that an earlier call created under the same parent; the default name
            // is the one Unity gives an instantiated copy of the mask prefab.
            Transform objBlackMask = parentNode.transform.Find(blackMaskName);
            if (objBlackMask) {
                blackMask           = objBlackMask.gameObject;
            }
        }
        
        if (currentNode != null) {
            // Each open popup raises the base depth by 10, so the first gets 1000 and the second
            // 1010. Its ScrollView panel goes at depth + 1 and its mask at depth − 1.
            currentNode.depth                                                       = 1000 + (popupList.Count * 10);
            lastPopupDepth                                                          = currentNode.depth;

            if (currentNode.transform.Find("ScrollView") != null) {
                currentNode.transform.Find("ScrollView").GetComponent<UIPanel>().depth  = lastPopupDepth + 1;
            }

            if (blackMask == null) {
                // A new mask is parented to the popup's parent, so this path needs the popup to
                // have a parent.
                blackMask               = (GameObject) Instantiate(Resources.Load("Prefabs/Panel - BlackMask"), Vector3.zero, Quaternion.identity);
                blackMask.transform.parent = parentNode.transform;
                blackMask.transform.localScale = new Vector3(1f, 1f, 1f);

                // Masks made for message boxes are moved to the "MessageBox" layer.
                if (popupNode.gameObject.name.Contains("MessageBoxPrefab_")) {
                    print("change MessageBox Layer");
                    blackMask.layer     = LayerMask.NameToLayer("MessageBox");
                }
            }
            // The mask, new or reused, is placed one step under this popup, so it dims everything
            // beneath while the popup stays on top.
            blackMask.GetComponent<UIPanel>().depth = currentNode.depth - 1;
        }

        if (blackMask != null) {
            blackMask.gameObject.SetActive(true);
        }

        // Both lists grow together, keeping the index pairing that ClosePopup relies on.
        popupList.Add(popupNode);
        blackMaskList.Add(blackMask);
        
        popupNode.SetActive(true);

        // A fresh TweenScale is added on every show and runs from 0.6 to its target along
        // popupCurve in 0.2 seconds. ClosePopup destroys it, so tweens don't pile up on popups
        // that are reused.
        TweenScale tweenScale = popupNode.AddComponent<TweenScale>();
        tweenScale.from =  new Vector3(0.6f, 0.6f, 0.6f);
        tweenScale.duration = 0.2f;
        tweenScale.animationCurve = popupCurve;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();

        // Waits until this popup itself is closed, so closing another popup above it does not end
        // this wait.
        yield return new WaitForEndOfFrame();
        isPopupShow             = true;
        while (popupList.Contains(popupNode)) {
            yield return null;
        }
    }
    //================================================
    // 팝업창 닫기
    //================================================
    public void ClosePopup() {
        // Stops any message-box countdown, even when the popup being closed is not a message box.
        CancelInvoke("CheckMessageWait");
        Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/popup_close", false);

        isPopupShow         = false;

        int nPopupCnt       = popupList.Count - 1;
        // On an empty stack, the close sound still plays and the flag is still cleared before this
        // return.
        if (popupList.Count < 1) {
            return;
        }

        Destroy(popupList[nPopupCnt].GetComponent<TweenScale>());
        // Only popups built by MessageBox are destroyed; other popups are just hidden and kept for
        // reuse, whichever of them was shown last.
        if (popupList[nPopupCnt].name.Contains("MessageBoxPrefab_")) {
            Destroy(popupList[nPopupCnt]);
        }

        destroyObject       = false;


        // Destroy takes effect only at the end of the frame, so a message box destroyed above can
        // still be hidden and removed from the list here.
        popupList[nPopupCnt].SetActive(false);
        popupList.RemoveAt(nPopupCnt);

        // The mask paired with this popup is destroyed, unless an open popup beneath reused it: then
        // it goes back under the topmost of those.
        GameObject closedMask = blackMaskList[nPopupCnt];
        blackMaskList.RemoveAt(nPopupCnt);
        // Example: popups A (depth 1000) and B (depth 1010) share mask m, since B found A's mask
        // by name. Closing B leaves blackMaskList as [m]; LastIndexOf gives 0, A is active, so m
        // goes back to depth 999. Closing A then gives −1, and m is destroyed.
        int nMaskUser       = blackMaskList.LastIndexOf(closedMask);
        if (closedMask != null && nMaskUser >= 0 && popupList[nMaskUser].activeSelf) {
            closedMask.GetComponent<UIPanel>().depth = popupList[nMaskUser].GetComponent<UIPanel>().depth - 1;
        } else {
            Destroy(closedMask);
        }
    }
    //================================================


    //================================================
    // 클릭이벤트 추가
    //================================================
    public void AddClickEvent0(GameObject _gameObject, MonoBehaviour funcTarget, string funcName) {
        // Each call adds another UIEventTrigger component. EventDelegate.Set replaces that
        // trigger's onClick list with this single delegate.
        UIEventTrigger oEventTrigger                    = _gameObject.AddComponent<UIEventTrigger>();

        EventDelegate eventFunc                         = new EventDelegate( funcTarget, funcName );
        // Parameters are filled in by position, so the target method must have exactly the
        // matching parameters. The first is always the clicked object.
        eventFunc.parameters[ 0 ].value                 = _gameObject;
        EventDelegate.Set( oEventTrigger.onClick, eventFunc );
    }

    public void AddClickEvent1(GameObject _gameObject, MonoBehaviour funcTarget, string funcName, object param) {
        UIEventTrigger oEventTrigger                    = _gameObject.AddComponent<UIEventTrigger>();

        EventDelegate eventFunc                         = new EventDelegate( funcTarget, funcName );
        // The extra value fills the method's second parameter. For btnButton_Click that is the
        // result string.
        eventFunc.parameters[ 0 ].value                 = _gameObject;
        eventFunc.parameters[ 1 ].value                 = param;

        EventDelegate.Set( oEventTrigger.onClick, eventFunc );
    }

    public void AddClickEvent2(GameObject _gameObject, MonoBehaviour funcTarget, string funcName, object param, object param2) {
        UIEventTrigger oEventTrigger                    = _gameObject.AddComponent<UIEventTrigger>();

        EventDelegate eventFunc                         = new EventDelegate( funcTarget, funcName );
        eventFunc.parameters[ 0 ].value                 = _gameObject;
        eventFunc.parameters[ 1 ].value                 = param;
        eventFunc.parameters[ 2 ].value                 = param2;

        EventDelegate.Set( oEventTrigger.onClick, eventFunc );
    }
    //================================================

    public string MD5Hash(string strToEncrypt) {
        // Hashes the UTF-8 bytes of the input with MD5. Each of the 16 bytes becomes two lowercase
        // hex digits; for example 0x0A gives "a", which is padded to "0a". The result is 32
        // characters.
        UTF8Encoding ue                 = new UTF8Encoding();
        byte[] bytes                    = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5    = new MD5CryptoServiceProvider();
        byte[] hashBytes                = md5.ComputeHash(bytes);

        string hashString               = "";
        for (int i = 0; i < hashBytes.Length; i++) {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    public static void printLog(object message) {
        // Output goes to the Unity log only while DEBUG_MODE is true.
        if(DEBUG_MODE == true) {
            print(message);
        }
    }
    //================================================

    //================================================
    // 초를 시간표시로 변환
    //================================================
    public static string SecondToTime(int second) {
        // Hours are shown only when there is at least one hour: 3725 gives "01:02:05" and 125
        // gives "02:05".
        TimeSpan t = TimeSpan.FromSeconds(second);
        string result;
        if (t.Hours > 0) {
            result = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
        }
        else {
            result = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        }
        return result;
    }
}
