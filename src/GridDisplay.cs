using UnityEngine;

/// <summary>
/// Shows the grid while building; gridTarget is what the camera follows meanwhile.
/// </summary>
public class GridDisplay : MonoBehaviour
{
    public Transform gridTarget;
}
