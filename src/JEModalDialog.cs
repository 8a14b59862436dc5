using UnityEngine;

/// <summary>
/// A dialog that takes the focus when it opens and tells closeEvent when it closes.
/// closeActiveSelection asks the builder to drop its selection while the dialog has the focus.
/// </summary>
public class JEModalDialog : MonoBehaviour
{
    public delegate void NotificationStatus(JEModalDialog sender);

    public NotificationStatus closeEvent;
    public bool closeActiveSelection;

    void OnEnable()
    {
        if (JEModalDialogManager.Current != null)
            JEModalDialogManager.Current.SetFocus(this);
    }

    /// <summary>Opens the dialog, or gives the focus back to it when it is open.</summary>
    public void Focus()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        else if (JEModalDialogManager.Current != null)
            JEModalDialogManager.Current.SetFocus(this);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        if (JEModalDialogManager.Current != null && JEModalDialogManager.Current.focused == this)
            JEModalDialogManager.Current.SetFocus(null);
        if (closeEvent != null)
            closeEvent(this);
    }
}
