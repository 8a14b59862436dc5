using UnityEngine;

/// <summary>
/// This is here to set the active camera number in a static class so the correct
/// mouse look can be established when multiple cameras are in use
/// </summary>
public class JESwitchCamera : MonoBehaviour
{

    /// <summary>
    /// This is a cached option for the current game camera mostly used
    /// with mouselooking via raycasting
    /// </summary>
    public static Camera activeGameCamera = null;

    void OnEnable()
    {
        Camera current = gameObject.GetComponent<Camera>();
        if (current != null)
        {
            // A camera on this object becomes the one mouse look raycasts from.
            activeGameCamera = current;
        }
        else
        {
            // With no camera here, falls back to the main camera, which may be null.
            activeGameCamera = Camera.main;
        }
    }

    void OnDisable()
    {
        Camera current = gameObject.GetComponent<Camera>();
        if (current != null && activeGameCamera == current)
        {
            // Reverts to the main camera only while this camera is still the active one.
            activeGameCamera = Camera.main;
        }
    }

}
