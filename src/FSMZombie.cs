using UnityEngine;

/// <summary>
/// Drives the owned state machine from Unity's update loop.
/// </summary>
public class FSMZombie : MonoBehaviour, IFSMSystem
{
    public GameObject zombie;
    private FSMSystem fsm;

    public void SetTransition(Transition t)
    {
        fsm.PerformTransition(t);
    }

    public void TransitionBack()
    {
    }

    // Use this for initialization
    void Start()
    {
        MakeFSM();
    }

    // Update is called once per frame
    void Update()
    {
        // Update the FSM
        fsm.CurrentState.Reason(zombie, this.gameObject);
        // Reason runs before Act each frame, so a transition chosen this frame acts at once.
        fsm.CurrentState.Act(zombie, this.gameObject);
    }

    private void MakeFSM()
    {
        fsm = new FSMSystem();
        fsm.AddState(new FSMAttackingState());
    }
}
