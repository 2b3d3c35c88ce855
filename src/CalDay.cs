/*
 * A calendar day cell that gives itself a press animation and, when tapped, opens a day-detail
 * panel. Start adds a scale tween and an event trigger at runtime: a press shrinks the cell, a
 * release grows it back, and a click sets isClick, which the next finished tween consumes to run
 * onButtonDelegate. BtnCalDay starts a coroutine that builds the PanelCalDay prefab and waits for
 * the month-score request. It then finds the entry whose "day" equals the parent label's text and
 * adds one to three lbDay rows to the panel's grid. The fields resultCode and resultData are
 * filled by ParseResult, and cut is reused for each time split.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class CalDay : DefineClass
{
    /// <summary>
    /// Created in Start rather than taken from the prefab, so it exists only once Start has run.
    /// </summary>
    private TweenScale tweener;
    private UIEventTrigger eventTrigger;

    /// <summary>
    /// Filled by ParseResult after each request, so it holds the last response this cell received.
    /// </summary>
    private JSONNode   resultData;
    /// <summary>
    /// Holds the parts of the last split time string; each row overwrites it before reading it.
    /// </summary>
    private string[] cut;

    // List of delegates called when the currently active object is clicked.
    public List<EventDelegate> onButtonDelegate = new List<EventDelegate>();
    
    /// <summary>
    /// Starts at -1 so it differs from SUCCESS until ParseResult writes a real code.
    /// </summary>
    private int resultCode = -1;
    /// <summary>
    /// Set by a click and cleared by TweenerFinished, so each click runs the delegates at most
    /// once.
    /// </summary>
    private bool isClick = false;
    
    /// <summary>
    /// Components are added here, so any press or click before Start runs has no tween or trigger
    /// to drive.
    /// </summary>
    void Start () 
    {
        GameObject baseObject = this.gameObject;

        tweener = baseObject.AddComponent<TweenScale>();
        // Disabled so the tween does not play when it is added; it runs only when press or release
        // calls PlayForward or PlayReverse.
        tweener.enabled = false;
        tweener.AddOnFinished(TweenerFinished);
        // Shrinks to 95% over 0.05 seconds, a short press feedback that is undone by the reverse
        // play on release.
        tweener.from = new Vector3(1f,1f,1f);
        tweener.to = new Vector3(0.95f,0.95f,0.95f);
        tweener.duration = 0.05f;
            
            
        eventTrigger = baseObject.AddComponent<UIEventTrigger>();
        // Click only sets the flag; the delegates run later from the tween's finish callback, so
        // they fire after the scale animation ends and not at the click itself.
        EventDelegate.Add(eventTrigger.onClick, EventTriggerClick);
        EventDelegate.Add(eventTrigger.onPress, tweener.PlayForward);
        EventDelegate.Add(eventTrigger.onRelease, tweener.PlayReverse);
    }
    
    private void EventTriggerClick()
    {
        isClick = true;
    }
    
    /// <summary>
    /// Runs when the tween finishes in either direction, so a finish with no pending click (for
    /// example, a press that is dragged off) does nothing.
    /// </summary>
    private void TweenerFinished()
    {
        if (!isClick)
        {
            return;
        }
        
        // Cleared before the delegates run, so a delegate that triggers another tween finish
        // cannot run them a second time.
        isClick = false;
        
        //button이 눌린 마지막 상황에서 실행이 된다.
        EventDelegate.Execute(onButtonDelegate);
    }
    
    /// <summary>
    /// Runs the panel build as a coroutine so it can wait on the HTTP request across frames.
    /// </summary>
    public void BtnCalDay()
    {
        //캘린더 달력을 열기
        StartCoroutine(_btnCalDay());

    }
    
    private IEnumerator _btnCalDay()
    {
        //캘린더 달력을 열기
        GameObject panelCalDay 
            = Instantiate(Resources.Load("Prefabs/PanelCalDay"), Vector3.zero, Quaternion.identity) 
            as GameObject;
        // Parenting to the root puts the panel outside this cell's hierarchy, so it is not clipped
        // or scaled with the cell.
        panelCalDay.transform.parent = transform.root;
        
        // On the main calendar the panel sits at the root's origin; otherwise it is raised 225
        // units.
        if(Singleton<GameManager>.Instance.isMainCal)
        {
            panelCalDay.transform.localPosition  = Vector3.zero;
        }
        else if(Singleton<GameManager>.Instance.isMainCal==false)
        {
            panelCalDay.transform.localPosition  = new Vector3(0,225,0);
        }
        
        panelCalDay.transform.localRotation  = Quaternion.identity;
        panelCalDay.transform.localScale     = Vector3.one;
        // Takes the first UIGrid under the panel; every row built below is parented to it.
        UIGrid grid = panelCalDay.transform.GetComponentInChildren<UIGrid>();
        
        // For the previous month the query becomes "realUser_id=<id>&param=prev"; the current
        // month sends only the id.
        string param = "realUser_id=" + Singleton<GameManager>.Instance.user_id;
        
        if(Singleton<GameManager>.Instance.isCurrentCalendar)
        {
            // Yielding on the nested coroutine makes ParseResult below read this request's result,
            // not a stale one.
            yield return StartCoroutine(Singleton<GameManager>.Instance.httpRequest.SendData
            (                        
                PROJECT_URL + "/score/getMonthScore",
                param,
                null,
                true,
                "GET"
            ));      
        }
        else if( Singleton<GameManager>.Instance.isCurrentCalendar==false)
        {
            param+="&param=prev";
            yield return StartCoroutine(Singleton<GameManager>.Instance.httpRequest.SendData
            (                        
                PROJECT_URL + "/score/getMonthScore",
                param,
                null,
                true,
                "GET"
            ));      
        }                
        
        // 설정값 초기화
        Singleton<GameManager>.Instance.httpRequest.ParseResult(ref resultCode, ref resultData);
        // Starts as an empty object so a failed request gives Count 0, the search loop is skipped
        // and curNum stays -1.
        JSONNode scoreData = JSON.Parse("{}");

        if (resultCode == SUCCESS)
        {
            scoreData = resultData;
        }
        else
        {
            // The message box coroutine is started without waiting, so the method goes on at once
            // and ends at the curNum check.
            StartCoroutine(MessageBox(
                Singleton<GameManager>.Instance.languageManager.RawTextDatabase["네트워크 오류입니다"], 
                DefineClass.MessageBoxType.MB_OK, 
                "예", 
                "아니요")
            );
        }
                
        //해당날짜가 몇번째인가 구하기
        int curNum = -1;
        // A linear search by exact string equality: a "day" of "7" matches a label "7" but not
        // "07".
        for(int i=0;i<scoreData.Count;i++)
        {

            if(scoreData[i]["day"].Value 
                == transform.parent.GetComponent<UILabel>().text)
            {
                curNum = i;
                break;
            }
        }

        // When no entry matches, for example after a failed request, the panel shows no rows.
        if (curNum == -1)
        {
            yield break;
        }
        // int.Parse throws if "count" is not a plain integer string, which stops the coroutine
        // before any row is made.
        int count = int.Parse(scoreData[curNum]["count"]);
        // The stored count is one above the number of rows: a stored 3 becomes 2 and selects the
        // two-row case.
        count --;//결과적으로 진료받은 횟수
        // A count of 1 or less leaves no session to show.
        if (count < 1)
        {
            yield break;
        }
        
        // All three scores are parsed before the switch, so each one must be an integer string
        // even when fewer rows use it.
        int score_1 = int.Parse(scoreData[curNum]["score_1"]);
        int score_2 = int.Parse(scoreData[curNum]["score_2"]);
        int score_3 = int.Parse(scoreData[curNum]["score_3"]);
                        
        // Case 3 shares its body with default, so any count above 3 still shows exactly three
        // rows.
        switch (count)
        {
            case 1:
            {
                
                // The lbDay prefab must have its time label as child 0, the score caption as child
                // 1 and the score value as child 2.
                UILabel dayScore_1 = (Instantiate(Resources.Load("Prefabs/lbDay"), Vector3.zero, Quaternion.identity) as GameObject).GetComponent<UILabel>();

                
                dayScore_1.transform.parent = grid.transform;
                dayScore_1.transform.localPosition = Vector3.zero;
                dayScore_1.transform.localRotation = Quaternion.identity;
                dayScore_1.transform.localScale = Vector3.one;
                UILabel time_1_r  =  dayScore_1.transform.GetChild(0).GetComponent<UILabel>();
                UILabel score_1_r =  dayScore_1.transform.GetChild(1).GetComponent<UILabel>();
                UILabel score_1_n =  dayScore_1.transform.GetChild(2).GetComponent<UILabel>();
                
                // The year is set separately from the month so the previous-month view crosses the
                // year boundary: in January it shows month 12 of the prior year.
                string curYear  = System.DateTime.Now.Year.ToString();
                string curMonth = string.Empty;
                
                if (Singleton<GameManager>.Instance.isCurrentCalendar)
                {
                    curMonth = System.DateTime.Now.Month.ToString();
                }
                else if (Singleton<GameManager>.Instance.isCurrentCalendar == false)
                {
                    curYear  = System.DateTime.Now.AddMonths(-1).Year.ToString();
                    curMonth = System.DateTime.Now.AddMonths(-1).Month.ToString();
                }
                                
                string curDay   = transform.parent.GetComponent<UILabel>().text;
                
                // The month and day are not zero-padded, so March shows as "3", and the day is the
                // parent label's text as it stands.
                dayScore_1.text = string.Format("{0}.{1}.{2}",curYear,curMonth,curDay);
                score_1_r.text  = Singleton<GameManager>.Instance.languageManager.RawTextDatabase["점수"];
                score_1_n.text  = score_1.ToString();
                // The node's ToString gives JSON text with quotes, which are stripped first. For
                // example "\"14:05:30\"" becomes "14:05:30" and shows as "14:05". The value must
                // contain a colon, or cut[1] throws.
                string time_1   = scoreData[curNum]["time_1"].ToString().Replace("\"", string.Empty);
                cut             = time_1.Split(':');
                time_1_r.text   = cut[0]+":"+cut[1];
            }
                
                break;
            
            case 2:
                // Row 0 takes score_1 and time_1, and row 1 takes score_2 and time_2; the row
                // order in the grid follows this loop.
                for(int i=0;i<2;i++)
                {
                    
                    UILabel dayScore = (Instantiate(Resources.Load("Prefabs/lbDay"), Vector3.zero, Quaternion.identity) as GameObject).GetComponent<UILabel>();
                    dayScore.transform.parent = grid.transform;
                    dayScore.transform.localPosition = Vector3.zero;
                    dayScore.transform.localRotation = Quaternion.identity;
                    dayScore.transform.localScale = Vector3.one;
                    UILabel time_r  =  dayScore.transform.GetChild(0).GetComponent<UILabel>();
                    UILabel score_r =  dayScore.transform.GetChild(1).GetComponent<UILabel>();
                    UILabel score_n =  dayScore.transform.GetChild(2).GetComponent<UILabel>();
                    
                    string curYear  = System.DateTime.Now.Year.ToString();
                    string curMonth = string.Empty;
                    
                    if (Singleton<GameManager>.Instance.isCurrentCalendar)
                    {
                        curMonth = System.DateTime.Now.Month.ToString();
                    }
                    else if (Singleton<GameManager>.Instance.isCurrentCalendar == false)
                    {
                        curYear  = System.DateTime.Now.AddMonths(-1).Year.ToString();
                        curMonth = System.DateTime.Now.AddMonths(-1).Month.ToString();
                    }
                    
                    string curDay = transform.parent.GetComponent<UILabel>().text;
                    
                    dayScore.text = string.Format("{0}.{1}.{2}", curYear, curMonth, curDay);
                    score_r.text  = Singleton<GameManager>.Instance.languageManager.RawTextDatabase["점수"];
                    
                    if(i==0)
                    {
                        score_n.text  = score_1.ToString();
                        
                        string time  = scoreData[curNum]["time_1"].ToString().Replace("\"", string.Empty);
                        cut          = time.Split(':');
                        time_r.text  = cut[0] + ":" + cut[1];
                    }
                    else if(i==1)
                    {
                        score_n.text = score_2.ToString();
                        
                        string time   = scoreData[curNum]["time_2"].ToString().Replace("\"", string.Empty);
                        cut           = time.Split(':');
                        time_r.text   = cut[0]+":"+cut[1];
                    }
                }
                break;
            
            case 3:
            default:
                
                // Same row build as the two-row case, with a third row taking score_3 and time_3.
                for(int i=0;i<3;i++)
                {

                    UILabel dayScore = (Instantiate(Resources.Load("Prefabs/lbDay"), Vector3.zero, Quaternion.identity) as GameObject).GetComponent<UILabel>();
                    
                    dayScore.transform.parent = grid.transform;
                    dayScore.transform.localPosition = Vector3.zero;
                    dayScore.transform.localRotation = Quaternion.identity;
                    dayScore.transform.localScale = Vector3.one;
                    UILabel time_r =  dayScore.transform.GetChild(0).GetComponent<UILabel>();
                    UILabel score_r =  dayScore.transform.GetChild(1).GetComponent<UILabel>();
                    UILabel score_n =  dayScore.transform.GetChild(2).GetComponent<UILabel>();
                    
                    string curYear = System.DateTime.Now.Year.ToString();
                    string curMonth = string.Empty;
                    
                    if (Singleton<GameManager>.Instance.isCurrentCalendar)
                    {
                        curMonth = System.DateTime.Now.Month.ToString();
                    }
                    else if (Singleton<GameManager>.Instance.isCurrentCalendar == false)
                    {
                        curYear  = System.DateTime.Now.AddMonths(-1).Year.ToString();
                        curMonth = System.DateTime.Now.AddMonths(-1).Month.ToString();
                    }
                    
                    string curDay = transform.parent.GetComponent<UILabel>().text;
                    
                    dayScore.text = string.Format("{0}.{1}.{2}", curYear, curMonth, curDay);                                        
                    score_r.text = Singleton<GameManager>.Instance.languageManager.RawTextDatabase["점수"];
                    
                    if(i==0)
                    {
                        score_n.text  = score_1.ToString();
                        
                        string time  = scoreData[curNum]["time_1"].ToString().Replace("\"", string.Empty);
                        cut          = time.Split(':');
                        time_r.text  = cut[0] + ":" + cut[1];
                    }
                    else if(i==1)
                    {
                        score_n.text  = score_2.ToString();
                        
                        string time   = scoreData[curNum]["time_2"].ToString().Replace("\"", string.Empty);
                        cut           = time.Split(':');
                        time_r.text   = cut[0]+":"+cut[1];
                    }
                    else if(i==2)
                    {
                        score_n.text = score_3.ToString();
                        
                        string time   = scoreData[curNum]["time_3"].ToString().Replace("\"", string.Empty);
                        cut           = time.Split(':');
                        time_r.text   = cut[0]+":"+cut[1];
                    }
                }
                break;
        }
        
        // Rows are added at local zero, so Reposition is needed to lay them out; without it they
        // would overlap.
        grid.Reposition();     
        yield break;
    }
}
