/*
 * Quits the application when enabled; inside the editor it only logs instead.
 */
using UnityEngine;

public class JEApplicationQuit: MonoBehaviour{

	#region publicMethod

	void OnEnable(){

		if(Application.isEditor){
			Debug.Log("Cannot quit the application (Application is editor).");
		}else{
			Application.Quit();
		}

	}
		
	
	#endregion
}
