using UnityEngine;

/// <summary>
/// Each frame, pushes the object up to the sampled terrain height and fires onGround; also fires
/// while its Rigidbody sleeps above ground, when triggerWhenPhysicsSleeping is set.
/// </summary>
public class JEOnGroundLimiter : MonoBehaviour {
    public OnTriggerInteraction onGround;
    public bool triggerWhenPhysicsSleeping = true;
	void Update () {
        float y = Globals.SampleHeight(this.transform.position);
        if (this.transform.position.y < y) {
            Vector3 trans = this.transform.position;
            trans.y = y;
            this.transform.position = trans;
            // Fires on every frame the object is below ground, not once per landing.
            onGround.Trigger();
        } else if (triggerWhenPhysicsSleeping && this.transform.GetComponent<Rigidbody>()!=null && this.transform.GetComponent<Rigidbody>().IsSleeping()){
           
            // A sleeping Rigidbody keeps firing each frame while triggerWhenPhysicsSleeping is set.
            onGround.Trigger();
        }
	}
}
