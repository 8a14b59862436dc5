/*
 * Pairs a GameObject with a light radius as plain data.
 */
using UnityEngine;

public class FogOfWarLighter 
{
	public GameObject gameObject;
	public float lightRadius;
}
