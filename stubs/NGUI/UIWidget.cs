// Stand-in for NGUI's widgets: UIRect, UIWidget, UILabel and UISprite hold what the scripts set;
// NGUITools.AddMissingComponent adds a component only when the object lacks it.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public float alpha { get; set; } = 1f;
}

public class UIWidget : UIRect
{
    public Color color { get; set; } = Color.white;

    /// <summary>Nothing is drawn, so there is nothing to rebuild.</summary>
    public void SetDirty()
    {
    }
}

public class UILabel : UIWidget
{
    string mText = string.Empty;

    /// <summary>As NGUI, null is stored as "".</summary>
    public string text { get { return mText; } set { mText = value ?? string.Empty; } }
}

public class UISprite : UIWidget
{
    public string spriteName { get; set; }
    public UIAtlas atlas { get; set; }
}

public static class NGUITools
{
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }
}
