/*
 * Lets the player choose a new name. Showing the panel decides whether a rename token or premium
 * currency will pay and displays that cost, and confirming posts the name and that mode to
 * player/rename. On success the token count, currency and name are updated from the amounts the
 * server reports, not from the chosen mode.
 */
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RenameController : MonoBehaviour
{

	public static RenameController current;
	public GameObject mainPanel;
	public InputField newNameInputText;
	/// <summary>
	/// Set only by ShowPanel, so the panel must be shown before a name is sent.
	/// </summary>
	string nameChangeMode;


	public Text txtTitle;
	public Text txtCost;
	public Text txtConfirmButton;
	public Text txtCancelButton;
	public Text txtNewNamePlaceholder;

	/// <summary>
	/// Used both as the inventory item id and as the key for the item's price in the Item config.
	/// </summary>
	int RENAME_TOKEN_ITEM_ID = 700;

	void Awake()
	{
		current = this;
	}

	public void ShowPanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		ShowPanel();
	}

	void ShowPanel()
	{
		MainMenuController.current.ShowSubMenu(mainPanel);
		UpdateUITranslations();

		txtCost.text = LocalizationPackage.Language.Get("COST", "General") + ": ";
		int renameTokenAmount = GameState.me.GetItemAmount(RENAME_TOKEN_ITEM_ID);
		// Owned tokens take priority over currency. Example: with 2 tokens the cost line reads "1
		// x" plus the token name, then "x2".
		if (renameTokenAmount > 0)
		{
			nameChangeMode = "token";
			txtCost.text += "1 x " + LocalizationPackage.Language.Get("NAME_CHANGE_TOKEN", "General") + ". ";
			txtCost.text += LocalizationPackage.Language.Get("YOU_HAVE", "General") + ": x" + renameTokenAmount + ".";
		}
		else
		{
			nameChangeMode = "unobtainium";
			// Without a token, the price is read from the Item config entry for the same id.
			var cfgItem = GameState.configs["Item"] as System.Collections.Hashtable;
			var renameItem = cfgItem[RENAME_TOKEN_ITEM_ID] as Item;
			txtCost.text += string.Format("{0:n0}", renameItem.price) + " " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		}
	}

	public void SendNameChangeButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		SendNameChange();
	}

	void SendNameChange()
	{
		// Only an empty name is rejected here; any other check is left to the server.
		if (newNameInputText.text == string.Empty)
		{
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PLEASE_ENTER_VALID_NAME", "General"), MessageControllerNew.Type.Close);
			return;
		}

		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General"), MessageControllerNew.Type.NoClose);

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("name", newNameInputText.text);
		form.AddField("mode", nameChangeMode);
		ObservableExtensions.Subscribe(BgServer.CreatePost("player/rename", form), SendNameChangeResult, (ex) => BgServer.ErrorResponse(ex, "Error SendNameChange"));
	}


	void SendNameChangeResult(string result)
	{
		JSONNode arrResult = JSON.Parse(result);

		// Success requires Status to be the string "1"; the server's msg is preferred for the
		// error text.
		if (arrResult["Status"] == null || arrResult["Status"].Value != "1")
		{
			if (arrResult["msg"] != null) MessageControllerNew.ShowMessage("Error: " + arrResult["msg"].Value, MessageControllerNew.Type.Close);
			else MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
			return;
		}

		MainMenuController.current.CloseSubMenu();

		// Currency and token deductions are each applied when reported, so one reply can apply
		// both.
		if (arrResult["CurrencyCost"] != null)
		{
			int cost = arrResult["CurrencyCost"].AsInt;
			GameState.me.unobtanium -= cost;
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		}

		if (arrResult["TokenCost"] != null)
		{
			int itemcost = arrResult["TokenCost"].AsInt;
			// A zero or negative TokenCost removes nothing.
			if (itemcost > 0)
			{
				GameState.me.RemoveItemByItemId(RENAME_TOKEN_ITEM_ID, itemcost);
			}
		}

		if (arrResult["NewName"] != null)
		{
			GameState.me.name = arrResult["NewName"].Value;
			MainMenuController.current.UpdatePlayerName();
		}

		// AutoClose replaces the loading message shown while the request was pending.
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.AutoClose);
	}

	/// <summary>
	/// Exceptions while setting the labels are logged as warnings, so ShowPanel still goes on to
	/// fill the cost.
	/// </summary>
	public void UpdateUITranslations()
    {
        try
        {
			txtTitle.text = LocalizationPackage.Language.Get("ENTER_NEW_PLAYER_NAME", "General");
			txtConfirmButton.text = LocalizationPackage.Language.Get("CONFIRM", "General");
			txtCancelButton.text = LocalizationPackage.Language.Get("CANCEL", "General");
			txtNewNamePlaceholder.text = LocalizationPackage.Language.Get("NEW_NAME", "General") + "...";
		}
		catch(System.Exception e)
        {
			Debug.LogWarning(e);
        }
	}
}
