/*
 * Holds one reaction effect value on a game object, set in the inspector.
 */
using UnityEngine;

public class JETDUnitReactions : MonoBehaviour
{
	public ActionBase.ReactionEffect effect;
}
