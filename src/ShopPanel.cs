using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;	//JSON 라이브러리를 이용하기 때문에 추가해준다.

/// <summary>
/// Builds the shop pages, at most MAX_ITEM_COUNT items each, and slides them sideways 1154 units
/// per page. It keeps exactly one item checked.
/// </summary>
public class ShopPanel : MonoBehaviour
{
    //item 갯수 만큼 페이지를 생성하게 될 것이다.
    private const int MAX_ITEM_COUNT = 10;  //item 갯수
    private List<ShopItem> _listItem = new List<ShopItem>(); //아이템 리스트

    //페이지 넘버
    private int m_pagecount;    //page
    private int m_itemlist;     //item

    //아이템 리스트 중 하나만 체크해줌.
    private int m_itemselect;
    public GameObject _target;  //아직 사용 x

    //PageInfo용
    private int m_statepage;
    private ShopPage[] _shoppage;

    //ItemInfo용
    private ItemInfo[] _item;
    public UISprite[] _btnsprite;
    public BoxCollider2D[] _btncollider;
    private bool _btnonce, _tweenfinsh;

    public UIGrid _grid;
    public UIScrollView _scrollV;
    public GameObject _obj;
    public Transform _trans;
    public GameObject _main;
    public GameObject _page;

    //상세화면
    [SerializeField] GameObject _objCursor;
    [SerializeField] GameObject goBuyPopup;
    [SerializeField] UILabel lbBuyErrorPopup;
    [SerializeField] UIInput ipName;
    [SerializeField] UIInput ipEmail;
    [SerializeField] UIInput ipAdress;
    [SerializeField] UITexture txDetail;

    //아이템 스프라이트 이미지
    private List<Texture> txList = new List<Texture>();
    private string sItemIndex = string.Empty;
    private JSONNode resultData;
    private int nDetailImageIndex = 0;

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Keeps a single selection: when any other item reports isCheck, the previous one is cleared
    /// and m_itemselect moves to it.
    /// </summary>
    private void Update()
    {
        for(int i = 0; i < _item.Length; i++)
        {
            if (_item[i].isCheck && i != m_itemselect)
            {
                _item[m_itemselect].isCheck = false;
                _item[m_itemselect].Checkbox.SetActive(false);
                _item[i].Checkbox.SetActive(true);
                m_itemselect = i;
            }

        }
    }

