/*
 * Swaps a sphere for a group of objects: Activate hides the sphere and shows the group, and
 * DeActivate reverses this.
 */
using UnityEngine;

public class JECollisionInteractionActivation : MonoBehaviour {

	public GameObject[] activate;
	public GameObject sphere;
	public void Activate()
	{
		sphere.SetActive (false);
		foreach(GameObject go in activate)
		{
			go.SetActive(true);
		}
	}
	public void DeActivate()
	{
		sphere.SetActive (true);
		foreach(GameObject go in activate)
		{
			go.SetActive(false);
		}
	}
}
