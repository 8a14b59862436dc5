/*
 * On enable and every LateUpdate, moves each listed object to this object's world position raised
 * by height, replacing its x and z as well.
 */
using UnityEngine;

public class JETDUnitHeightOffset : MonoBehaviour
{
	public float height;
	public GameObject[] objectsToRaise;

	void SetHeight ()
	{
		Vector3 height = gameObject.transform.position;
		height.y += this.height;

		foreach (GameObject g in objectsToRaise)
		{
			g.transform.position = height;
		}
	}

	void OnEnable()
	{
		SetHeight();
	}

	void LateUpdate ()
	{
		SetHeight();
	}
}
