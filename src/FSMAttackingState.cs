/*
 * Each frame Act turns the NPC smoothly toward the player and drives its Rigidbody straight at
 * them at a fixed speed. Reason triggers no transitions.
 */
using UnityEngine;

public class FSMAttackingStateInput : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

public class FSMAttackingState : FSMState
{
	public FSMAttackingState()
	{ stateID = StateID.Attacking; }

	public override void Reason(GameObject player, GameObject npc)
	{
	}

	public override void Act(GameObject player, GameObject npc)
	{
        var _velocity = npc.GetComponent<Rigidbody>().velocity;

        var _direction = player.transform.position - npc.transform.position;

        npc.transform.rotation = Quaternion.Slerp(npc.transform.rotation, Quaternion.LookRotation(_direction), 5.0f * Time.deltaTime);
        // Keeps only yaw, so the NPC stays upright when the player is above or below it.
        npc.transform.eulerAngles = new Vector3(0, npc.transform.eulerAngles.y, 0);

        // Normalizing gives 10 units per second at any distance, vertical part included.
        _velocity = _direction.normalized * 10.0f;

        npc.GetComponent<Rigidbody>().velocity = _velocity;


    }
}
