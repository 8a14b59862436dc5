/*
 * Shows star, coin and ruby totals from GlobalStatistics in three labels, and fires the matching
 * added or removed trigger when a total changes. Start takes a snapshot of the totals. Update then
 * compares the live totals with that snapshot, fires triggers, refreshes the labels and takes a
 * new snapshot. Coins are handled differently: the shown value moves toward the real total in
 * steps, so the label counts up or down over several refreshes.
 */
using UnityEngine;

public class JEGUIStars : MonoBehaviour
{
    public UILabel stars;
    public UILabel coins;
    public UILabel rubies;
    public bool showOnlyAllStars = true;

    public OnTriggerInteraction moneyAdded;
    public OnTriggerInteraction moneyRemoved;
    public OnTriggerInteraction starsAdded;
    public OnTriggerInteraction starsRemoved;
    public OnTriggerInteraction rubiesAdded;
    public OnTriggerInteraction rubiesRemoved;

    public bool reduceWhenZeroFreeStars;

    /// <summary>
    /// Counts Update calls, so the comparison and refresh run only on every third frame.
    /// </summary>
    int frameCount;

    int lastMoney;
    int lastStars;
    /// <summary>
    /// A change in assigned stars also fires the star triggers, even when the star total stays the
    /// same.
    /// </summary>
    int lastAssignedStars;

    int lastRubies;

    void Start()
    {
        lastStars = GlobalStatistics.Stjarnor;
        lastAssignedStars = GlobalStatistics.TotalAssignedStars;
        lastMoney = GlobalStatistics.AllaMynt;
        lastRubies = GlobalStatistics.AllaRubiner;
    }

    void Update()
    {
        this.frameCount++;
        if (this.frameCount > 2)
        {
            this.frameCount = 0;
            int freeStars = GlobalStatistics.Stjarnor - GlobalStatistics.TotalAssignedStars;

			if (showOnlyAllStars || (reduceWhenZeroFreeStars && freeStars <= 0))
			{
                // lastStars still holds the previous refresh's total here, so the label lags one
                // refresh behind a change.
                this.stars.text = this.lastStars.ToString() + "/" + GlobalStatistics.levelList.MaxStarsUnlocked;
			}
			else
			{
                this.stars.text = freeStars.ToString() + "/" + this.lastStars.ToString();
			}

            this.coins.text = this.lastMoney.ToString();


            // lastMoney trails the real total, so the money triggers fire again on each refresh
            // until the count-up or count-down finishes.
            if(this.lastMoney > GlobalStatistics.AllaMynt)
            {
	            OnTriggerExtensions.Trigger(moneyRemoved);
            }

            if(this.lastMoney < GlobalStatistics.AllaMynt)
            {
	            OnTriggerExtensions.Trigger(moneyAdded);
            }


            if(this.lastStars> GlobalStatistics.Stjarnor)
            {
	            OnTriggerExtensions.Trigger(starsRemoved);
            }

            if(this.lastStars< GlobalStatistics.Stjarnor)
            {
	            OnTriggerExtensions.Trigger(starsAdded);
            }

            if(this.lastAssignedStars> GlobalStatistics.TotalAssignedStars)
            {
	            OnTriggerExtensions.Trigger(starsRemoved);
            }

            if(this.lastAssignedStars < GlobalStatistics.TotalAssignedStars)
            {
	            OnTriggerExtensions.Trigger(starsAdded);
            }

            if(this.lastRubies > GlobalStatistics.AllaRubiner)
            {
	            OnTriggerExtensions.Trigger(rubiesRemoved);
            }

            if(this.lastRubies < GlobalStatistics.AllaRubiner)
            {
	            OnTriggerExtensions.Trigger(rubiesAdded);
            }

            rubies.SafeSetText(GlobalStatistics.AllaRubiner.ToString());
            lastRubies = GlobalStatistics.AllaRubiner;
            
            this.lastAssignedStars = GlobalStatistics.TotalAssignedStars;
	        this.lastStars = GlobalStatistics.Stjarnor;

            int deltaMoney = GlobalStatistics.AllaMynt - this.lastMoney;

			if(deltaMoney > 0)
			{
				// The step is a fifth of the gap, at least 10, and never larger than the gap. A
				// gap of 200 gives 40, a gap of 30 gives 10, and a gap of 7 gives 7, which lands
				// exactly on the total.
				int delta = Mathf.Max((int) (deltaMoney/5f), 10);
				int realDelta = Mathf.Min(deltaMoney, delta);
				this.lastMoney += realDelta;
			}
			else if(deltaMoney < 0)
			{
				// This mirrors the positive case. A gap of -30 gives (int)-6, which is raised in
				// size to -10, then limited by Max to -10.
				int delta = Mathf.Min((int) (deltaMoney/5f), -10);
				int realDelta = Mathf.Max(deltaMoney, delta);
				this.lastMoney += realDelta;
			}



        }
    }
}
