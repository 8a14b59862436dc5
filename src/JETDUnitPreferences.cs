/*
 * Applies per-unit rewards and penalties once Start subscribes to the owner's death and
 * path-completion events: deaths grant action points and coins and may cost lives, and losing
 * paths cost lives, with both skipped while useFlag is set but inactive.
 */
using UnityEngine;

public class JETDUnitPreferences : MonoBehaviour {
 
	public JETDUnit owner;
	public int lifesTakenOnDeath = 0;
	public bool reactOnDontRegisterDeath = true;
	public int apsRecievedOnDeath = 1;
	public GameObject useFlag;
	public int lifesTaken = 1;
	public int coinsReceived = 1;
	// Use this for initialization
	void Start () {
		if(owner == null){
			Debug.LogError("Preferences on "  + gameObject.name + " not connected");
		}
		owner.OnDeathAlways += ZombieDied;
		owner.OnPathCompletion += PathComplete;
	}
	void PathComplete(JETDUnit u, JETDPath.OnCompletion c){
		if(useFlag != null && !useFlag.activeSelf){return;}
		if(c == JETDPath.OnCompletion.LoseLife){
			SniperHealth.Current.healthBase.DoDamage(lifesTaken, Globals.DamageType.Normal, false);
		}
        
	}
	
	void ZombieDied (JETDUnit unit) {
		if(useFlag != null && !useFlag.activeSelf){return;}
		
		// DontRegister deaths still grant action points and cost lives unless
		// reactOnDontRegisterDeath is false, but they never add coins.
		if(!reactOnDontRegisterDeath && unit.DeathType == Globals.DamageType.DontRegister){
			return;
			
		}
		// Action points are granted only when the level does not use a fixed amount.
		if(!JESniperAdditiveGameLoading.FixedAP){
		JEBuilderActionPointManager.AddActionPoints(apsRecievedOnDeath);
		}
        if (unit.DeathType != Globals.DamageType.DontRegister) {
            if (GlobalStatistics.CurrentLevel != null) {
                GlobalStatistics.CurrentLevel.CoinsCollected += JETDUnitPreferenceManager.ModifiedValue(coinsReceived);
            }
            GlobalStatistics.AllaMynt += JETDUnitPreferenceManager.ModifiedValue(coinsReceived);
        }
		// Path completion costs lifesTaken, while a death costs lifesTakenOnDeath, which defaults
		// to zero.
		if(lifesTakenOnDeath != 0){
			SniperHealth.Current.healthBase.DoDamage(lifesTakenOnDeath, Globals.DamageType.Normal, false);
		}
		
	}
	

}
