using System;
using UnityEngine;

/// <summary>
/// The root of a scene loaded on top of another. When it starts it tells LastLoadedEvent; after
/// its first frame it tells UpdateHasRunEvent.
/// </summary>
public class JEAdditiveScene : MonoBehaviour
{
    public static event Action<JEAdditiveScene> LastLoadedEvent;

    public GameObject activeFlag;
    public OnTriggerInteraction runOnReady;
    public OnTriggerInteraction sceneActivated;
    public OnTriggerInteraction sceneDeactivated;

    public event Action<JEAdditiveScene> UpdateHasRunEvent;
    bool updated;

    void Start()
    {
        if (LastLoadedEvent != null)
            LastLoadedEvent(this);
    }

    void Update()
    {
        if (updated)
            return;
        updated = true;
        if (UpdateHasRunEvent != null)
            UpdateHasRunEvent(this);
    }
}
