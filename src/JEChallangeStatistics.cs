/*
 * Component whose Start and Update hooks are empty, so it adds no behavior.
 */
using UnityEngine;

public class JEChallangeStatistics : MonoBehaviour{



	#region Methods
	
	void Start(){


	}

	void Update(){
	}
	
	#endregion


}
