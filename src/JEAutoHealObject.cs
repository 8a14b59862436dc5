/*
 * Heals a HealthBase every frame while the system is not paused, until the object's ActionBase
 * reports death. It adds healPerFrame on each frame, plus a time-based amount that is applied only
 * once it exceeds one point.
 */
using UnityEngine;

public class JEAutoHealObject : MonoBehaviour
{
    public HealthBase objectHealthToHeal;
    public bool stopHealing = false;
    private float lastTime = 0;
    public float healPerFrame = 10;
    //хил в секунунду времени\  1 сек -  10 хп
    public float healPerTime = 10;
    public float timeSec = 1;


    void OnEnable()
    {
        stopHealing = false;

        ActionBase action;
        Globals.GetActionOnObject(gameObject, out action);

        if (action != null)
        {
            // Removing the handler first stops repeated enables from subscribing Died twice.
            action.OnDeathEvent -= Died;
            action.OnDeathEvent += Died;
        }
    }


    public void Died()
    {
        stopHealing = true;
    }



    void Update()
    {

        if (JEEnginePause.SystemPaused || stopHealing)
            return;


        if (objectHealthToHeal == null)
            return;

        objectHealthToHeal.AddHealth(healPerFrame);

        lastTime += Time.deltaTime;

        var healPerSecond = (healPerTime / timeSec);

        // With the defaults 10 / 1, about 0.1 s must pass before this exceeds 1 and is applied,
        // after which the timer restarts.
        var healThisTime = healPerSecond * lastTime;

        if (healThisTime > 1)
        {
            objectHealthToHeal.AddHealth(healThisTime);
            lastTime = 0;
        }


    }
}
