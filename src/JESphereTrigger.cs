using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sphere that a bullet passing close by sets off, such as a bird flock taking flight: a hit
/// within its radius fires onBulletHit. The active ones are checked for each hit.
/// </summary>
public class JESphereTrigger : MonoBehaviour
{
    static readonly List<JESphereTrigger> active = new List<JESphereTrigger>();

    public float radius = 5f;
    public OnTriggerInteraction onBulletHit;

    void OnEnable()
    {
        active.Add(this);
    }

    void OnDisable()
    {
        active.Remove(this);
    }

    public static void CheckBulletHit(Vector3 position)
    {
        foreach (JESphereTrigger sphere in active.ToArray())
            if (Vector3.Distance(sphere.transform.position, position) <= sphere.radius)
                sphere.onBulletHit.Trigger();
    }
}
