/*
 * A single party-slot button showing the hero in heroSlot: clicking it opens the shared hero
 * selection dialog for that slot. Update polls the slot's active hero and fires onEmpty or
 * onHeroSet, and swaps the portrait, only when that hero changes.
 */
using UnityEngine;

public class JETDHeroSelectSlotGUI : MonoBehaviour
{
    public int heroSlot;
    public ButtonClicked selectHeroOnSlot;
    public UISprite currentPortrait;
    [Space]
    public OnTriggerInteraction onEmpty;
    public OnTriggerInteraction onHeroSet;

    /// <summary>
    /// Last hero seen in the slot, compared each frame so the triggers fire only on change.
    /// </summary>
    [ShowOnly]public JETDHero.Heroes currentHero = JETDHero.Heroes.None;

	void Start ()
	{
	    if (this.selectHeroOnSlot != null)
	    {
	        selectHeroOnSlot.OnFullButtonClick += NotificationStatus;
	    }
	}

    void OnEnable()
    {
        // Refreshes the slot as soon as it is shown instead of waiting for the next frame.
        Update();
    }

	void NotificationStatus(ButtonClicked sender, bool Clicked)
	{
        JETDHeroSelectionGUI.activeGUI.Open(heroSlot);
	}

    void Update()
    {
        var hero = JETDHeroManagerLogic.GetActiveHero(heroSlot);
        if (hero == null)
        {
            if (currentHero != JETDHero.Heroes.None)
            {
                currentHero = JETDHero.Heroes.None;
                onEmpty.Trigger();
            }
            return;
        }
        
        if (currentHero != hero.hero)
        {
            onHeroSet.Trigger();
            currentHero = hero.hero;
            currentPortrait.SafeSetSprite(hero.portrait);
        }
    }
}
