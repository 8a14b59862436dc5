// Stand-in for the NGUI-style touch joystick: deltaMove is how far the stick is pushed, which the
// host sets; ResetPosition lets it go back to the centre.
using UnityEngine;

public class UIJoystick : MonoBehaviour
{
    public Vector2 deltaMove;

    public void ResetPosition()
    {
        deltaMove = Vector2.zero;
    }
}
