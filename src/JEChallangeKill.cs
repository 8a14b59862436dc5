/*
 * Tracks a kill challenge: ValidateRequirement gathers the death records matching each configured
 * group, adds kills loaded from saved counters, and marks the challenge completed once the
 * required count is reached. With timerUsed, the first new kill opens a timed window, and Update
 * closes it by raising the baseline, so the next window must again reach nbrRequired kills above
 * that baseline. historicKills must be loaded before validation for saved kills to count.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;

public class JEChallangeKill : JEChallange{


	public List<JEGUIStatisticsScreen.Group> killsToCount = new List<JEGUIStatisticsScreen.Group>();

	public bool   timerUsed = false;
	bool   failed       = false;

	bool timerRunning = false;
	public int nbrRequired = 0;
	public bool useHistoricData = false;
	public int historicKills = 0;
	int lastKillCount = 0;
	int savedLastStart = 0;

	public JETimer timer = new JETimer(300f);

	/// <summary>
	/// Sums the saved counts for every pairing of damage type and exact target type in each group;
	/// a field left at None expands to all values of its enum, None included.
	/// </summary>
	public override void LoadIfNotCompleted(){
		if(useHistoricData == false){
			historicKills = 0;
		}else{

			int killsFound = 0;

			for(int i = 0 ; i < killsToCount.Count ; i++){

				// A group with no TargetType is a setup error and stops loading with an exception.
				if(killsToCount[i].TargetType == Globals.TargetType.None){
					throw new UnityEngine.UnityException("Must set the TargetType(tt) in " + gameObject.name);
				}

				List<Globals.DamageType> damageTypes = new List<Globals.DamageType>();

				if(killsToCount[i].DeathType == Globals.DamageType.None){

					System.Array values = System.Enum.GetValues(typeof(Globals.DamageType));
					for(int j = 0 ; j < values.Length ; j++){
						damageTypes.Add((Globals.DamageType)values.GetValue(j));
					}

				}else{
					damageTypes.Add(killsToCount[i].DeathType);
				}

				List<Globals.TargetExactType> targetExactTypes = new List<Globals.TargetExactType>();
				
				if(killsToCount[i].TargetExactType == Globals.TargetExactType.None){
					
					System.Array values = System.Enum.GetValues(typeof(Globals.TargetExactType));
					for(int j = 0 ; j < values.Length ; j++){
						targetExactTypes.Add((Globals.TargetExactType)values.GetValue(j));
					}
					
				}else{
					targetExactTypes.Add(killsToCount[i].TargetExactType);
				}

				foreach(Globals.TargetExactType tett in targetExactTypes){
					foreach(Globals.DamageType dt in damageTypes){


							// The key joins the three enum names in the order damage type, exact
							// type, target type.
							string key = dt.ToString() + tett.ToString() + killsToCount[i].TargetType.ToString();
							int currentKillsFound = JEDataAccess.GetInt(key , 0);
							killsFound += currentKillsFound;

					}
				}



			}

			historicKills = killsFound;

		}
	}

	public override void ValidateRequirement (){

		List<GlobalStatistics.DeathDescriptor> killsFound = new List<GlobalStatistics.DeathDescriptor>();

		for(int i = 0 ; i < killsToCount.Count  ; i++){
			// Null entries are skipped here so a missing group adds no kills.
			if(killsToCount[i] == null){
				continue;
			}
			
			List<GlobalStatistics.DeathDescriptor> result = GlobalStatistics.DeathDescGroup.LookUpDescriptors(killsToCount[i].TargetType , killsToCount[i].TargetExactType , killsToCount[i].DeathType , true);
			if(result != null){
				killsFound.AddRange(result);
			}

		}

		// The first new kill after the last window starts the timer.
		if(killsFound.Count > lastKillCount && timerUsed == true && timerRunning == false){

			timerRunning = true;
			timer.Reset();

		}
		// The count is kept while the window runs, so its kills stop counting once it expires.
		if(timerRunning){
			savedLastStart = killsFound.Count;
		}

		// Example: nbrRequired 5 and lastKillCount 3 need found plus historic kills to reach 8.
		if(timerUsed && killsFound.Count+historicKills >= nbrRequired+lastKillCount){		
			completed=true;
		}else if(timerUsed == false && killsFound.Count+historicKills >= nbrRequired ){
			completed=true;
		}else{
			// Progress is reported only while incomplete, as found plus historic kills against
			// nbrRequired, with no baseline subtracted.
			SetProgress(killsFound.Count+historicKills,nbrRequired);
		}

	}

	void Update(){

		if(timerRunning && timerUsed){
			// The timer is polled only while a window is open, and each expiry ends that window.
			if(timer.CheckAndUpdate()){
				timerRunning = false;
				// When the timer expires, the kills counted up to then no longer count toward the
				// next run.
				lastKillCount = savedLastStart;
			}
		}
	}




}
