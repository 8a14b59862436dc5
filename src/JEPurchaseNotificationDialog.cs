/*
 * Fills a result dialog with one purchase item's texts and icon. The confirm button raises
 * confirmEvent with this dialog, then closes it.
 */
using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class JEPurchaseNotificationDialog:JEModalDialog
{
    public UILabel itemTitle;
    public UILabel itemShortDescription;
    public UILabel itemLongDescription;
    public UILabel itemRewardText;
    public UISprite itemIcon;
    public NotificationStatus confirmEvent;
    public ButtonClicked confirm;

    public void SetPurchaseItem(JEPurchaseItem item)
    {
        // A null item leaves whatever the labels showed before.
        if (item == null)
            return;

        itemTitle.SafeSetText(item.itemInfoTitle);
        itemShortDescription.SafeSetText(item.itemInfoShort);
        itemLongDescription.SafeSetText(item.itemInfoLong);
        itemIcon.SafeSetSprite(item.itemIcon);
        itemRewardText.SafeSetText(item.itemRewardText);
    }

    // Use this for initialization
    void Start()
    {
        confirm.SafeBindButtonClicked(ConfirmClicked, false);
    }

    void ConfirmClicked(ButtonClicked sender, bool Clicked)
    {
        // The event runs before Close, so listeners see the dialog while it is still open.
        if (confirmEvent != null)
            confirmEvent(this);
        Close();
    }
}
