/*
 * Holds the display texts for one purchasable item and writes them to its labels at Start. Call
 * SetInfo again after changing the strings.
 */
using UnityEngine;

public class JEPurchaseItem : MonoBehaviour 
{

    public string itemInfoTitle;
    public string itemInfoShort;
    public string itemInfoLong;
    public string itemRewardText;
    public ButtonClicked buy;


    /// <summary>
    /// Not set by SetInfo; the notification dialog copies this sprite.
    /// </summary>
    public UISprite itemIcon;

	public UILabel itemInfoTitleLabel;
	public UILabel itemInfoShortLabel;
  	public UILabel itemInfoLongLabel;
	public UILabel itemRewardTextLabel;
    
    
	// Use this for initialization
	void Start () {
		SetInfo();
	}
	

    

    public void SetInfo()
    {
        itemInfoTitleLabel.SafeSetText(itemInfoTitle);
        itemInfoShortLabel.SafeSetText(itemInfoShort);
        itemInfoLongLabel.SafeSetText(itemInfoLong);
        itemRewardTextLabel.SafeSetText(itemRewardText);
    }
}
