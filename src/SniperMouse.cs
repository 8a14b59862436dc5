using UnityEngine;

/// <summary>
/// The sniper's aim: the pointer's movement (or the touch joystick's) turns the camera, scaled by
/// the sensitivity; recoil and added rotation push it. FrameDelta is this frame's turn. The last
/// one awake is the Singleton.
/// </summary>
public class SniperMouse : MonoBehaviour
{
    public static SniperMouse Singleton;
    public static UIJoystick touchController;
    public static bool useTouch;

    public float sensitivty = 4f;
    public Vector3 FrameDelta;
    Vector3 lastMouse;
    Vector2 pending;

    void Awake()
    {
        Singleton = this;
        lastMouse = Input.mousePosition;
    }

    /// <summary>Turns the aim by the angles, as the weapon's sway does.</summary>
    public static void AddRotation(float x, float y)
    {
        if (Singleton != null)
            Singleton.pending += new Vector2(x, y);
    }

    /// <summary>Kicks the aim up by x and sideways by y.</summary>
    public static void Recoil(float x, float y)
    {
        AddRotation(y, x);
    }

    /// <summary>The angle held within min and max; clamped tells whether it had to be.</summary>
    public static float ClampAngle(float angle, float min, float max, out bool clamped)
    {
        float result = Mathf.Clamp(angle, min, max);
        clamped = result != angle;
        return result;
    }

    void Update()
    {
        Vector2 move = useTouch && touchController != null ? touchController.deltaMove : (Vector2)(Input.mousePosition - lastMouse) * 0.1f;
        lastMouse = Input.mousePosition;
        FrameDelta = new Vector3(move.x, move.y, 0f) * sensitivty * Time.deltaTime + new Vector3(pending.x, pending.y, 0f);
        pending = Vector2.zero;
        transform.rotation = transform.rotation * Quaternion.Euler(-FrameDelta.y, FrameDelta.x, 0f);
    }
}
