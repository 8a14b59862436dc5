/// <summary>
/// A state machine's owner, which its states ask to change state.
/// </summary>
public interface IFSMSystem
{
    void SetTransition(Transition t);

    void TransitionBack();
}
