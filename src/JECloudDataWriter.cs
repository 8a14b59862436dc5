using UnityEngine;

public class JECloudDataWriter : MonoBehaviour 
{
	void OnEnable()
	{
		// Progress is written before scene 0 is loaded.
		JENewCloudSaveLoad.WriteData();
		Application.LoadLevel(0);
	}
	
	void OnDisable()
	{
		// Called in case the screen is removed abrubtly or forced
		if (JESniperStoreController.Current != null)
		{
			JESniperStoreController.Current.ReEvaluatePurchases();
		}
	}
}
