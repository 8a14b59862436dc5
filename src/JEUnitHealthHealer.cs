/*
 * Regenerates the connected health once no damage event has arrived for startToHealAfterLastDamage
 * seconds. It accumulates healthPerSecond over time and applies it in chunks above one point.
 */
using UnityEngine;

public class JEUnitHealthHealer : MonoBehaviour
{
    public HealthBase connectedHealth;
    public float startToHealAfterLastDamage = 5;
    public float healthPerSecond = 10;
    float accumulatedHealth = 0;
    float lastDamage = 0;


    void OnEnable()
    {
        // Starting at the delay means healing begins from the second frame after enabling, not
        // after a full wait.
        lastDamage = startToHealAfterLastDamage;
        connectedHealth.OnDamageEvent += OnDamage;
    }

    void OnDisable()
    {
        connectedHealth.OnDamageEvent -= OnDamage;
    }

    void OnDamage()
    {
        lastDamage = 0;
    }


    void Update()
    {
        if (lastDamage > startToHealAfterLastDamage)
        {
            accumulatedHealth += healthPerSecond * Time.deltaTime;

            if (accumulatedHealth > 1)
            {
                connectedHealth.AddHealth(accumulatedHealth);
                accumulatedHealth = 0;
            }
        }

        lastDamage += Time.deltaTime;
    }
}
