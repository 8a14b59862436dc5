using UnityEngine;

/// <summary>
/// This script locks the game camera to the location screen.
/// </summary>
public class JETDCameraLookAtLocation : MonoBehaviour
{
    /// <summary>
    /// Location attached to this script for the camera to look at
    /// </summary>
    public GameObject location;

    /// <summary>
    /// Select this if this position should be maintained
    /// </summary>
    public bool keep;

    /// <summary>
    /// Set when the menu was missing on enable, so Update retries once it exists.
    /// </summary>
    private bool failed;
    
    /// <summary>
    /// Moves the camera when clicked on and activated whilst active
    /// </summary>
    void OnEnable()
    {
        if (JEBuilderMenu.Active != null)
        {
            // Assumes location is assigned; a null location throws here.
            JEBuilderMenu.Active.rtsControls.SetZeroPosition(location.transform.position);
            // Zoom stays off while this is enabled so the view keeps the location framed.
            JEBuilderMenu.Active.rtsControls.AllowZoom = false;
            failed = false;
        }
        else
        {
            failed = true;
        }
    }

    /// <summary>
    /// sets mouse wheel zoom back on
    /// </summary>
    void OnDisable()
    {
        if (JEBuilderMenu.Active != null)
        {
            // Turns zoom back on even if another instance still wants it off.
            JEBuilderMenu.Active.rtsControls.AllowZoom = true;
        }
    }

    void Update()
    {
        if (JEBuilderMenu.Active != null)
        {
            // Keep reapplies every frame; otherwise this runs once after an earlier failure.
            if (keep || failed)
            {
                JEBuilderMenu.Active.rtsControls.SetZeroPosition(location.transform.position);
                JEBuilderMenu.Active.rtsControls.AllowZoom = false;
                failed = false;
            }
        }
    }
}
