/*
 * Turns presses on a HUD fire button into a per-frame isPushed flag and an isClicked flag, using
 * one of two input styles. Without touch input, mouse button 0 is mapped onto buttonClicked as a
 * press at the button's own screen position. In FPS mode a press also yields deltaMove, the drag
 * from where the press began, and the release sets isClicked. Otherwise the press places the
 * activation objects and dragging away fades the fadeTweens. Dragging all the way to the outer
 * limit cancels the press, and a release sets isClicked only if the drag stayed short of it.
 * CanFire gates both styles, and isClicked is only ever set to true here.
 */
using UnityEngine;

public class SniperFireController : MonoBehaviour
{
    public SniperScope sniperScope;

    public ButtonClicked buttonClicked;
    public GameObject[] activationObjects;
    public UITweener[] activationTweens;
    public SphereCollider collisionButton;
    public SphereCollider collisionLimit;
    public UITweener[] fadeTweens;

    public Vector2 deltaMove;

    public bool isPushed, isClicked;

    private bool firstTouch = true;

    private Vector2 untransformedPos;
    private Vector2 firstTouchPos;
    private float lastFactor;

    private bool isFPS;
    private bool canFire = true;
    private bool firstReload;

    private bool noAction;
    private bool hasBeenMoved;
    private bool fireActivated;

    /// <summary>
    /// Passing forced clears firstReload, so the next non-FPS frame with firing blocked skips the
    /// tween reset.
    /// </summary>
    public void CanFire(bool status, bool forced = false)
    {
        canFire = status;

        if (forced)
            firstReload = false;
    }

    private void Start()
    {
        // FPS mode is decided once, at Start, from whether the FPS movement singleton exists.
        if (FPSMovementController.Singleton != null)
            isFPS = true;
    }

