/*
 * Exposes the scene's cameras and GUI anchor through static properties, backed by whichever
 * manager last ran Awake.
 */
using UnityEngine;

public class JECameraManager : MonoBehaviour{



	#region fields
	public Camera gameCamera;
	public Camera uiCamera;
	public GameObject guiAnchor;

	static JECameraManager cameraManager;

	
	#endregion
	
	#region properties
	/// <summary>
	/// Reading these before any manager has woken throws, because cameraManager is still null.
	/// </summary>
	public static Camera UICamera{
		get{
			return cameraManager.uiCamera;
		}
	}

	public static Camera GameCamera{
		get{return cameraManager.gameCamera;}
	}

	public static GameObject GUIAnchor{
		get{return cameraManager.guiAnchor;}
	}
	#endregion
	
	#region methods
	
	void Awake(){

		cameraManager = this;

	}

	
	#endregion
}
