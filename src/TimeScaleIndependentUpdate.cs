using UnityEngine;

/// <summary>
/// Gives its subclasses a deltaTime in real time, so they run on while the game is paused with
/// timeScale 0.
/// </summary>
public class TimeScaleIndependentUpdate : MonoBehaviour
{
    protected float deltaTime;

    protected virtual void Update()
    {
        deltaTime = Time.unscaledDeltaTime;
    }
}