    public void Init()
    {
        _btnonce = false;
        _tweenfinsh = false;

        //아이템 갯수가 몇개인지 확인
        m_itemlist = 8;
        // Example: 8 items give 8 / 10 + 1 = 1 page, and 25 items give 3 pages.
        m_pagecount = (m_itemlist / MAX_ITEM_COUNT) + 1;
        _shoppage = new ShopPage[m_pagecount];
        _item = new ItemInfo[m_itemlist];

        int t_item = m_itemlist;
        int t_maxitem = MAX_ITEM_COUNT;
        int t_tempitem = 0;
        int t_itemcount = 0;
        
        resultData = JSON.Parse("[]");
        m_itemselect = 0;           //shop 진입시 항상 첫번째 item 보여줌
        m_statepage = 0;            //페이지 넘겨지른 상태

        for (int i = 0; i < m_pagecount; i++)
        {
            //Instantiate에서는 Vector값이 모두 0으로 초기화 되기 때문에 Page의 위치를 지정한 값을 넣어준다
            //여기서는 넘어갈 때 1154의 갭이 생기는 것인데 기기별로 적용이 달라질 수 있음.
            _page.transform.localPosition = new Vector3(i * 1154, 0, 0);    
            // The template is moved first so that the clone's start position matches the offset of
            // page i.
            GameObject _temp_page = Instantiate(_page.gameObject, _page.transform.localPosition, Quaternion.identity);
            _temp_page.transform.parent = _main.transform;                                  //부모 적용
            // Setting the parent keeps world position, so the local offset and scale are applied
            // again after reparenting.
            _temp_page.transform.localPosition = _page.transform.localPosition;             //base 프리팹의 위치 적용
            _temp_page.transform.localScale = Vector3.one;
            _temp_page.SetActive(true);

            //패이지 이펙트
            _shoppage[i] = _temp_page.GetComponent<ShopPage>();
            _shoppage[i]._PageNum = i + 1;
            //현재 페이지이자 맥스페이지 텍스트
            _shoppage[i]._PageNumLabel.text = (i + 1).ToString() + " / " + m_pagecount.ToString();

            _shoppage[i]._tweenpostion.enabled = false;

            //페이지가 넘어갈 때, Pos.x 값은 1154씩 증가할 것이다.(btnPagePreTween 와 btnPageNextTween에서 사용)
            _shoppage[i]._tweenpostion.from = new Vector3(i * 1154, 0, 0);
            // Every page tweens one page width to the left, from i*1154 to (i-1)*1154.
            _shoppage[i]._tweenpostion.to = new Vector3((-1154) + (i * 1154), 0, 0);


            // Gives this page a full MAX_ITEM_COUNT, or whatever is left over.
            if (t_item > t_maxitem)     //ex) item > max : 25 > 10
            {
                t_item -= t_maxitem;    //25 - 10 = 15
                t_tempitem = t_maxitem; //temp : 10 (다음 페이지에 10씩 생성해줄 것이므로)
            }
            else //ex) item < max : 3 < 5
            {
                t_tempitem = t_item;    //temp : 3 (3개가 생성될 것이므로)
            }

            for (int j = 0; j < t_tempitem; j++)//top, bot item 생성
            {
                GameObject item_pre = Instantiate(Resources.Load("Prefabs/Item_0901"), Vector3.zero, Quaternion.identity) as GameObject;
                _item[t_itemcount] = item_pre.GetComponent<ItemInfo>();
                _item[t_itemcount].Numberbox.text = ((t_itemcount + 1).ToString());
                _item[t_itemcount].Name = "Item" + (t_itemcount + 1).ToString();
                _item[t_itemcount].Number = t_itemcount + 1;
                // SetCursor and BuyItem read the index back from the last character of the name.
                item_pre.name = "Item_" + t_itemcount;
                resultData[t_itemcount]["item_name"] = _item[t_itemcount].Name;
                _item[t_itemcount].Checkbox.SetActive(false);
                _item[t_itemcount].isCheck = false;
                

                // The first five items of a page go to the top grid and the rest to the bottom
                // grid.
                if (j < 5)
                {
                    _item[t_itemcount].transform.parent = _shoppage[i]._itemgrid[0].transform;
                }
                else
                {
                    _item[t_itemcount].transform.parent = _shoppage[i]._itemgrid[1].transform;
                }

                // Reset after reparenting, because the grid positions its children only in
                // Reposition.
                _item[t_itemcount].transform.localPosition = Vector3.zero;
                _item[t_itemcount].transform.localScale = Vector3.one;

                t_itemcount++;
            }

            // Runs for every page and marks item m_itemselect, which is 0 after Init, as checked.
            _item[m_itemselect].Checkbox.SetActive(true);
            _item[m_itemselect].isCheck = true;

            // Repositioned after all items are parented, so each grid lays out its full set.
            _shoppage[i]._itemgrid[0].GetComponent<UIGrid>().Reposition();
            _shoppage[i]._itemgrid[1].GetComponent<UIGrid>().Reposition();
        }
        // The template is hidden once all clones exist, so only the clones are visible.
        _page.SetActive(false);

        // Sets the arrow states for page 0 and clears _tweenfinsh.
        PageTweenFinish();
    }

