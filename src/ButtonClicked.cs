using UnityEngine;

/// <summary>
/// Receives NGUI's OnPress, OnClick and OnDrag messages, and its clickTrigger key, and raises its
/// delegate fields. isPushed follows the press; isClicked is latched by a click until a reader
/// clears it. A click that a ButtonClickedGroup in its parents refuses is dropped.
/// </summary>
public class ButtonClicked : MonoBehaviour
{
    public delegate void NotificationStatus(ButtonClicked sender, bool Clicked);

    public NotificationStatus OnFullButtonClick;
    public NotificationStatus OnFullPress;
    public NotificationStatus OnDragging;

    public KeyCode clickTrigger = KeyCode.None;
    public JETag keyAction;

    /// <summary>Whether the last click came from the key rather than a touch.</summary>
    public bool keyboardActivated;
    public bool isPushed;
    public bool isClicked;
    public UICamera.MouseOrTouch currentTouch;
    public Vector2 currentTouchPos;

    void OnPress(bool pressed)
    {
        isPushed = pressed;
        TakeTouch();
        if (OnFullPress != null)
            OnFullPress(this, pressed);
    }

    void OnClick()
    {
        TakeTouch();
        Click(false);
    }

    void OnDrag(Vector2 delta)
    {
        TakeTouch();
        if (OnDragging != null)
            OnDragging(this, isPushed);
    }

    void Update()
    {
        if (clickTrigger != KeyCode.None && Input.GetKeyDown(clickTrigger))
            Click(true);
    }

    void TakeTouch()
    {
        currentTouch = UICamera.currentTouch;
        if (currentTouch != null)
            currentTouchPos = currentTouch.pos;
    }

    void Click(bool keyboard)
    {
        ButtonClickedGroup group = GetComponentInParent<ButtonClickedGroup>();
        if (group != null && group.oneClickPerFrameLimit && !group.AllowClick())
            return;
        keyboardActivated = keyboard;
        isClicked = true;
        if (OnFullButtonClick != null)
            OnFullButtonClick(this, true);
    }
}
