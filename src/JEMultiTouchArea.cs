using UnityEngine;

/// <summary>
/// An area that follows one of several touches: isPushed while pressed, with the touch that
/// presses it.
/// </summary>
public class JEMultiTouchArea : MonoBehaviour
{
    public bool isPushed;
    public UICamera.MouseOrTouch currentTouch;

    void OnPress(bool pressed)
    {
        isPushed = pressed;
        currentTouch = UICamera.currentTouch;
    }
}
