using UnityEngine;

public static class NGUIExtensions
{
	/// <summary>
	/// Set Label Text After Comparing the Text
	/// </summary>
	public static void SafeSetText(this UILabel target, string text)
	{
		// Comparing first skips the assignment when the text is unchanged, so an unchanged label
		// is not rebuilt. A null text argument makes CompareTo return nonzero, so null is still
		// assigned.
		if (target != null && target.text.CompareTo (text) != 0)
		{
			target.text = text;
		}
	}

	/// <summary>
	/// Set Sprite Properties and Refresh the Target sprite.
	/// </summary>
	public static void SafeSetSprite(this UISprite target, UISprite copied)
	{
		if (target == null || copied == null)
			return;
		
		target.spriteName = copied.spriteName;
		target.atlas = copied.atlas;
		target.SetDirty();
		
		// Toggling the object off and on forces the widget to re-register after the atlas change.
		// Inactive objects are left inactive.
		if (target.gameObject.activeSelf)
		{
			target.gameObject.SetActive(false);
			target.gameObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Bind the button click notification, optionally clearing existing bindings first.
	/// </summary>
	public static void SafeBindButtonClicked(this ButtonClicked target, ButtonClicked.NotificationStatus notificationFunction, bool clear = false)
	{
		if (target == null || notificationFunction == null)
			return;
		
		// With clear set, every earlier handler is dropped, so only the new one remains. Otherwise
		// repeated calls add the same handler again and it fires once per binding.
		if (clear)
			target.OnFullButtonClick = null;
		
		target.OnFullButtonClick += notificationFunction;
	}
}
