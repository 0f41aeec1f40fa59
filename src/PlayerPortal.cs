using SimpleJSON;

/// <summary>
/// An outside account (portal "GB", Facebook "FB") linked to the player. The keys match the
/// platform form fields that sign-up sends.
/// </summary>
public class PlayerPortal
{
	public string platform;
	public string platformId;
	public string platformToken;
	public string name;
	public string email;
	// 1 when the outside account is verified, else 0; sent as an int form field.
	public int isVerified;

	public PlayerPortal(){}

	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Platform"] != null){platform = json["Platform"].Value;}
		if(json["PlatformId"] != null){platformId = json["PlatformId"].Value;}
		if(json["PlatformToken"] != null){platformToken = json["PlatformToken"].Value;}
		if(json["PlatformName"] != null){name = json["PlatformName"].Value;}
		if(json["PlatformEmail"] != null){email = json["PlatformEmail"].Value;}
		if(json["PlatformVerified"] != null){isVerified = json["PlatformVerified"].AsInt;}
	}
}
