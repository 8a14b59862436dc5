// Stand-in for NGUI's UICamera: the host presses, releases, clicks and drags on a GameObject, and
// the object receives OnPress(bool), OnClick() and OnDrag(Vector2) as NGUI sends them.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>The enabled UI cameras; a destroyed one (a test's reset sends no OnDisable) is dropped when read.</summary>
    static readonly List<UICamera> list = new List<UICamera>();

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>The UI camera whose camera draws the layer, or null.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        list.RemoveAll(ui => ui == null);
        foreach (UICamera ui in list)
        {
            Camera cam = ui.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0)
                return ui;
        }
        return null;
    }

    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static MouseOrTouch currentTouch;

    /// <summary>The camera of the touch being handled.</summary>
    public static Camera currentCamera;

    /// <summary>The camera of the first UI camera.</summary>
    public static Camera mainCamera
    {
        get { list.RemoveAll(ui => ui == null); return list.Count > 0 ? list[0].GetComponent<Camera>() : null; }
    }

    public static void Press(GameObject go, bool pressed, Vector2 pos)
    {
        currentTouch = new MouseOrTouch { pos = pos };
        go.SendMessage("OnPress", pressed);
    }

    /// <summary>A press and a release over the object, then the click.</summary>
    public static void Click(GameObject go)
    {
        Press(go, true, Vector2.zero);
        Press(go, false, Vector2.zero);
        go.SendMessage("OnClick");
        currentTouch = null;
    }

    public static void Drag(GameObject go, Vector2 delta)
    {
        currentTouch = currentTouch ?? new MouseOrTouch();
        currentTouch.pos = currentTouch.pos + delta;
        go.SendMessage("OnDrag", delta);
    }
}
