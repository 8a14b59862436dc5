/*
 * Shows the localized price of the chosen purchase each time the object is enabled, and treats an
 * empty price as missing price information.
 */
using UnityEngine;

public class JEStoreLocalizedPrice : MonoBehaviour {

	public JESniperStore.AllPurchases purchase;
	public UILabel label;
	public GameObject activeObject;
	public GameObject noInfoFoundObject;
	
	void OnEnable () {
		string localizedPrice = JESniperStoreController.GetLocalizedPrice (purchase);

		if(label != null) {
			label.text = localizedPrice;
		}


		if(activeObject != null) {
			// Exactly one of the two objects ends up active.
			activeObject.SetActive(localizedPrice != string.Empty);
			noInfoFoundObject.SetActive(localizedPrice == string.Empty);
		}
	}
}
