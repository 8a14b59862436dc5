using UnityEngine;

/// <summary>
/// Keeps its object at its target's position, after the target has moved in the frame.
/// </summary>
public class JEFollowTarget : MonoBehaviour
{
    public Transform target;

    void LateUpdate()
    {
        if (target != null)
            transform.position = target.position;
    }
}
