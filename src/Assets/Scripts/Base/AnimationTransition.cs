using UnityEngine;

namespace Assets.Scripts.Base
{
    /// <summary>
    /// An animation state a unit plays for a kind of transition, for a duration (0 for as long as
    /// the transition lasts) with a fade.
    /// </summary>
    public class AnimationTransition
    {
        public enum Transitions
        {
            Idle,
            Walking,
            WeaponSwitch,
            FleeStart,
        }

        public Transitions transition;
        public AnimationState state;
        public float duration;
        public float fade;

        public AnimationTransition(Transitions transition, AnimationState state, float duration, float fade)
        {
            this.transition = transition;
            this.state = state;
            this.duration = duration;
            this.fade = fade;
        }
    }
}
