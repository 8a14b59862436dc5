using UnityEngine;

/// <summary>
/// What a skill places in the world: it fires onActivated when it appears and, after its active
/// duration, onFinished, and then goes back to its pool.
/// </summary>
public class JETDUnitSkillSpawnObject : MonoBehaviour
{
    public OnTriggerInteraction onActivated;
    public OnTriggerInteraction onExecuted;
    public OnTriggerInteraction onFinished;
    float timeLeft = -1f;

    void OnEnable()
    {
        timeLeft = -1f;
        onActivated.Trigger();
    }

    public void SetActiveDuration(float duration)
    {
        timeLeft = duration;
    }

    void Update()
    {
        if (timeLeft < 0f)
            return;
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0f)
        {
            onFinished.Trigger();
            gameObject.SetActive(false);
        }
    }
}
