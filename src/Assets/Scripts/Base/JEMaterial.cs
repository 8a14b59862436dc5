/*
 * Holds a surface's material type, its bullet-impact interaction and a list of effects tied to
 * damage types. SetState switches the effects for one damage type on or off. ResetStates turns
 * every effect off at once, whatever its type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Base
{
    public class JEMaterial : MonoBehaviour
    {
        public JEMaterialManager.MaterialType material;

        public OnTriggerInteraction onBulletImpact;

        public List<ActionEffect> effects;

        [global::System.Serializable]
        public class ActionEffect
        {
            public Globals.DamageType actionTrigger;

            public GameObject gameObjectToActivate;

            public OnTriggerInteraction onTrigger;
        }

        /// <summary>
        /// Every entry whose actionTrigger equals action is switched, so several entries may share
        /// one damage type; enabling fires Trigger, disabling calls ResetTrigger.
        /// </summary>
        public void SetState(Globals.DamageType action, bool enable)
        {
            if (effects == null) return;

            foreach (var effect in effects)
            {
                if (action != effect.actionTrigger) continue;
                effect.gameObjectToActivate.SetActive(enable);
                if (enable)
                    effect.onTrigger.Trigger();
                else
                    effect.onTrigger.ResetTrigger();
            }
        }

        public void ResetStates()
        {
            if (effects == null) return;

            foreach (var effect in effects)
            {
                effect.gameObjectToActivate.SetActive(false);
                effect.onTrigger.ResetTriggerInstant();
            }
        }
    }
}
