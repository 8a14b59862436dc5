// Stand-in for the community finite-state-machine framework (FSMState, FSMSystem, StateID,
// Transition): a system holds states by id and runs the current one; a transition leads where the
// current state maps it, and a state without that transition stays.
using System.Collections.Generic;
using UnityEngine;

public enum StateID
{
    NullStateID,
    Attacking,
}

public enum Transition
{
    NullTransition,
}

public abstract class FSMState
{
    protected StateID stateID;
    protected readonly Dictionary<Transition, StateID> map = new Dictionary<Transition, StateID>();

    public StateID ID { get { return stateID; } }

    public abstract void Reason(GameObject player, GameObject npc);

    public abstract void Act(GameObject player, GameObject npc);

    internal StateID GetOutputState(Transition trans)
    {
        StateID id;
        return map.TryGetValue(trans, out id) ? id : StateID.NullStateID;
    }
}

public class FSMSystem
{
    readonly List<FSMState> states = new List<FSMState>();

    /// <summary>The state running now: the first one added until a transition changes it.</summary>
    public FSMState CurrentState { get; private set; }

    public void AddState(FSMState state)
    {
        states.Add(state);
        if (CurrentState == null)
            CurrentState = state;
    }

    public void PerformTransition(Transition trans)
    {
        StateID id = CurrentState.GetOutputState(trans);
        FSMState next = states.Find(s => s.ID == id);
        if (next != null)
            CurrentState = next;
    }
}
