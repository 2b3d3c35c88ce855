/*
 * Holds one item's number, name and UI references; Click plays a sound and marks it checked.
 */
using UnityEngine;

public class ItemInfo : MonoBehaviour 
{
    public int Number;
    public string Name;
    public UILabel Numberbox;
    public GameObject Checkbox;
    public UITexture Imagebox;
    public bool isCheck = false;
    
    public void Click()
    {
        Singleton<GameManager>.Instance.soundManager.PlaySFX("Sounds/effect/menu_click");
        isCheck = true;
    }
}
