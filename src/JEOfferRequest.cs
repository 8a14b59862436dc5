/*
 * On each enable, adds its offer to JEOfferManager.requestedOffers unless it is already there, so
 * an offer pick in JEOfferManager.Start skips the random roll for it.
 */
using System;
using System.Linq;
using UnityEngine;

public class JEOfferRequest : MonoBehaviour
{
	public JEOfferManager.Offers offer;

	private void OnEnable()
	{
		if (!JEOfferManager.requestedOffers.Contains(this.offer))
		{
			JEOfferManager.requestedOffers.Add(this.offer);
		}
	}
}
