/*
 * Configures the Calbevia singleton with display mode, version, callbacks, locale and the player's
 * id and name, then opens it. Its login callback copies the portal token and user details into
 * GameState and, when an AccountsLinkCtrl is present, starts the server link. Purchase and
 * promo-code callbacks add the granted amount to the player's local currency and refresh the
 * resources panel.
 */
using UnityEngine;

/// <summary>
/// Opens the Calbevia portal and handles its login, purchase and promo code callbacks.
/// </summary>
public class ClickCalbeviaLink : MonoBehaviour {

	public void OnClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_menu_select", false);

		LoginToCalbevia();
	}

	void LoginToCalbevia()
	{
		// A saved non-empty token is handed to Calbevia before Init; otherwise Calbevia's token is
		// left as it was.
		if (GameState.calbeviaToken != null && GameState.calbeviaToken != string.Empty)
			Calbevia.Instance.token = GameState.calbeviaToken;
		
		Calbevia.Instance.Init(GnDisplayMode.Landscape, Constants.PackageVersion.ToString());
		Calbevia.Instance.calbeviaCanvas.SetActive(true);

        // The callbacks are reassigned on every click, so each opening replaces the earlier
        // handlers; the three set to null have no handler.
        Calbevia.Instance.OnLoginFunc = OnCalbeviaLogin;
        Calbevia.Instance.OnRetrieveServerData = OnCalbeviaRetrieveServerData;
        Calbevia.Instance.OnClaimRewardFunc = null;
        Calbevia.Instance.OnPurchaseFunc = OnCalbeviaPurchaseCall;
        Calbevia.Instance.OnCalbeviaFBLoginFunc = OnCalbeviaFBLogin;
        Calbevia.Instance.OnClaimPromoCodeFunc = OnCalbeviaClaimPromoCodeCall;
        Calbevia.Instance.OnUserNotFoundErrorFunc = null;
        Calbevia.Instance.OnNotifyCountUpdateFunc = null;
		System.Collections.Generic.List<int> redeemableReward = new System.Collections.Generic.List<int>();
		redeemableReward.Add(4);
		Calbevia.Instance.SetRedeemableReward(redeemableReward);
		Calbevia.Instance.UpdateLocale(GameState.selectedCalbeviaLangId);
		Calbevia.Instance.gameUserId = GameState.me.id.ToString();
		Calbevia.Instance.gameUserName = GameState.me.name;
		Calbevia.Instance.Open();
    }

	void OnCalbeviaLogin()
	{
        // Without a token the panel is left open and nothing is stored or linked, because Close is
        // only reached further down.
        if (Calbevia.Instance.token == null
            || Calbevia.Instance.token == string.Empty)
        {
            MessageControllerNew.ShowMessage("Error accessing Calbevia server.\nPlease try again later.", MessageControllerNew.Type.Close);
            return;
        }
		
        

        GameState.calbeviaToken = Calbevia.Instance.token;
		// A new portal record replaces any earlier one on each login.
		GameState.mePortalCalbevia = new PlayerPortal();
		GameState.mePortalCalbevia.platform = "GB";
		GameState.mePortalCalbevia.platformToken = Calbevia.Instance.token;

		// A null user is treated as a guest: platformId gets a fixed non-empty value and name and
		// email are blank.
		if (Calbevia.Instance.user == null)
		{
			// Guest Calbevia account
			GameState.mePortalCalbevia.platformId = "NotNull";
			GameState.mePortalCalbevia.name = string.Empty;
			GameState.mePortalCalbevia.email = string.Empty;
			GameState.mePortalCalbevia.isVerified = 0;
		}
		else
		{
			GameState.mePortalCalbevia.platformId = Calbevia.Instance.user.id + string.Empty;
			GameState.mePortalCalbevia.name = Calbevia.Instance.user.name;
			GameState.mePortalCalbevia.email = Calbevia.Instance.user.email;
			GameState.mePortalCalbevia.isVerified = !Calbevia.Instance.user.emailVerified ? 0 : 1;
		}

		// The Facebook token is stored before linking so LinkToCalbevia can include it in its
		// request.
		if (Calbevia.Instance.facebookToken != null && Calbevia.Instance.facebookToken != string.Empty)
		{
			// Set FB Token with Calbevia's information
			GameState.fbtoken = Calbevia.Instance.facebookToken;
			PlayerPrefs.SetString("fbtoken", GameState.fbtoken);
		}

		// Unity's null check skips linking when no AccountsLinkCtrl exists, leaving the token only
		// in GameState.
		if (AccountsLinkCtrl.current)
		{
			AccountsLinkCtrl.current.LinkToCalbevia();
		}

		Calbevia.Instance.Close();
    }

    void OnCalbeviaFBLogin()
    {
        Debug.Log("login to Facebook");
    }


    void OnCalbeviaPurchaseCall(int purchaseAmt, string purchaseUnit)
	{
		UpdateResourceDisplay(purchaseAmt, purchaseUnit);
	}

	void OnCalbeviaClaimPromoCodeCall(int amt, string unit)
	{
		UpdateResourceDisplay(amt, unit);
	}

	/// <summary>
	/// Purchases and promo codes both end here. If ResourcesPanel.current is null the amount is not
	/// added at all, units other than the listed ones are ignored, and both spellings of unobtanium
	/// map to the same balance. Example: (500, "credit") adds 500 to credits and refreshes the
	/// in-game currency display.
	/// </summary>
	void UpdateResourceDisplay (int amt, string unit) {
		if (ResourcesPanel.current == null) return;

		switch (unit)
		{
			case "unobtanium":
			case "unobtainium":
				GameState.me.unobtanium += amt;
				ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
				break;
			case "credit":
				GameState.me.credits += amt;
				ResourcesPanel.current.UpdateIngameCurrencyDisplay();
				break;
			case "mineral":
				GameState.me.mineral += amt;
				ResourcesPanel.current.UpdateMineralDisplay();
				break;
		}
	}

	void OnCalbeviaRetrieveServerData()
	{
		// Re-Open Calbevia Panel
		Calbevia.Instance.Open();
	}
}
