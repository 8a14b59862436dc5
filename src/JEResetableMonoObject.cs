using UnityEngine;

/// <summary>
/// A component whose state JERecyclePool resets when it hands its object out again.
/// </summary>
public class JEResetableMonoObject : MonoBehaviour
{
    public virtual void ResetMemory()
    {
    }
}
