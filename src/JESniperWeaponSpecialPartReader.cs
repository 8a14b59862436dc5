/*
 * Watches one special part, fetched by tag from the container manager, and turns changes in its
 * state into trigger calls. Each frame it fires selected or deselected when the part's next-level
 * flag changes, then picks a status in priority order: bought, displayed, else inactive,
 * triggering only on status change.
 */
using UnityEngine;

public class JESniperWeaponSpecialPartReader : MonoBehaviour
{

    #region ENUMERATIONS
    /// <summary>
    /// none is the starting value, so the first Update always fires one status trigger.
    /// </summary>
    public enum status { none, active, activeWithEffect, inactive }
    #endregion

    #region Public Members 

    [Header("Special part id")]
    public JETag.JETagSimple specialPart;
    public int nbr;

    #region Declenchement
    public OnTriggerInteraction active;
    public OnTriggerInteraction activateWithEffect;
    public OnTriggerInteraction inactive;
    public OnTriggerInteraction partSelected;
    public OnTriggerInteraction partDeselected;
    #endregion

    [Header("Debug only")]
    public JESniperWeaponSpecialPart foundPart;
    #endregion

    #region Private Members
    status currentStatus;
    [System.NonSerialized] bool showsNextLevel;
    #endregion

    void OnEnable()
    {
        currentStatus = status.none;
        // Resetting to none replays the current status trigger after re-enabling.
        foundPart = JESniperWeaponContainerManager.GetSpecialPart(specialPart);
    }

    void Update()
    {

        if (foundPart == null)
        {
            // Retries the lookup each frame while no part is found.
            OnEnable();
        }

        if (foundPart != null)
        {
            // showsNextLevel starts false, so an initially false flag fires no deselected trigger.
            if (foundPart.DisplayNextLevel != showsNextLevel)
            {
                if (foundPart.DisplayNextLevel)
                {
                    partSelected.Trigger();
                }
                else
                {
                    partDeselected.Trigger();
                }

                showsNextLevel = foundPart.DisplayNextLevel;
            }

            // Bought wins: a bought and displayed part fires active, not activateWithEffect.
            if (foundPart.isBoughtPart(nbr))
            {
                if (currentStatus != status.active)
                {
                    active.Trigger();
                    currentStatus = status.active;
                }
            }

            else if (foundPart.DisplayPart(nbr))
            {
                if (currentStatus != status.activeWithEffect)
                {
                    activateWithEffect.Trigger();
                    currentStatus = status.activeWithEffect;
                }

            }

            else
            {
                if (currentStatus != status.inactive)
                {
                    inactive.Trigger();
                    currentStatus = status.inactive;
                }

            }

        }

    }
}
