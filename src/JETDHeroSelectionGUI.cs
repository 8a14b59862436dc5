/*
 * A hero picker dialog for party slots. The latest awakened instance is stored in activeGUI for
 * slot buttons to call. Open(slot) marks each gallery entry as unlocked, available or not
 * available, then enables selection. Clicking an entry puts that hero into the open slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class JETDHeroSelectionGUI : MonoBehaviour
{
    [System.Serializable]
	public class HeroGallery {
		public JETDHero.Heroes heroTag;
		public UISprite portrait;
		public ButtonClicked select;
		public OnTriggerInteraction unlocked;
        public OnTriggerInteraction available;
        public OnTriggerInteraction notAvailable;
	}
	public List<HeroGallery> heroes = new List<HeroGallery>();

	public static JETDHeroSelectionGUI activeGUI = null;

	void Awake ()
	{
		// The latest instance to wake becomes the shared dialog.
		activeGUI = this;
        foreach (var hero in heroes)
        {
            var heroScript = JETDHeroManagerLogic.GetHero(hero.heroTag);
            if (heroScript != null)
            {
                hero.portrait.SafeSetSprite(heroScript.portrait);
            }

            hero.select.OnFullButtonClick += NotificationStatus;
        }
	}

	/// <summary>
	/// Clicks are ignored until Open has run once; the flag is never reset.
	/// </summary>
	bool readyForSelection = false;

	void NotificationStatus (ButtonClicked sender, bool Clicked)
	{
		if(!readyForSelection) return;
		foreach (var hero in heroes) {
			if(hero.select == sender) {
			    // If the hero is already in another slot, the two slots swap heroes so a hero
			    // never occupies two slots.
			    // Four party slots, 0 to 3; an empty target slot leaves the other slot empty.
			    for (var i = 0; i < 4; i++)
                {
                    if (JETDHeroManagerLogic.GetActiveHero(i) != null && JETDHeroManagerLogic.GetActiveHero(i).hero == hero.heroTag)
                    {
                        JETDHeroManagerLogic.SetActiveHero(JETDHeroManagerLogic.GetActiveHero(currentSlot) != null ? JETDHeroManagerLogic.GetActiveHero(currentSlot).hero : JETDHero.Heroes.None, i);
                        break;
                    }
                }
			    JETDHeroManagerLogic.SetActiveHero(hero.heroTag, currentSlot);
			}
		}
	}

	int currentSlot;
	public UILabel title;
	
	public JEModalDialog activationModal;
	public OnTriggerInteraction openDialog;
	
	public void Open(int slot) {
		foreach (var hero in heroes)
		{
			// Heroes that are known but not yet bought are skipped and get no availability
			// trigger.
			if (JETDHeroManagerLogic.GetHero(hero.heroTag) != null)
			{
			    if (JETDHeroManagerLogic.GetHero(hero.heroTag).IsBought)
			    {
                    hero.unlocked.Trigger();
                }
                else continue;
			}

		    
			// && binds tighter than ||, so an entry is unavailable when another slot is open and
			// it holds slot 0's hero, or when slot 0 is open and the entry is None. Example:
			// opening slot 2 with Vida in slot 0 marks Vida not available.
			if (slot != 0 && JETDHeroManagerLogic.GetActiveHero(0).hero == hero.heroTag ||
			    slot == 0 && hero.heroTag == JETDHero.Heroes.None)
			    hero.notAvailable.Trigger();
			else hero.available.Trigger();
		}
        currentSlot = slot;
        string text = string.Empty;
        // Slots outside 0 to 3 leave the text empty.
        switch(slot)
        {
            case 0: text = "first"; break;
            case 1: text = "second"; break;
            case 2: text = "third"; break;
            case 3: text = "fourth"; break;
        }

		title.SafeSetText("Select the hero on the " + text + " slot");
		if(activationModal != null)
            activationModal.Focus();
		openDialog.Trigger();
		readyForSelection = true;
	}
}
