using UnityEngine;

/// <summary>
/// Holds no logic yet; attached objects do nothing.
/// </summary>
public class FSMPOIStateInput : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
