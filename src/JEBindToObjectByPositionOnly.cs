/*
 * Moves this object to boundTo's position every frame, copying position only, optionally keeping
 * the offset it had from boundTo at Start.
 */
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEBindToObjectByPositionOnly : JEResetableMonoObject {

	#region Fields

	public GameObject boundTo;
	public bool useStartUpDelta = false;
	/// <summary>
	/// Stays zero unless useStartUpDelta is set, in which case the object sits exactly on boundTo.
	/// </summary>
	Vector3 delta = Vector3.zero;
	#endregion



	#region Methods
	
	void Start(){

		if(useStartUpDelta){
			delta = gameObject.transform.position - boundTo.transform.position;
		}else{
			BindToPosition();
		}

	}

	public override void ResetMemory(){
		BindToPosition();
	}

	public void BindToPosition(){

		gameObject.transform.position = boundTo.transform.position + delta;

	}



	void Update(){
		BindToPosition();
	}
	



	#endregion
}
