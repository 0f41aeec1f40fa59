using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// Links the logged-in game account to a Calbevia portal account on the server.
/// </summary>
public class AccountsLinkCtrl : MonoBehaviour
{
    public static AccountsLinkCtrl current;
	
    // Use this for initialization
    void Awake()
    {
        current = this;
    }

    public void LinkToCalbevia()
    {
        WWWForm wform = new WWWForm();
        wform.AddField("token", GameState.token);
        wform.AddField("calbevia_token", GameState.calbeviaToken);

        // The Facebook token is sent only when one is held.
        if (GameState.fbtoken != null && GameState.fbtoken != string.Empty)
        {
            // Add FB Token to WWW Form as well for new accounts only
            wform.AddField("fb_token", GameState.fbtoken);
        }

        ObservableExtensions.Subscribe(BgServer.CreatePost("player/platform/calbevia2", wform), LinkToCalbeviaRes, (ex) =>
        {
            // On any failure the portal token is cleared from memory, prefs and the Calbevia
            // instance so a failed link leaves no stale token behind.
            ClearCalbeviaToken();
            BgServer.ErrorResponse(ex, "Error Link Calbevia Account", true);
        });
    }

    void ClearCalbeviaToken()
    {
        GameState.calbeviaToken = null;
        PlayerPrefs.DeleteKey("calbevia_token");

        Calbevia.Instance.token = null;
    }

    void LinkToCalbeviaRes(string res)
    {
        JSONNode arrResult = BgServer.HasError(res, true);
        if (arrResult == null) 
        {
            ClearCalbeviaToken();
            return;
        }

        PlayerPortal port = new PlayerPortal();
        port.init(arrResult);

        // Save calbevia_token to device
        PlayerPrefs.SetString("calbevia_token", GameState.calbeviaToken);
        PlayerPrefs.Save();

        GameState.portals.Add(port);

        MessageControllerNew.ShowMessage("Calbevia Account Linked", MessageControllerNew.Type.Close);

        // Open Calbevia Panel after linking Calbevia account
        Calbevia.Instance.gameUserId = GameState.me.id.ToString();
        Calbevia.Instance.gameUserName = GameState.me.name;
        Calbevia.Instance.Open();
    }
}
