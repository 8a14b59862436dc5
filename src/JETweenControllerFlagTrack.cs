/*
 * Passes true to onChange when its GameObject is enabled and false when disabled, for
 * JETweenController to react.
 */
using System;
using UnityEngine;

public class JETweenControllerFlagTrack : MonoBehaviour
{
    public Action<bool> onChange;

    void OnEnable()
    {
        if (onChange != null)
        {
            onChange(true);
        }
    }

    void OnDisable()
    {
        if (onChange != null)
        {
            onChange(false);
        }
    }
}
