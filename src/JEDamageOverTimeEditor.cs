/*
 * Holds a JEDamageOverTime reference on a GameObject and has no behaviour of its own.
 */
using UnityEngine;

public class JEDamageOverTimeEditor : MonoBehaviour
{
	public Assets.Scripts.Health.JEDamageOverTime damageOverTime;
}