    /// <summary>
    /// Left-arrow handler. Clicks are ignored while _tweenfinsh is true, i.e. while a page tween
    /// runs.
    /// </summary>
    public void btnPagePreTween()
    {
        if (!_tweenfinsh)
        {
            m_statepage--;    //왼쪽 버튼을 누를 때 마다 m_statepage는 -1씩 감소

            if (m_statepage < 0)    //근데 만약, m_statepage의 값이 -1이하가 됐을 경우는
            {
                m_statepage = 0;    //다시 0으로 초기화
            }
            for (int i = 0; i < m_pagecount; i++)
            {
                _shoppage[i]._tweenpostion.enabled = true;

                // The first press uses the from/to values set in Init. Later presses start from
                // the current position and shift the target one page width to the right.
                if (_btnonce)
                {
                    _shoppage[i]._tweenpostion.to = _shoppage[i]._tweenpostion.to + new Vector3(1154.0f, 0, 0);
                    _shoppage[i]._tweenpostion.from = _shoppage[i].transform.localPosition;
                }
                if (_shoppage[i]._tweenpostion.onFinished.Count == 0) //PageTweenFinish가 한번만 등록되도록 Count가 0일 때만 추가한다.
                {
                    _shoppage[i]._tweenpostion.AddOnFinished(new EventDelegate.Callback(this.PageTweenFinish));
                }

                // Restarts the tween from its 'from' value so that it plays again on every press.
                _shoppage[i]._tweenpostion.ResetToBeginning();
                _shoppage[i]._tweenpostion.PlayForward();


            }
            _btnonce = true;
            _tweenfinsh = true;

        }
    }

    /// <summary>
    /// Right-arrow handler; the mirror of btnPagePreTween, shifting targets 1154 to the left.
    /// </summary>
    public void btnPageNextTween()
    {
        if (!_tweenfinsh)
        {
            m_statepage++;  //오른쪽 버튼을 누를 때 마다 m_statepage는 +1씩 증가


            if (m_statepage > m_pagecount - 1) //m_statepage의 값이 m_pagecount - 1 이상으로 커지게 되면 오류가 나기 때문에
            {
                m_statepage = m_pagecount - 1; //마지막 페이지로 바궈준다 0 1 2 => m_pagecount = 3 , m_pagecount - 1 = 2 (max)
            }
            for (int i = 0; i < m_pagecount; i++)
            {
                _shoppage[i]._tweenpostion.enabled = true; //btnPageNextTween을 실행할 때만 켜주면서 이동시켜 줄것.

                if (_btnonce)                     //한번만 해주기 위해서 아래의 코드를 실행해 줄 수 있도록
                {
                    _shoppage[i]._tweenpostion.to = _shoppage[i]._tweenpostion.to - new Vector3(1154.0f, 0, 0); //1154씩 감소(넘어갈 페이지)
                    _shoppage[i]._tweenpostion.from = _shoppage[i].transform.localPosition;     //현재 가지고 있는 페이지
                }

                if (_shoppage[i]._tweenpostion.onFinished.Count == 0) //new EventDelegate.Callback(this.PageTweenFinish)함수를 
                //2회 이상 등록할 수 있기 때문에 오류가 생김. 그래서 카운트를 세서 등록되지 않았을 때만 추가할 수 있도록
                {
                    _shoppage[i]._tweenpostion.AddOnFinished(new EventDelegate.Callback(this.PageTweenFinish));
                }

                _shoppage[i]._tweenpostion.ResetToBeginning(); //Tween 작동 처음으로 되돌리기
                _shoppage[i]._tweenpostion.PlayForward(); //Tween 정방향으로 작동


            }
            _btnonce = true;
            _tweenfinsh = true;
        }
    }


