using System;
using UnityEngine;

/// <summary>
/// The statistics screen; its Group names a kind of death (a None field matches any).
/// </summary>
public class JEGUIStatisticsScreen : MonoBehaviour
{
    [Serializable]
    public class Group
    {
        public Globals.TargetType TargetType;
        public Globals.TargetExactType TargetExactType;
        public Globals.DamageType DeathType;
    }
}
