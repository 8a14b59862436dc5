/*
 * Each frame advances the attached ParticleSystem by the base deltaTime, including its children,
 * without restarting it.
 */
using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class TimeScaleIndependentParticleSystem:TimeScaleIndependentUpdate
{


    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        GetComponent<ParticleSystem>().Simulate(deltaTime,true,false);
    }

}
