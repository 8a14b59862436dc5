/*
 * Component whose Start and Update hooks are empty, adding no behavior.
 */
using UnityEngine;

public class JEChallangeTriggered : MonoBehaviour {



	#region Methods
	
	void Start(){
		

	}

	void Update(){
	}
	
	#endregion

}
