/*
 * Plays a legacy Animation state by hand, setting its normalized time from the deltaTime supplied
 * by TimeScaleIndependentUpdate. Play resets the clock and enables the state. Update advances it
 * and, at the end, restarts looping states or calls the completion handler once.
 */
using System;

using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class TimeScaleIndependentAnimation:TimeScaleIndependentUpdate
{


    public bool playOnStart;
    public string playOnStartStateName;
    AnimationState currentState;
    System.Action currentCompletionHandler;
    float elapsedTime;
    bool playing;

    // Use this for initialization
    void Start()
    {
        if (playOnStart)
            Play(playOnStartStateName);
    }

    // Update is called once per frame
    protected override void Update()
    {
        // Runs first so that deltaTime is set for this frame.
        base.Update();
        if (!playing)
            return;

        elapsedTime += deltaTime;
        // Example: length 2 and elapsed 0.5 give 0.25.
        currentState.normalizedTime = elapsedTime / currentState.length;

        if (elapsedTime >= currentState.length)
        {
            playing = false;
            // Restarting through Play clears the completion handler, so a looping state never
            // calls it.
            if (currentState.wrapMode == WrapMode.Loop)
                Play(currentState.name);
            else if (currentCompletionHandler != null)
                currentCompletionHandler();
        }
    }

    public void Play(string stateName, System.Action completionHandler = null)
    {
        elapsedTime = 0;
        currentState = GetComponent<Animation>()[stateName];
        currentState.normalizedTime = 0;
        currentState.enabled = true;
        // Full weight lets this state dominate any other active states on the same Animation.
        currentState.weight = 1;
        currentCompletionHandler = completionHandler;
        playing = true;
    }
}
