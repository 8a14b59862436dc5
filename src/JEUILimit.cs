/*
 * Holds objectToLimit's world x in step with two border objects by moving it whenever a threshold
 * object reaches or passes its border. Offsets from each border are captured on enable, and again
 * when the UIRoot's manualHeight drifts by more than 0.01. Each LateUpdate checks the left side
 * first, then the right, and repeats the left check if the right one moved the object.
 */
using UnityEngine;

public class JEUILimit : MonoBehaviour
{

    public UIRoot recalculateIfRootChanged;
    public GameObject rightThresholdObject;
    public GameObject rightBorderObject;
    public GameObject leftThresholdObject;
    public GameObject leftBorderObject;
    public GameObject objectToLimit;
    float rightOffset;
    float leftOffset;
    float manualRoot;
    public Vector3 changedLocalPos;

    void Awake()
    {
        rightOffset = objectToLimit.transform.position.x - rightBorderObject.transform.position.x;
        leftOffset = objectToLimit.transform.position.x - leftBorderObject.transform.position.x;
    }

    void OnEnable()
    {
        // Each offset is objectToLimit's x minus that border's x, so an object at 5 with its right
        // border at 3 stores 2.
        rightOffset = objectToLimit.transform.position.x - rightBorderObject.transform.position.x;
        leftOffset = objectToLimit.transform.position.x - leftBorderObject.transform.position.x;
        if(recalculateIfRootChanged != null)
        {
            manualRoot = recalculateIfRootChanged.manualHeight;
        }
    }

    void LateUpdate()
    {
        if (recalculateIfRootChanged != null)
        {
            if(Mathf.Abs(recalculateIfRootChanged.manualHeight - manualRoot) > 0.01f)
            {
                // Calling OnEnable recaptures both offsets and stores the new height, so this
                // reruns only once per height change.
                OnEnable();
            }
        }
        if (!Check(leftThresholdObject, leftBorderObject, leftOffset, false))
        {
            if (Check(rightThresholdObject, rightBorderObject, rightOffset, true))
            {
                // Repeating the left check after a right shift means the left limit is applied
                // last when both sides trigger.
                Check(leftThresholdObject, leftBorderObject, leftOffset, false);
            }
        }
    }

    public bool Check(GameObject thresholdObject, GameObject borderObject, float offset, bool isLarger)
    {
        if (isLarger)
        {
            if (thresholdObject.transform.position.x >= borderObject.transform.position.x)
            {
                Vector3 tempPos = objectToLimit.transform.position;
                // The object moves by keeping its stored offset from the threshold's x; with an
                // offset of 2 and a threshold at 4, it moves to x 6.
                tempPos.x = offset + thresholdObject.transform.position.x;
                objectToLimit.transform.position = tempPos;
                changedLocalPos = objectToLimit.transform.localPosition;
                return true;
            }
        }
        else
        {
            if (thresholdObject.transform.position.x <= borderObject.transform.position.x)
            {
                Vector3 tempPos = objectToLimit.transform.position;
                tempPos.x = offset + thresholdObject.transform.position.x;
                objectToLimit.transform.position = tempPos;
                changedLocalPos = objectToLimit.transform.localPosition;
                return true;
            }
        }
        return false;
    }
}
