/*
 * Clones a healthbar prefab under the UI camera that renders its layer, and keeps the bar attached
 * to that camera when the game camera changes. CreateHealthbar instantiates this GameObject,
 * parents it under the camera and gives it a depth from HealthBarOffset. It then points the
 * clone's UnitHUD at a target. HealthBarOffset advances a static counter shared by every bar, so
 * bars created in sequence get staggered depths. ValidateCamera compares
 * JESwitchCamera.activeGameCamera with mGameCam and re-parents the bar when they differ.
 */
using Assets.Scripts.System.Security;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A healthbar that can be used in 3D _projectSpecific so you can create healthbars displaing in a 2D view
/// </summary>
public class HealthbarObjectSlider : UnitHUD
{
    [UsedImplicitlyAttribute] public bool useScaling;
    [UsedImplicitlyAttribute] public bool useFOVScaling;
    [UsedImplicitlyAttribute] public GameObject objectSlider;
    [UsedImplicitlyAttribute] public AnimationCurve scaleCurve = new AnimationCurve();
    [UsedImplicitlyAttribute] public AnimationCurve scaleFov = new AnimationCurve();
    [HideInInspector] public Vector3 setupScale;
    [HideInInspector] public UICamera cameraConnection;

    [Range(0, 10)] [UsedImplicitlyAttribute] public int sortQueue;

    /// <summary>
    /// Counter shared by all healthbars, cycling from 1 to 20. HealthBarOffset advances it on each
    /// call.
    /// </summary>
    public static int _healthBarNbr;

    /// <summary>
    /// Returns a depth sort value for healthbar positions. 
    /// These are used to ensure a great fadeout when healthbars gets rendered exactly on the same depth value
    /// </summary>
    /// <param name="sortQueue"></param>
    /// <returns></returns>
    public static float HealthBarOffset(int sortQueue)
    {
        _healthBarNbr++;
        if (_healthBarNbr > 20)
        {
            _healthBarNbr = 1;
        }

        // Each sortQueue step moves the value by 100 and each counter step by 5, so a queue's 20
        // slots span 95 and never overlap the next queue. For example, sortQueue 0 gives 500 down
        // to 405, and sortQueue 1 gives 400 down to 305.
        return 1000 - sortQueue*100 - (_healthBarNbr - 1)*5 - 500;
    }


    /// <summary>
    /// Returns the clone's HealthbarObjectSlider. It returns null, with a warning, when no UI
    /// camera renders this object's layer. The clone follows targetLocation, or this object's
    /// transform when none is given.
    /// </summary>
    public HealthbarObjectSlider CreateHealthbar(GameObject targetLocation)
    {
        if (gameObject != null)
        {
            var cam = UICamera.FindCameraForLayer(gameObject.layer);
            cameraConnection = cam;
            if (cam != null)
            {
                var anchorObject = cam.gameObject;
                var anchor = anchorObject.GetComponent<UIAnchor>();
                if (anchor != null)
                {
                    anchorObject = anchor.gameObject;
                }

                var clone = (GameObject)Instantiate(gameObject);
                var cloneTransform = clone.transform;
                cloneTransform.parent = anchorObject.transform;
                cloneTransform.localPosition = Vector3.zero;
                cloneTransform.localRotation = Quaternion.identity;
                cloneTransform.localScale = Vector3.one;

                // The depth is negated onto z and also stored in depthSortValue.
                var localPos = new Vector3(0, 0, -HealthBarOffset(sortQueue));

                cloneTransform.localPosition = localPos;

                var sliderScript = clone.GetComponent<UnitHUD>();
                sliderScript.depthSortValue = localPos.z;

                if (sliderScript != null)
                {
                    if (targetLocation != null)
                    {
                        sliderScript.target = targetLocation.transform;
                    }
                    else
                    {
                        sliderScript.target = this.transform;
                    }
                }

                return clone.GetComponent<HealthbarObjectSlider>();
            }
            else
            {
                Debug.LogWarning("No camera found for layer " + LayerMask.LayerToName(gameObject.layer), gameObject);
            }
        }

        return null;
    }

    //Quickfix to support multiple game camera setups
    public void ValidateCamera()
    {
        if (JESwitchCamera.activeGameCamera != null)
        {
            if (JESwitchCamera.activeGameCamera != mGameCam)
            {
                // Without a UI camera for the layer the change waits, and is tried again next call.
                var cam = UICamera.FindCameraForLayer(gameObject.layer);
                if (cam == null)
                    return;
                ReConnectCamera();
                mGameCam = JESwitchCamera.activeGameCamera;

                var anchorObject = cam.gameObject;
                var anchor = anchorObject.GetComponent<UIAnchor>();
                if (anchor != null)
                {
                    anchorObject = anchor.gameObject;
                }

                var barTransform = gameObject.transform;
                barTransform.parent = anchorObject.transform;
                // Re-parenting resets the local position to zero, which replaces the z depth given
                // at creation.
                barTransform.localPosition = Vector3.zero;
                barTransform.localRotation = Quaternion.identity;
                barTransform.localScale = Vector3.one;
            }
        }
    }
}
