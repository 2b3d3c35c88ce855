/*
 * Holds a shop page's number, label, arrow buttons, tween and item grids.
 */
using UnityEngine;

public class ShopPage : MonoBehaviour {
	public int _PageNum;	//구분용, PageCont가 totalpage!
	public UILabel _PageNumLabel;
	public GameObject _btnLeft,_btnRight;
	public TweenPosition _tweenpostion;
	public GameObject[] _itemgrid;
}
