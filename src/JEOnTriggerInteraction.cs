/*
 * Serializable resettable component holding a list of JETrigger entries, each pairing a Unity
 * object with a float time; ResetMemory does nothing.
 */
using Assets.Scripts.System.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class JEOnTriggerInteraction : JEResetableMonoObject {
    [Serializable]
    public class JETrigger : UnityEngine.Object {
        public UnityEngine.Object triggerObject;
        public float time;
    }

    public List<JETrigger> activate = new List<JETrigger>();

    public override void ResetMemory() {

    }
}
