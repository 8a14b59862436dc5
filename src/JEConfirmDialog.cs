/// <summary>
/// A dialog that asks to confirm: its confirm button tells confirmEvent and closes it, its cancel
/// button only closes it.
/// </summary>
public class JEConfirmDialog : JEModalDialog
{
    public NotificationStatus confirmEvent;
    public ButtonClicked confirm;
    public ButtonClicked cancel;

    void Start()
    {
        confirm.SafeBindButtonClicked(ConfirmClicked);
        cancel.SafeBindButtonClicked(CancelClicked);
    }

    void ConfirmClicked(ButtonClicked sender, bool Clicked)
    {
        if (confirmEvent != null)
            confirmEvent(this);
        Close();
    }

    void CancelClicked(ButtonClicked sender, bool Clicked)
    {
        Close();
    }
}
