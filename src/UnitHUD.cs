using UnityEngine;

/// <summary>
/// A HUD piece that hangs over its target: each frame it takes the target's screen position under
/// the game camera, in the UI's pixel space centred on the screen, at its depth sort value.
/// </summary>
public class UnitHUD : MonoBehaviour
{
    public Transform target;
    public float depthSortValue;
    protected Camera mGameCam;

    protected virtual void Awake()
    {
        ReConnectCamera();
    }

    /// <summary>Follows the camera the game looks through now.</summary>
    protected void ReConnectCamera()
    {
        mGameCam = JESwitchCamera.activeGameCamera != null ? JESwitchCamera.activeGameCamera : Camera.main;
    }

    protected virtual void LateUpdate()
    {
        if (target == null || mGameCam == null)
            return;
        Vector3 screen = mGameCam.WorldToScreenPoint(target.position);
        transform.localPosition = new Vector3(screen.x - Screen.width * 0.5f, screen.y - Screen.height * 0.5f, depthSortValue);
    }
}