    private void Update()
    {
        if (!SniperScope.instance.useTouch)
        {
            if (Input.GetMouseButtonDown(0))
            {
                buttonClicked.isPushed = true;
                buttonClicked.currentTouch = new UICamera.MouseOrTouch();
                // The press is recorded at the button's own screen point, so a mouse click counts
                // as a touch on the button's centre wherever the cursor is.
                buttonClicked.currentTouchPos = buttonClicked.currentTouch.pos = UICamera.currentCamera.WorldToScreenPoint(buttonClicked.gameObject.transform.position);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                buttonClicked.isPushed = false;
            }
        }

        if (isFPS)
        {
            if (buttonClicked.isPushed)
            {
                var ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);

                // GetPoint(0) is the ray's origin, so touchPoint is the press position in the UI
                // camera's world space.
                var touchPoint = ray.GetPoint(0/*kind of cheap solution*/);

                if (firstTouch)
                {
                    firstTouch = false;
                    firstTouchPos = touchPoint;
                    hasBeenMoved = false;
                }

                // deltaMove is measured from where this press began, not from the previous frame.
                deltaMove = new Vector2(touchPoint.x, touchPoint.y) - firstTouchPos;
                if (deltaMove.magnitude > 0.05f)
                    hasBeenMoved = true;
            }
            else
            {
                deltaMove = Vector2.zero;
                firstTouch = true;
            }

            if (canFire)
            {
                buttonClicked.transform.parent.gameObject.SetActive(true);
                if (buttonClicked.isPushed)
                {
                    isPushed = true;
                }
                else
                {
                    // A click is the release edge: pushed on the previous allowed frame and not
                    // pushed now.
                    if (isPushed)
                    {
                        isPushed = false;
                        isClicked = true;
                    }
                }
            }
            else
            {
                // While blocked, the button's parent is hidden and any press is cleared, so a held
                // press does not carry over into the next allowed frame.
                buttonClicked.transform.parent.gameObject.SetActive(false);
                buttonClicked.isClicked = false;
                buttonClicked.isPushed = false;
                deltaMove = Vector2.zero;
            }
        }
        else
        {
            if (!canFire)
            {
                // Because firstTouch is false, the first frame after firing is allowed again goes
                // through the release branch, which hides the collision and activation objects.
                firstTouch = false;
                buttonClicked.isClicked = false;
                buttonClicked.isPushed = false;
                buttonClicked.gameObject.SetActive(false);

                // firstReload is set on every allowed frame, so this reset runs once per blocked
                // period. It stops the activation tweens at their start and restarts the fade
                // tweens.
                if (firstReload)
                {
                    firstReload = false;
                    for (int a = 0; a < activationTweens.Length; ++a)
                    {
                        activationTweens[a].ResetToBeginning();
                        activationTweens[a].enabled = false;
                    }
                    for (int a = 0; a < fadeTweens.Length; ++a)
                    {
                        fadeTweens[a].ResetToBeginning();
                        fadeTweens[a].enabled = true;
                    }
                }
            }
            else
            {
                buttonClicked.gameObject.SetActive(true);
                if (buttonClicked == null)
                {
                    return;
                }

                firstReload = true;
                // This is the first frame of a press. Later frames of the same press take the
                // tracking branch.
                if (firstTouch && buttonClicked.isPushed)
                {
                    firstTouch = false;
                    isPushed = true;

                    var ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);

                    var touchPoint = ray.GetPoint(0/*kind of cheap solution*/);

                    firstTouchPos = touchPoint;
                    untransformedPos = buttonClicked.currentTouchPos;
                    lastFactor = 0;

                    // Turning each object off before turning it on again re-runs its disable and
                    // enable handlers, even if it was already active.
                    for (int a = 0; a < activationObjects.Length; ++a)
                    {
                        activationObjects[a].SetActive(false);
                    }
                    //set other objects in place

                    for (int a = 0; a < activationObjects.Length; ++a)
                    {
                        activationObjects[a].SetActive(true);
                        // Objects keep their own depth. With mouse input they also keep x and y,
                        // so only touch input moves them under the finger.
                        touchPoint.z = activationObjects[a].transform.position.z;
                        if (!SniperScope.instance.useTouch)
                        {
                            touchPoint.x = activationObjects[a].transform.position.x;
                            touchPoint.y = activationObjects[a].transform.position.y;
                        }
                        activationObjects[a].transform.position = touchPoint;
                    }

                    for (int a = 0; a < activationTweens.Length; ++a)
                    {
                        activationTweens[a].ResetToBeginning();
                        activationTweens[a].enabled = true;
                    }
                    for (int a = 0; a < fadeTweens.Length; ++a)
                    {
                        fadeTweens[a].ResetToBeginning();
                        fadeTweens[a].enabled = false;
                    }

                    // The two spheres are shown only during a press, and their radii set the drag
                    // range used below.
                    collisionButton.gameObject.SetActive(true);
                    collisionLimit.gameObject.SetActive(true);
                }
                else if (!firstTouch && buttonClicked.isPushed) //Track movement 
                {
                    var ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);

                    var touchPoint = ray.GetPoint(0/*kind of cheap solution*/);

                    // Worked example: the distance in screen units from the press start is
                    // compared with the collider radii. With button radius 50 and limit radius
                    // 150, restrictedDistance is 100, and a drag of 110 gives 60 / 100, a factor
                    // of 0.6.
                    float dragDistance = (Vector2.Distance(untransformedPos, buttonClicked.currentTouchPos) * 1.0f);
                    var restrictedDistance = collisionLimit.radius - collisionButton.radius;
                    dragDistance -= collisionButton.radius;
                    lastFactor = 0f;

                    if (dragDistance > 0)
                    {
                        var sampleFactor = dragDistance / restrictedDistance;
                        sampleFactor = Mathf.Min(sampleFactor, 1f);
                        lastFactor = sampleFactor;
                        var finalFactor = sampleFactor;
                        for (int a = 0; a < fadeTweens.Length; ++a)
                        {
                            // Each fade tween moves toward the drag factor by at most
                            // amountPerDelta times deltaTime per frame, so the visuals lag behind
                            // the finger.
                            var currentFactor = fadeTweens[a].tweenFactor;
                            if (currentFactor < sampleFactor)
                            {
                                currentFactor += fadeTweens[a].amountPerDelta * Time.deltaTime;
                                currentFactor = Mathf.Min(currentFactor, sampleFactor);
                            }
                            else
                            {
                                currentFactor -= fadeTweens[a].amountPerDelta * Time.deltaTime;
                                currentFactor = Mathf.Max(currentFactor, sampleFactor);
                            }

                            fadeTweens[a].Sample(currentFactor, false);
                            fadeTweens[a].tweenFactor = currentFactor;

                            //Get the lowest factor
                            if (finalFactor > currentFactor)
                                finalFactor = currentFactor;
                        }

                        // Only when every fade tween has reached 1 is the press cancelled. If the
                        // press stays cleared, the next frame takes the release branch with
                        // lastFactor at 1, so no click is raised.
                        if (finalFactor >= 1f)
                        {
                            buttonClicked.isPushed = false;
                        }
                    }
                    else
                    {
                        // Inside the button radius, the fades snap back to zero at once instead of
                        // easing.
                        for (int a = 0; a < fadeTweens.Length; ++a)
                        {
                            fadeTweens[a].Sample(0, false);
                            fadeTweens[a].tweenFactor = 0;
                        }
                    }
                }
                else if (!firstTouch) //Has been released
                {

                    isPushed = false;
                    collisionButton.gameObject.SetActive(false);
                    collisionLimit.gameObject.SetActive(false);
                    //Clicked this frame
                    if (lastFactor < 1f)
                        isClicked = true;

                    for (int a = 0; a < fadeTweens.Length; ++a)
                    {
                        fadeTweens[a].DisableStart();
                        fadeTweens[a].enabled = true;
                    }

                    for (int a = 0; a < activationObjects.Length; ++a)
                    {
                        activationObjects[a].SetActive(false);
                    }

                    firstTouch = true;
                    noAction = true;
                }
                else if (noAction)
                {
                    noAction = false;
                }
            }
        }
    }
}
