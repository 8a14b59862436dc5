/*
 * Mirrors one offer's active state into scene interactions. Start fires offerActive or
 * offerInactive to match the current state, and Update fires again only when that state flips.
 * While the offer is active, Update also refreshes a countdown label.
 */
using UnityEngine;

public class JEOfferObject : MonoBehaviour
{
	public JEOfferManager.Offers offerTrigger;
	public OnTriggerInteraction offerActive;
	public OnTriggerInteraction offerInactive;
	public UILabel offerTimeLeft;
	private bool offerWasActive;

	private void Start()
	{
		this.offerWasActive = (JEOfferManager.GetActiveOffer() == this.offerTrigger);
		Debug.Log(base.gameObject.name + " triggering on offer " + this.offerTrigger.ToString() + " is active " + this.offerWasActive);
		if (this.offerWasActive)
		{
			this.offerActive.Trigger();
		}
		else
		{
			this.offerInactive.Trigger();
		}
	}

	private void Update()
	{
		// This uses the previous frame's state, so the remaining time is written once more on the
		// frame the offer ends.
		if (this.offerWasActive && this.offerTimeLeft != null)
		{
			this.offerTimeLeft.text = Globals.TimeLeftToString(JEOfferManager.GetOfferTimeLeftSeconds());
		}
		bool flag = JEOfferManager.GetActiveOffer() == this.offerTrigger;
		if (this.offerWasActive != flag)
		{
			this.offerWasActive = flag;
			if (this.offerWasActive)
			{
				this.offerActive.Trigger();
			}
			else
			{
				this.offerInactive.Trigger();
			}
		}
	}
}
