/*
 * Fills in and shows a purchase popup that offers coins, cash or both. Awake caches labels and
 * buttons by child path. Show sets the texts and shows only the enabled options. It chains gamepad
 * navigation from Cancel down through cash and then coins, and passes the popup result to the
 * caller's callback unless that result is filtered out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseDialog : MonoBehaviour
{
	private PopupDialog popupDialog;
	private GameObject coinPurchaseObj;
	private GameObject cashPurchaseObj;
	private Text currentItemLabel;
	private Text currentCoinsText;
	private Text coinPurchaseText;
	private Text cashCostText;
	private Button coinPurchaseBtn;
	private Button cashPurchaseBtn;
	private Button backBtn;

	private void Awake()
	{
		popupDialog = GetComponent<PopupDialog>();

		Transform child = transform.Find("Dialog");
		currentItemLabel = child.Find("ItemName").GetComponent<Text>();

		coinPurchaseObj = child.Find("CoinPurchase").gameObject;
		coinPurchaseBtn = child.Find("CoinPurchase/Button").GetComponent<Button>();
		coinPurchaseText = child.Find("CoinPurchase/Button/Text").GetComponent<Text>();
		currentCoinsText = child.Find("CoinPurchase/YourCoins/Coins/Text").GetComponent<Text>();

		cashPurchaseObj = child.Find("CashPurchase").gameObject;
		cashCostText = child.Find("CashPurchase/Button/Text").GetComponent<Text>();
		coinPurchaseBtn = child.Find("CoinPurchase/Button").GetComponent<Button>();
		cashPurchaseBtn = child.Find("CashPurchase/Button").GetComponent<Button>();

		backBtn = child.Find("Cancel").GetComponent<Button>();
	}

	private void LinkButtons(Button b1, Button b2)
	{
		// Navigation is a struct, so each copy is edited and assigned back; b1 gets only its down
		// link and b2 only its up link.
		Navigation b1Nav = b1.navigation;
		b1Nav.mode = Navigation.Mode.Explicit;
		b1Nav.selectOnDown = b2;
		b1.navigation = b1Nav;

		Navigation b2Nav = b2.navigation;
		b2Nav.mode = Navigation.Mode.Explicit;
		b2Nav.selectOnUp = b1;
		b2.navigation = b2Nav;
	}

	public void Show(bool canUseCoins, bool canUseCash, int coinCost, string cashCost, string itemName, Action<int> onResult)
	{
		gameObject.SetActive(true);

		currentItemLabel.text = Translation.Format("coinsforcars.buy2", itemName);
		coinPurchaseObj.SetActive(canUseCoins);
		cashPurchaseObj.SetActive(canUseCash);

		// With neither option the dialog is activated, but the popup is never shown and onResult
		// is never called.
		if (!(canUseCash || canUseCoins))
		{
			return;
		}

		// The chain starts at Cancel, so gamepad focus moves down from Cancel to cash and then to
		// coins.
		Button lastButton = backBtn;

		if (canUseCash)
		{
			cashCostText.text = cashCost;

			LinkButtons(lastButton, cashPurchaseBtn);

			lastButton = cashPurchaseBtn;
		}

		if (canUseCoins)
		{
			int totalCoins = GameData.GetTotalCoinCount();

			currentCoinsText.text = totalCoins.ToString();
			// The balance must exceed the cost: 100 coins cannot buy a 100-coin item. An
			// unaffordable coin button stays visible but is left out of the navigation chain.
			coinPurchaseBtn.interactable = coinCost < totalCoins;
			coinPurchaseText.text = coinCost.ToString();

			if (coinCost < totalCoins)
			{
				LinkButtons(lastButton, coinPurchaseBtn);

				lastButton = coinPurchaseBtn;
			}
		}

		popupDialog.Show((int result) =>
		{
			// if the result is back or cancel
			if (result == 0 || (result == 2 && !canUseCash))
			{
				// return and do nothing
				return;
			}

			// Trigger callback
			if (onResult != null)
			{
				onResult(result);
			}
		});
	}
}
