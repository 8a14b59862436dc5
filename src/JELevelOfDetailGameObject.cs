/*
 * Component whose Start and Update are empty, so it holds no state and does nothing when attached.
 */
using UnityEngine;

public class JELevelOfDetailGameObject : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
