/*
 * Runs the purchase dialog: a buy button selects its item and shows the waiting dialog. With a
 * debug option set, a countdown then swaps waiting for the success or failure dialog for that
 * item. Closing either result dialog closes this one.
 */
using System.Collections.Generic;

using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class JEPurchaseDialog:JEModalDialog
{
    public enum debugoptions
    {
        notActive,
        purchaseSuccess,
        purchaseFailed

    }


    public debugoptions options;

    public float delayTime;
    /// <summary>
    /// Seconds left before the simulated result is shown; zero or less means no countdown.
    /// </summary>
    private float cDelay;

    public JEPurchaseNotificationDialog waiting;
    public JEPurchaseNotificationDialog success;



    public JEPurchaseNotificationDialog failure;

    public List<JEPurchaseItem> items;
    private JEPurchaseItem activeItem;

    // Use this for initialization
    void Start()
    {
        success.closeEvent += SuccessStatus;
        failure.closeEvent += FailureStatus;

        foreach (JEPurchaseItem item in items)
        {
            item.buy.OnFullButtonClick += BuyClicked;
        }
    }

    void SuccessStatus(JEModalDialog sender)
    {
        Close();
    }

    void FailureStatus(JEModalDialog sender)
    {
        Close();
    }

    void BuyClicked(ButtonClicked sender, bool Clicked)
    {
        foreach (JEPurchaseItem item in items)
        {
            // Matches the clicked button to its item, because every buy button shares this
            // handler.
            if (item.buy == sender)
            {
                activeItem = item;
                waiting.gameObject.SetActive(true);
                // When options is notActive no countdown starts here, and the waiting dialog stays
                // open.
                if (options != debugoptions.notActive)
                {
                    cDelay = delayTime;
                }
                return;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (cDelay > 0)
        {
            cDelay -= Time.deltaTime;

            // Fires once, on the frame the countdown goes below zero, so the result dialog opens
            // only once per purchase.
            if (cDelay < 0)
            {
                waiting.Close();
                if (options == debugoptions.purchaseFailed)
                {
                    failure.SetPurchaseItem(activeItem);
                    failure.gameObject.SetActive(true);
                }
                else
                {
                    success.SetPurchaseItem(activeItem);
                    success.gameObject.SetActive(true);
                }
            }
        }
    }
}
