/*
 * Saves the local position at Start; ResetMemory restores it, or the zero vector if Start has not
 * run.
 */
using Assets.Scripts.System.Common;
using UnityEngine;

public class JEResetPosition : JEResetableMonoObject {

    Vector3 mLocalPosition;
    void Start() {
        mLocalPosition = this.gameObject.transform.localPosition;
    }

    public override void ResetMemory() {
        this.gameObject.transform.localPosition = mLocalPosition;
    }
}
