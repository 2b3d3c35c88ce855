// Stand-in for NGUI's drawn parts (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel,
// UIAtlas), its layout parts (UIGrid, UIScrollView) and NGUITools: nothing is drawn, each part only
// keeps what the scripts set (texts, sprite names, textures, colours, alpha, depth) so that it can
// be read back and shown.
using UnityEngine;

/// <summary>What has an alpha that TweenAlpha can fade: a widget or a panel.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;

    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    /// <summary>Would size the widget to its art; there is no art here.</summary>
    public virtual void MakePixelPerfect()
    {
    }
}

public class UILabel : UIWidget
{
    public string text = "";
    public Font trueTypeFont;
    public int spacingY;
}

public class UISprite : UIWidget
{
    public string spriteName = "";
    UIAtlas mAtlas;

    // A property, so that a placeholder sprite gets no blank "atlas" child.
    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }
}

public class UITexture : UIWidget
{
    Texture mTexture;
    public Material material = new Material();

    /// <summary>The texture set on the widget, else its material's.</summary>
    public Texture mainTexture
    {
        get { return mTexture != null ? mTexture : material != null ? material.mainTexture : null; }
        set { mTexture = value; }
    }
}

public class UIPanel : UIRect
{
    public int depth;
    float mAlpha = 1f;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}

/// <summary>An atlas of sprites; a component, so Resources.Load of one gives null (the art is missing).</summary>
public class UIAtlas : MonoBehaviour
{
}

/// <summary>Lays its active children out in one column, cellHeight apart.</summary>
public class UIGrid : MonoBehaviour
{
    public float cellHeight = 100f;

    public Transform GetChild(int index)
    {
        return transform.GetChild(index);
    }

    public void Reposition()
    {
        int row = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                child.localPosition = new Vector3(0, -row * cellHeight, 0);
                row++;
            }
        }
    }
}

public class UIScrollView : MonoBehaviour
{
}

public static class NGUITools
{
    /// <summary>A random whole number from min to max, both included.</summary>
    public static int RandomRange(int min, int max)
    {
        return min >= max ? min : Random.Range(min, max + 1);
    }
}
