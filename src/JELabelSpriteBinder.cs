/*
 * An empty MonoBehaviour; its Start and Update hooks do nothing.
 */
using UnityEngine;

public class JELabelSpriteBinder : MonoBehaviour {

	void Start () {
	
	}

	void Update () {
	
	}

}
