/*
 * Fills the details canvas in one of three ways: free text, an owned inventory entry, or a generic
 * catalog item, each loading its picture by coroutine. For inventory entries shown with a sell
 * callback it also drives selling: Sell asks for confirmation, DoSell posts the request, and
 * SaveResult applies the server reply to GameState.me and calls the callback with the sold id.
 * Closing goes through DetailsController.Hide, so the UI hidden on open comes back.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using System;
using UniRx;

public class DetailsControllerInstance : MonoBehaviour {
	public GameObject panel;
	public Button sellButton;
	public Text sellButtonText;
	public Text titleLabel;
	public Text textLabel;
	public RawImage textureSprite;

	/// <summary>
	/// Id of the entry last shown; Sell, DoSell and SaveResult all act on it, so it must still be
	/// in GameState.me.inventory when the button is pressed.
	/// </summary>
	private long inventoryId = 0;
	private SellCallBack sellCallBack = null;

	public void ShowDetails(string title, string details, string texture_path = "", Utils.TextureType type = Utils.TextureType.Equipment, bool showSellButton = false, long inventoryId = -1, SellCallBack sellCallBack = null) {
		if (!panel.gameObject.activeInHierarchy) {
			panel.gameObject.SetActive(true);
		}
		panel.SetActive (true);
		this.sellCallBack = sellCallBack;
		titleLabel.text = title;
		textLabel.text = details;
		this.inventoryId = inventoryId;
		StartCoroutine(Utils.SetTextureAssetBundle(texture_path, textureSprite, type));
		sellButton.gameObject.SetActive (false);    // sell button 기능은 사용하지 않는다.
	}	


	// 시멘틱: 선택된 부품 (Selected Part) 
	public void ShowInventoryDetails(long inventoryId, SellCallBack sellCallBack = null) {
		if (!panel.gameObject.activeInHierarchy) {
			panel.gameObject.SetActive(true);
		}
		panel.SetActive (true);

		this.sellCallBack = sellCallBack;

		// The id must already be present in GameState.me.inventory.
		PlayerInventory inventory = GameState.me.inventory[inventoryId];
		titleLabel.text = inventory.item.translatedName ();	
		this.inventoryId = inventoryId;

		string texture_path = string.Empty;
		Utils.TextureType type = Utils.TextureType.Equipment;
		// Crew use the full-size portrait, named with a "full_" prefix and loaded as a Crew
		// texture; everything else uses its icon as equipment.
		if (inventory.itemType == (int)Item.Type.Crew) {    // 부품이 승무원(Crew) 타입이면
			texture_path = "full_" + inventory.item.iconName;
			type = Utils.TextureType.Crew;
		} else {
			texture_path = inventory.item.iconName;
		}

		// Each nonzero stat becomes one "Name: value" line; values equal to the string "0" are
		// left out, so stats of 5 and 0 give a single line.
		Dictionary<string, string> stats = inventory.GetStats (0, 0, true);
		string statsStr = string.Empty;
		foreach (KeyValuePair<string, string> stat in stats) {
			if (stat.Value == "0")
				continue;   // if문이 false이면 문 안의 내용은 생략하고 continue한다. 부품의 스탯이 0이면 다음 루프로 continue한다.
			statsStr += Utils.translatedItemStatName(stat.Key) + ": " + stat.Value + "\n";
		}

		textLabel.text = statsStr;

		if (inventory.itemType == (int)Item.Type.Crew) {    // 승무원 타입이면
			Crew crew = inventory.item as Crew; 
			List<Skill> skills = crew.skills;

			if (skills.Count > 0) {
				textLabel.text += "\nSkill:";
				for (int i = 0; i < skills.Count; i++) {      // 스킬 갯수만큼
					Skill skill = skills [i];
					textLabel.text += "\n" + skill.translatedName() + ": ";    // 스킬의 이름을 스킬 이름별 ID로 Localization된 언어로 가져온다.
					textLabel.text += skill.translatedDescription();  // 스킬 설명도 이름처럼 Localization된 언어로 가져온다.

				}
			}
		}

		textLabel.text += "\n\n" + inventory.item.translatedDescription();    // Description을 Localization된 언어로 가져온다.

		StartCoroutine(Utils.SetTextureAssetBundle(texture_path, textureSprite, type));

		// The button appears only when a callback is given, labelled DISMISS for crew and SELL
		// otherwise; enabled is set again because DoSell disables it.
		if (sellCallBack == null) {
			sellButton.gameObject.SetActive (false);
		} else {
			sellButton.gameObject.SetActive (true);
			sellButton.enabled = true;
			if (inventory.itemType == (int)Item.Type.Crew) {
				sellButtonText.text = "Dismiss".ToUpper();
			} else {
				sellButtonText.text = "Sell".ToUpper();
			}
		}
	}

	public void ShowGenericItemDetails(Item item) {
		if (!panel.gameObject.activeInHierarchy) {
			panel.gameObject.SetActive(true);
		}
		panel.SetActive (true);
		titleLabel.text = item.translatedName ();

		string texture_path = string.Empty;
		Utils.TextureType type = Utils.TextureType.Equipment;
		if (item.type == (int)Item.Type.Crew) {
			texture_path = "full_" + item.iconName;
			type = Utils.TextureType.Crew;
		} else {
			texture_path = item.iconName;
		}

		// The text starts empty, so when there are skills it opens with a blank line before
		// "Skill:"; the description is wrapped in quotes.
		textLabel.text = string.Empty;

		List<Skill> skills = item.skills;    // skill list를 item에서 가져옴
		if (skills.Count > 0) {
			
			textLabel.text += "\nSkill:";
			for (int i = 0; i < skills.Count; i++) {
				Skill skill = skills[i];
				textLabel.text += "\n";
				textLabel.text += skill.translatedName() + ": ";
				textLabel.text += skill.translatedDescription();
			}
		}

		textLabel.text += "\n\n\"" + item.translatedDescription() + "\"";

		StartCoroutine(Utils.SetTextureAssetBundle(texture_path, textureSprite, type));

		sellButton.gameObject.SetActive (false);
	}

	public void HideButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back");
		Hide ();
	}

	public void Hide() {
		DetailsController.Hide ();
	}

	public void Sell() {
		string sellText = string.Empty;

		if (GameState.me.inventory [inventoryId].itemType == (int)Item.Type.Crew) {
			sellText = "Dismiss";
		} else {
			sellText = "Sell";
		}

		// DoSell runs only if the player confirms the dialog.
		MessageControllerNew.ShowMessage (sellText + " for " + GameState.me.inventory [inventoryId].GetSellPrice () + " credits?",
			MessageControllerNew.Type.Confirm, DoSell);
	}

	public void DoSell() {   // 선택한 인벤토리 부품을 판매하는 함수
		sellButton.enabled = false;
		// Hiding first restores the canvases hidden on open; the NoClose message stays up until
		// SaveResult hides it.
		Hide ();
		MessageControllerNew.ShowMessage (LocalizationPackage.Language.Get("PROCESSING") + "...", MessageControllerNew.Type.NoClose);
		WWWForm form = new WWWForm (); 
		form.AddField("token", GameState.token);
		form.AddField("inventoryId", inventoryId.ToString());

		BgServer.CreatePost("player/inventory/sell", form)
			.Subscribe(
				x => { SaveResult(x); },
				ex => { BgServer.ErrorResponse(ex); }
			);
	}
	
	private void SaveResult(string result) {
		JSONNode data = JSONNode.Parse (result);

		MessageControllerNew.Hide ();
		// The storage canvas is reactivated before the status check, so it comes back on failure
		// too.
		StorageController.current.mainCanvas.SetActive (true);

		if (data ["Status"] == null || data ["Status"].Value != "1") {
			MessageControllerNew.ShowMessage ("Error selling item. Error Code: " + result, MessageControllerNew.Type.Close);
			return;
		}

		string sellText = string.Empty;

		if (GameState.me.inventory [inventoryId].itemType == (int)Item.Type.Crew) {
			sellText = "Dismissed";
		} else {
			sellText = "Sold";
		}
		
		// The item type and price are read before Remove, since the entry is gone afterwards; the
		// message shows the local price, while credits add the server's Price when the reply has
		// one.
		MessageControllerNew.ShowMessage (sellText + " for " + GameState.me.inventory [inventoryId].GetSellPrice () + " credits.", MessageControllerNew.Type.AutoClose);
		GameState.me.inventory.Remove(inventoryId);

		if (data["Price"] != null) {
			GameState.me.credits += data["Price"].AsInt;
		}
		
		sellCallBack (inventoryId);
	}

	public void SellButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Sell ();
	}

	void Update() {
		// Escape closes the panel only while it is visible, with the same back sound as the close
		// button.
		if (Input.GetKeyUp (KeyCode.Escape) && panel.activeInHierarchy) {
			HideButtonClick();
		}
	}
}
