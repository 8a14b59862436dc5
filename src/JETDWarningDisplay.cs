using UnityEngine;

/// <summary>
/// The sign shown over a lane's start before a wave comes along it.
/// </summary>
public class JETDWarningDisplay : MonoBehaviour
{
}
