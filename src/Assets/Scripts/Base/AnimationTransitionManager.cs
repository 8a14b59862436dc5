using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Base
{
    /// <summary>
    /// A unit's animation states by transition, and the one it is in: moving to a transition
    /// plays its state at full weight and stops the others. A new clip for the transition it is in
    /// plays at once.
    /// </summary>
    public class AnimationTransitionManager
    {
        readonly Dictionary<AnimationTransition.Transitions, AnimationTransition> transitions = new Dictionary<AnimationTransition.Transitions, AnimationTransition>();

        public AnimationTransition.Transitions Current { get; private set; }

        /// <summary>Adds the transition; replace lets it take the place of one of the same kind.</summary>
        public void AddTransition(AnimationTransition transition, bool replace)
        {
            if (replace || !transitions.ContainsKey(transition.transition))
                transitions[transition.transition] = transition;
        }

        public void ChangeTransitionClip(AnimationTransition.Transitions state, AnimationState clip)
        {
            AnimationTransition t;
            if (transitions.TryGetValue(state, out t))
                t.state = clip;
            else
                transitions[state] = new AnimationTransition(state, clip, 0f, 0.1f);
            if (state == Current)
                TransitionToState(state, true, false);
        }

        public void TransitionToState(AnimationTransition.Transitions state)
        {
            TransitionToState(state, false, false);
        }

        /// <summary>force moves to the state even when already in it, restarting it from its start when restart is set too.</summary>
        public void TransitionToState(AnimationTransition.Transitions state, bool force, bool restart)
        {
            if (Current == state && !force)
                return;
            Current = state;
            foreach (AnimationTransition t in transitions.Values)
            {
                if (t.state == null)
                    continue;
                bool on = t.transition == state;
                t.state.enabled = on;
                t.state.weight = on ? 1f : 0f;
                if (on && restart)
                    t.state.normalizedTime = 0f;
            }
        }
    }
}
