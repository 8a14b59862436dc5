using System;
using UnityEngine;

/// <summary>
/// Knows which dialog has the focus and tells onFocusChanged when that changes (null when the
/// focused dialog closes). The last one awake is Current.
/// </summary>
public class JEModalDialogManager : MonoBehaviour
{
    public static JEModalDialogManager Current;

    public Action<JEModalDialog> onFocusChanged;
    public JEModalDialog focused;

    void Awake()
    {
        Current = this;
    }

    public void SetFocus(JEModalDialog dialog)
    {
        focused = dialog;
        if (onFocusChanged != null)
            onFocusChanged(dialog);
    }
}
