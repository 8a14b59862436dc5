/*
 * Points each listed atlas at its replacement and then unloads unused assets, either at once in
 * Awake or later when RunBeforeLevelSwitch is called.
 */
using UnityEngine;

public class JEAtlasSwitcher : MonoBehaviour{

	public AtlasRef[] atlasChanges;

	public bool runBeforeLevelLoad;
	/// <summary>
	/// Only one deferred switcher is held; a later Awake with the flag set replaces it, and
	/// RunBeforeLevelSwitch clears it so a second call does nothing.
	/// </summary>
	static JEAtlasSwitcher switcher = null;

	void Awake(){

		if(runBeforeLevelLoad){
			switcher = this;
		}else{
			Run();
		}

	}

	public static void RunBeforeLevelSwitch(){

		if(switcher != null){
			switcher.Run();
		}

		switcher = null;

	}

	public void Run(){

		foreach (AtlasRef a in atlasChanges) {
			a.CurrentAtlas.replacement = a.ReplacementAtlas;
		}

		Resources.UnloadUnusedAssets();
		
	}
	
	#region classes

	[System.Serializable]
	public class AtlasRef{

		public UIAtlas CurrentAtlas;
		public UIAtlas ReplacementAtlas;
		
	}	
	
	#endregion
}