    /// <summary>
    /// Tween-finished callback. Index 0 is the left arrow and index 1 the right arrow. An arrow at
    /// the end of the range is greyed out and its collider disabled.
    /// </summary>
    public void PageTweenFinish()
    {
        // With a single page, both arrows stay disabled.
        if (m_pagecount == 1) //페이지가 1개면
        {
            _btnsprite[0].spriteName = "back_off";
            _btncollider[0].enabled = false;
            _btnsprite[1].spriteName = "back_off";
            _btncollider[1].enabled = false;
            _tweenfinsh = false;
            return;
        }

        if (m_statepage == 0) //첫 페이지라면
        {
            _btnsprite[0].spriteName = "back_off";
            _btncollider[0].enabled = false;  //btnleftcollider
            _btnsprite[1].spriteName = "back";
            _btncollider[1].enabled = true;   //btnrightcollider
        }
        else if (m_statepage == m_pagecount - 1)
        {
            _btnsprite[0].spriteName = "back";
            _btncollider[0].enabled = true;
            _btnsprite[1].spriteName = "back_off";
            _btncollider[1].enabled = false;
        }
        else
        {
            _btnsprite[0].spriteName = "back";
            _btncollider[0].enabled = true;
            _btnsprite[1].spriteName = "back";
            _btncollider[1].enabled = true;
        }

        _tweenfinsh = false;
    }

    #region 상세화면/구매화면
    /// <summary>
    /// Textures are appended in the order the downloads finish, not in the order they were
    /// requested.
    /// </summary>
    IEnumerator SetItemDetailImage(string s_url)
    {
        WWW www = new WWW(s_url);
        yield return www;

        // A failed download adds nothing.
        if (www.isDone && www.error == null)
        {
            txList.Add(www.texture);    //이미지 할당
        }
        www.Dispose();
    }

    /// <summary>
    /// The item index is the last character of the object's name. The name must end in a digit 0-9,
    /// or int.Parse throws.
    /// </summary>
    public void SetCursor(GameObject objItem)
    {
        nDetailImageIndex = int.Parse(objItem.name.Substring(objItem.name.Length - 1, 1));  
        sItemIndex = objItem.name.Substring(objItem.name.Length - 1, 1);    //아이템 인덱스

        _objCursor.SetActive(true);
        _objCursor.transform.parent = objItem.transform;
        // The cursor is parented to the item, so this offset is relative to that item.
        _objCursor.transform.localPosition = new Vector3(-53f, 96f, -40f);
    }

    public void btnOnBuyPopup()
    {
        Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/menu_click", false);

        // The detail view shows the image of the currently checked item, not the one under the
        // cursor.
        txDetail.mainTexture = _item[m_itemselect].Imagebox.mainTexture;
        goBuyPopup.gameObject.SetActive(true);
        _main.SetActive(false);
    }

    public void OffBuyPopup()
    {
        Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/popup_close", false);

        goBuyPopup.gameObject.SetActive(false);
        _main.SetActive(true);
    }
    
    /* [09.11] Email Send */
    public void BuyItem()
    {
        Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/menu_click", false);

        // Checked in the order name, e-mail, address. Only the first empty field is reported, and
        // no request is sent.
        if(ipName.value == string.Empty)
        {
            lbBuyErrorPopup.gameObject.SetActive(true);
            lbBuyErrorPopup.text = "Enter your Name.";
            return;
        }

        if (ipEmail.value == string.Empty)
        {
            lbBuyErrorPopup.gameObject.SetActive(true);
            lbBuyErrorPopup.text = "Enter your Email.";
            return;
        }

        if (ipAdress.value == string.Empty)
        {
            lbBuyErrorPopup.gameObject.SetActive(true);
            lbBuyErrorPopup.text = "Enter your Adress.";
            return;
        }

        string url = DefineClass.PROJECT_URL + "/user/sendMail";
        // Sent as a query string over GET. The item name is looked up in resultData at the index
        // set by SetCursor, so SetCursor must have run first.
        string param = "email=" + ipEmail.value + "&name=" + ipName.value + "&adress=" + ipAdress.value
             + "&item=" + (string)resultData[int.Parse(sItemIndex)]["item_name"];
        // Any response closes the popup; the result text is not inspected.
        StartCoroutine(Singleton<GameManager>.Instance.httpRequest.SendData(url, param, (string result) =>
        {
            Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/popup_close", false);

            goBuyPopup.gameObject.SetActive(false);
            _main.SetActive(true);

            return;
        }, true, "GET"));
    }

    public void BuyItemErrorOff()
    {
        lbBuyErrorPopup.gameObject.SetActive(false);
    }
    #endregion
}
