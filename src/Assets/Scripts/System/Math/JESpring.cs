/*
 * Moves a position toward desiredPosition like a damped spring. Update computes the force from
 * displacement and stored velocity and divides it by Mass. It integrates the velocity over a delta
 * time that is optionally unscaled and clamped, then adds that velocity to the position it was
 * given. AddVelocity injects impulses, and ResetData zeroes the velocity. Velocity persists
 * between calls, so one instance should drive one position, once per frame.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.System.Math
{
    [Serializable]
    public class JESpring
    {
        [HideInInspector]
        public Vector3 desiredPosition;

        public bool unscaledTime = false; //Just purpose of this is to make this spring not influenced by gamespeed. (useful for UI)

        /// <summary>
        /// Zero or less disables the cap; otherwise Update scales velocity down to this magnitude,
        /// keeping its direction.
        /// </summary>
        public float maxVelocity = 0;

        public bool enabled = true;

        /// <summary>
        /// Carried between Update calls; Vector2.zero converts to a Vector3 with z = 0.
        /// </summary>
        Vector3 cameraVelocity = Vector2.zero;

        public float scaledTime = 1f;

        public bool useDeltaTimeLimiter = true;

        public float Stiffness = 40; //spring stiffness (tension) coefficient 

        public float Damping = 400; //resistance/damping coefficient

        public float Mass = 100;//mass of the object (gets funky at values that are too low/high)



        /// <summary>
        /// The parameter hides the field: the default -1 means no cap here, whatever maxVelocity is
        /// set on the spring.
        /// </summary>
        public void AddVelocity(Vector3 velocityChange, float maxVelocity = -1)
        {
            cameraVelocity += velocityChange;
            if (maxVelocity > 0)
            {
                if (cameraVelocity.magnitude > maxVelocity)
                    cameraVelocity *= maxVelocity / cameraVelocity.magnitude;
            }
        }

        public void ResetData()
        {
            cameraVelocity = Vector2.zero;
        }

        public Vector3 Update(Vector3 posToUpdate)
        {
            // While paused, the position is returned unchanged and the stored velocity is kept for
            // the resume.
            if (JEEnginePause.SystemPaused)
                return posToUpdate;

            //usual convention when everything is 1D is x stands for displacement, "v" stands for velocity
            Vector3 x = posToUpdate - desiredPosition; //I often call displacement as "delta", so you may want to rename this to "delta" or "change"
            Vector3 springF = -Stiffness * x - Damping * cameraVelocity; //this is Hooke's law
            Vector3 a = springF / Mass; //this is Newton's Second Law

            float deltaTime = Time.deltaTime;

            if (unscaledTime)
            {
                deltaTime = Time.unscaledDeltaTime * scaledTime;
            }

            // At 10 fps a delta of 0.1 becomes 0.03, which keeps a long frame from overshooting
            // the spring.
            if (useDeltaTimeLimiter && deltaTime > 0.03f)
            {
                deltaTime = 0.03f;
            }

            cameraVelocity += a * deltaTime; //integrating over time for velocity

            if (maxVelocity > 0)
            {
                if (cameraVelocity.magnitude > maxVelocity)
                    cameraVelocity *= maxVelocity / cameraVelocity.magnitude;
            }

            // The velocity is added as it stands, not multiplied by deltaTime, so each call moves
            // the position by the full velocity.
            posToUpdate += cameraVelocity;

            return posToUpdate;
        }
    }
}
