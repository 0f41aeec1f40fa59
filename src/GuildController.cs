/*
 * Runs the guild screen. It shows and hides a set of CanvasGroup windows, calls a game server
 * through BgServer, and fills the windows from the JSON replies. Each server action is a
 * Send/Receive pair. A button handler usually shows a non-closable loading message, the Send
 * method posts a WWWForm (most carry the session token), and the Receive method hides the message,
 * requires Status "1", then updates GameState.me.guildMember and the UI. Fields such as
 * currentGuildId, currentViewType, the selected member panels, newRank and myGuildUpdateField are
 * written before a request and read when its reply arrives, so a later request of the same kind
 * overwrites them.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

public class GuildController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one other code reaches through
	/// this field.
	/// </summary>
	public static GuildController 					current;
	/// <summary>
	/// Static crew config lookup keyed by crew id. It is fetched from GameState.configs on the
	/// first portrait request and reused by every instance afterwards.
	/// </summary>
	private static Hashtable confCrew;

	/// <summary>
	/// True only when an instance exists and its main group is both active in the hierarchy and not
	/// fully transparent. Any alpha above 0, including a partial fade, counts as active.
	/// </summary>
	public static bool isActive
	{
		get
		{
			if( current == null || current.mainGuildCanvasGroup.alpha == 0 || !current.mainGuildCanvasGroup.gameObject.activeInHierarchy ) // no current current.. null or alpha is 0 or ui not active for <some> reason
				return false;

			return	true;
		}
	}

	// Windows

	// Windows: Main
	public CanvasGroup 								mainGuildCanvasGroup;
	public CanvasGroup 								createGuildCanvasGroup;
	public CanvasGroup 								searchGuildCanvasGroup;
	public CanvasGroup 								myGuildCanvasGroup;
	public CanvasGroup 								myGuildUpdateCanvasGroup;
	public CanvasGroup 								otherGuildCanvasGroup;
	public CanvasGroup 								membersCanvasGroup;
	/// <summary>
	/// Information overlay. It is shown on top of the other windows and is not one of the groups
	/// that ShowSubGuildPanel switches between.
	/// </summary>
	public CanvasGroup 								guildInformationCanvasGroup;

	// Windows: Search
	public InputField 								searchGuildText;
	public GameObject 							    searchGuildPanelsHolder;
	/// <summary>
	/// Row of the guild last opened with ShowOtherGuildPanel. JoinGuildButtonClick reads its
	/// minPlayerLevel, so it stays null until a guild has been viewed.
	/// </summary>
	private GuildSearchPanel 						currentSearchGuild;

    // Windows: Select Ranking
    public GameObject searchGuildSelectRankingPanel;

	// Windows: Create
	public InputField 								createGuildText;

	// Windows: My Guild
	public Text 									myGuildTitleText;
    public Text 									myGuildDescriptionText;
    public Text 									myGuildLeaderText;
	public Text 									myGuildMemberCountText;
	public Text 									myGuildMinPlayerLevelText;
	public Text 									myGuildTotalInfamyText;
    public Button 									myGuildUpdateDescriptionButton;
    public Button 									myGuildUpdateMinMemberLevelButton;
    /// <summary>
    /// Replaced on each own-guild details reply. It supplies the prefill for the update panel and
    /// the unedited field that SendUpdateGuild sends back unchanged.
    /// </summary>
    private Guild                                   myGuild;

	// Windows: My Guild Update
	public Text 									myGuildUpdateTitleText;
	public InputField 								myGuildUpdateInputText;
	public Text 									myGuildUpdateInputPlaceholderText;

	/// <summary>
	/// Holds "description" or "min_member_level" from the update button. SendUpdateGuild treats any
	/// value other than "description" as a min-level edit.
	/// </summary>
	private string 									myGuildUpdateField;

	// Windows: Other Guild
	public Text 									otherGuildTitleText;
	public Text 									otherGuildDescriptionText;
	public Text 									otherGuildLeaderText;
	public Text 									otherGuildMemberCountText;
	public Text 									otherGuildMinPlayerLevelText;
	public Button 									joinGuildButton;

	// Windows: Members
	public GameObject 							    membersPanelsHolder;
	private GuildMemberPanel 						selectedGuildMemberPanel;		// selected guild member for Action (promote/demote)
	private GuildMemberPanel 						selectedKickMemberPanel;		// selected guild member for kick
	/// <summary>
	/// Rank requested by the last SendUpdateMemberRank. ReceiveUpdateMemberRank reads it to decide
	/// whether leadership was handed over.
	/// </summary>
	private int 									newRank;

	// UI TEXT

	// Windows: Main    
    public Text txtJoinGuildTitle;
 
	// Windows: Search
	public Text txtCreateGuildButton;
	public Text txtSearchGuildInputPlaceholder;
	public Text txtSearchButton;

    // Windows: Select Ranking
    public Text txtSelectRankingButton;
    public Text txtSelectRankingTitle;
    public Text txtWeeklyInfamyButton;
    public Text txtLastWeekInfamyButton;
    public Text txtTotalInfamyButton;
    public Text txtSelectRankingCloseButton;
 
	// Windows: Create
	public Text txtCreateGuildTitle;
	public Text txtEnterGuildName;
	public Text txtCreateButton;
	public Text txtCreateGuildCost;

	// Windows: My Guild
	public Text txtMyGuildLeader;
	public Text txtMyGuildMembers;
	public Text txtMyGuildTotalInfamy;
	public Text txtMyGuildMinPlayerLevel;
	public Text txtMyGuildMembersButton;
	public Text txtMyGuildMoreGuildsButton;
	public Text txtMyGuildLeaveButton;
	public Text txtMyGuildDescriptionUpdateButton;
	public Text txtMyGuildMinMemberLevelButton;
	public Text txtMyGuildUpdateButton;
	public Text txtMyGuildCloseButton;

	// Windows: Other Guild
	public Text txtOtherGuildLeader;
	public Text txtOtherGuildMembers;
	public Text txtOtherGuildMinPlayerLevel;
	public Text txtOtherGuildMembersButton;
	public Text txtOtherGuildJoinButton;

	// Windows: Members
	public Text txtGuildMembers;

	// Windows: Rankings
	public Text txtGuildInformationTitle;
	public Text txtGuildInformation;

    /// <summary>
    /// Decides whether member rows get action buttons and which window CloseMembersPanelButtonClick
    /// returns to.
    /// </summary>
    private enum ViewType
    {
        MyGuild,
        OtherGuild
    }
    private ViewType currentViewType;
    /// <summary>
    /// Guild whose details were last requested. The members list and the join request both use it,
    /// so they always act on the guild most recently opened.
    /// </summary>
    private int currentGuildId;

	/// <summary>
	/// Registers the singleton, puts loading placeholders in both detail windows, and starts with
	/// the main panel and ranking selector hidden.
	/// </summary>
	void Awake()
	{
		current = this;

		myGuildTitleText.text			= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		myGuildDescriptionText.text		= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		myGuildLeaderText.text			= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		myGuildTotalInfamyText.text		= "-";
		myGuildMemberCountText.text		= "-";
		myGuildMinPlayerLevelText.text	= "-";

		otherGuildTitleText.text		= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		otherGuildDescriptionText.text	= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		otherGuildLeaderText.text		= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		otherGuildMemberCountText.text	= "-";
		otherGuildMinPlayerLevelText.text = "-";

        // An empty Guild exists from the start, so the update panel has something to read before
        // the first details reply.
        myGuild = new Guild();

		// Clears any rows already under the two holders, so the lists start empty.
		Utils.DestroyChildren( searchGuildPanelsHolder );
		Utils.DestroyChildren( membersPanelsHolder );

		// The main panel begins inactive; ShowMainGuildPanelButtonClick reactivates it.
		mainGuildCanvasGroup.gameObject.SetActive(false);
        searchGuildSelectRankingPanel.SetActive(false);
	}

	/// <summary>
	/// Checks level first, then credits. Only when both checks pass does it show the loading
	/// message and send. Credits are compared locally here; the cost is deducted only after the
	/// server accepts the request.
	/// </summary>
	public void CreateGuildButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		if( GameState.me.level < Guild.GUILD_CREATE_MIN_LEVEL )
		{
			MessageControllerNew.ShowMessage
			(
				string.Format(LocalizationPackage.Language.Get("AT_LEAST_LEVEL_CREATE_GUILD","Guild"), Guild.GUILD_CREATE_MIN_LEVEL)+".",
				MessageControllerNew.Type.Close
			);
		}
		else if( GameState.me.credits < Guild.GUILD_CREATE_COST )
		{
			MessageControllerNew.ShowMessage
			(
				LocalizationPackage.Language.Get("INSUFFICIENT","General") + " " + LocalizationPackage.Language.Get("Credits","General") + ". " +
				LocalizationPackage.Language.Get("YOU_NEED","General") + ": " +
				Guild.GUILD_CREATE_COST + " " + LocalizationPackage.Language.Get("Credits","General") + ". ",
				MessageControllerNew.Type.Close
			);
		}
		else
		{
			MessageControllerNew.ShowMessage
			(
				LocalizationPackage.Language.Get("LOADING","General") + "...",
				MessageControllerNew.Type.NoClose
			);

			SendCreateGuild();
		}
	}

	/// <summary>
	/// Shows the members window first, then loads the list for currentGuildId, which is whichever
	/// guild's details were requested last.
	/// </summary>
	public void ShowMembersButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		ShowSubGuildPanel( membersCanvasGroup );

		SendShowMembers( currentGuildId );
	}

	/// <summary>
	/// Clears the old rows right away, so stale members never show while the reply is pending.
	/// </summary>
	private void SendShowMembers( int guild_id )
	{
		Utils.DestroyChildren( membersPanelsHolder );

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "guild_id", guild_id.ToString() );

		// On a request error the label goes to BgServer.ErrorResponse and ReceiveMembers is not
		// called.
		BgServer.CreatePost("guild/members", f).Subscribe(  xs =>ReceiveMembers(xs) , ex => {BgServer.ErrorResponse(ex, "Error ShowMembers", true);} );
	}

	/// <summary>
	/// A crew id of 0 means the member has no portrait and the image is left untouched. Otherwise
	/// the thumbnail name comes from the crew config, and the texture is loaded in a coroutine on
	/// this component, so the image fills in later.
	/// </summary>
	private void SetMemberPortrait( int crewId, RawImage targetImage )
	{
		if( crewId == 0 )
			return;
		
		if( confCrew == null )
		{
			confCrew = GameState.configs["Crew"] as Hashtable;
		}

		Crew c = confCrew[crewId] as Crew;

		StartCoroutine( Utils.SetTextureAssetBundle( c.iconNameThumb, targetImage, Utils.TextureType.Crew, true )	);
	}

	/// <summary>
	/// Builds one MemberPanel per entry in MemberList. A failed status or an empty list produces a
	/// single "no members" row with every action hidden. A null reply from HasError leaves the
	/// holder empty.
	/// </summary>
	private void ReceiveMembers( string res )
	{
		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"				||
			data["MemberList"] == null				||
			data["MemberList"].Count == 0
		)
		{
			// Add 1 dummy panel
			GameObject gd 				= Instantiate(Resources.Load("GUI/Guild/MemberPanel")) as GameObject;
			GuildMemberPanel template 	= gd.GetComponent<GuildMemberPanel>();

			gd.transform.SetParent(membersPanelsHolder.transform, false);

			// Since this is dynamically instantiated (no longer provided translation that is stored in LocalizationPackage)
			template.UpdateUITranslations();

			template.nameText.text 					= LocalizationPackage.Language.Get("NO_MEMBERS_FOUND","Guild");
			template.levelText.text 				= string.Empty;
			template.lastOnlineText.text 			= string.Empty;
			template.joinDateText.text 				= string.Empty;
			template.rankText.text					= string.Empty;
			template.infamyText.text				= string.Empty;

			template.promoteButton.gameObject.SetActive(false);
			template.demoteButton.gameObject.SetActive(false);
			template.kickButton.gameObject.SetActive(false);
		}
		else
		{
			// Each entry gets its own prefab instance under membersPanelsHolder.
			for( int serial = 0; serial < data["MemberList"].Count; serial++ )
			{
				GameObject gd 				= Instantiate(Resources.Load("GUI/Guild/MemberPanel")) as GameObject;
				GuildMemberPanel template 	= gd.GetComponent<GuildMemberPanel>();

				// The panel is instantiated before this check, so a null entry is skipped without
				// being parented under the holder.
				if( data["MemberList"][serial] == null )
					continue;

				gd.transform.SetParent(membersPanelsHolder.transform, false);

				// Since this is dynamically instantiated (no longer provided translation that is stored in LocalizationPackage)
				template.UpdateUITranslations();

				// userId and rank are stored on the panel. PromoteMember, DemoteMember and
				// KickMember read them back when a button is pressed.
				template.userId					= data["MemberList"][serial]["UserId"].AsLong;
				template.rank					= data["MemberList"][serial]["Rank"].AsInt;
				template.nameText.text 			= data["MemberList"][serial]["Name"].Value;
				template.lastOnlineText.text 	= DateUtils.ConvertGoDateToRemainingDate(data["MemberList"][serial]["LastLogin"].Value);
				template.joinDateText.text 		= DateUtils.ConvertGoDate(data["MemberList"][serial]["JoinDate"].Value);
				template.levelText.text 		= LocalizationPackage.Language.Get("LEVEL","General") + " " + data["MemberList"][serial]["Level"].Value;
				// The localization key is built from the rank number, e.g. Rank 2 gives
				// "GUILD_MEMBER_RANK2".
				template.rankText.text			= LocalizationPackage.Language.Get("GUILD_MEMBER_RANK"+data["MemberList"][serial]["Rank"].Value,"Guild");
				// Uses the n0 format, so 12345 is shown with group separators, e.g. "12,345",
				// depending on culture.
				template.infamyText.text		= LocalizationPackage.Language.Get("INFAMY","General") + ": " + string.Format("{0:n0}", data["MemberList"][serial]["Infamy"].AsInt);

				SetMemberPortrait( data["MemberList"][serial]["Profile"].AsInt, template.portraitImage );

				// When viewing another guild no row gets actions. In the player's own guild, the
				// player's row is highlighted with no actions and every other row is set up by
				// rank.
				if( currentViewType == ViewType.OtherGuild )
				{
					template.highlightPanel.gameObject.SetActive(false);
					template.promoteButton.gameObject.SetActive(false);
					template.demoteButton.gameObject.SetActive(false);
					template.kickButton.gameObject.SetActive(false);
				}
				else
				{
					if( template.userId == GameState.me.id )
					{
						template.highlightPanel.gameObject.SetActive(true);
						template.promoteButton.gameObject.SetActive(false);
						template.demoteButton.gameObject.SetActive(false);
						template.kickButton.gameObject.SetActive(false);
					}
					else
					{
						SetMemberActionButtons( template );
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets every button and rewrites the rank label, so it can run again after a rank change. It
	/// then grants actions by the viewer's rank: a leader gets promote, demote and kick; an officer
	/// gets kick only on targets with a larger rank number; any other rank gets none. Finally it
	/// clamps by the target's rank. The checks treat a smaller number as higher standing, e.g. a
	/// leader viewing a plain member loses demote, and no one can promote a leader.
	/// </summary>
	private void SetMemberActionButtons( GuildMemberPanel targetMember )
	{
		targetMember.highlightPanel.gameObject.SetActive(false);
		targetMember.promoteButton.gameObject.SetActive(false);
		targetMember.demoteButton.gameObject.SetActive(false);
		targetMember.kickButton.gameObject.SetActive(false);
		targetMember.rankText.text = LocalizationPackage.Language.Get("GUILD_MEMBER_RANK" + targetMember.rank, "Guild");

		switch( GameState.me.guildMember.rank )
		{
			case Server.GUILD_MEMBER_RANK_LEADER:
				targetMember.promoteButton.gameObject.SetActive(true);
				targetMember.demoteButton.gameObject.SetActive(true);
				targetMember.kickButton.gameObject.SetActive(true);
				break;
			
			case Server.GUILD_MEMBER_RANK_OFFICER:
				if 
				(
					targetMember.rank >  Server.GUILD_MEMBER_RANK_OFFICER // can't kick other officers
				)
					targetMember.kickButton.gameObject.SetActive(true);
				break;
		}

		// if targetMember is a regular member
		if( targetMember.rank >= Server.GUILD_MEMBER_RANK_MEMBER )
		{
			targetMember.demoteButton.gameObject.SetActive(false);
		}

		// if targetMember is a guild leader
		if( targetMember.rank <= Server.GUILD_MEMBER_RANK_LEADER )
		{
			targetMember.promoteButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The name is sent exactly as typed; any validation is left to the server reply.
	/// </summary>
	private void SendCreateGuild()
	{
        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "name", createGuildText.text );

		BgServer.CreatePost("guild/create", f).Subscribe(  xs =>ReceiveCreateGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Create Guild", true);} );
	}

	/// <summary>
	/// On failure the server's Msg is shown if present and no state changes. On success the
	/// player's guild id, rank and user id are copied from the reply, the creation cost is
	/// subtracted locally, the currency display is refreshed if a ResourcesPanel exists, and the
	/// player's guild is opened.
	/// </summary>
	private void ReceiveCreateGuild( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			if( data["Msg"] != null )
			{
				MessageControllerNew.ShowMessage( (string) data["Msg"], MessageControllerNew.Type.Close );
			}
			return;
		}

		GameState.me.guildMember.guild_id = data["Guild"]["Id"].AsInt;
		GameState.me.guildMember.rank = data["GuildLeader"]["Rank"].AsInt;
		GameState.me.guildMember.user_id = data["GuildLeader"]["UserId"].AsLong;
		GameState.me.credits -= Guild.GUILD_CREATE_COST;

		if( ResourcesPanel.current )
		{
			ResourcesPanel.current.UpdateIngameCurrencyDisplay( GameState.me.credits );
		}

		ShowMyGuild();
	}

	/// <summary>
	/// Records the guild id before sending, so later members and join requests target this guild.
	/// </summary>
	private void SendGetGuildDetails( int guild_id )
	{
        currentGuildId = guild_id;

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "guild_id", guild_id.ToString() );

		// Include user ID if player is at their own guild
		if( guild_id == GameState.me.guildMember.guild_id )
		{
			// Only with the user_id field can the reply include the GuildMember block that
			// ReceiveLoadGuild uses to refresh the player's own rank.
			f.AddField( "user_id", GameState.me.id.ToString() );
		}

		BgServer.CreatePost("guild/details", f).Subscribe(  xs =>ReceiveLoadGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Load Guild", true);} );
	}

	/// <summary>
	/// The branch is chosen by whether the my-guild window is fully visible when the reply arrives,
	/// not by which guild was requested. A failed status or a missing Guild node leaves the windows
	/// showing their placeholders.
	/// </summary>
	private void ReceiveLoadGuild( string res )
	{
		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if( data["Status"].Value != "1" || data["Guild"] == null )
			return;

		if( myGuildCanvasGroup.alpha == 1 ) // my guild
		{
		    // A fresh Guild keeps only description and min level, which are the two values the
		    // update panel edits.
		    myGuild = new Guild();
            myGuild.description = data["Guild"]["Description"].Value;
            myGuild.min_player_level = data["Guild"]["MinPlayerLevel"].AsInt;

			myGuildTitleText.text			= data["Guild"]["GuildName"].Value;

			// An empty description is replaced with a localized "no description" text in the
			// own-guild view only.
			if( data["Guild"]["Description"].Value == string.Empty )
				myGuildDescriptionText.text = LocalizationPackage.Language.Get("NO_DESCRIPTION", "Guild") + ".";
			else
				myGuildDescriptionText.text 	= data["Guild"]["Description"].Value;
		    
			myGuildLeaderText.text 			= data["Guild"]["LeaderName"].Value;
			myGuildTotalInfamyText.text		= string.Format( "{0:n0}", data["Guild"]["TotalInfamy"].AsInt );
			// The JSON node is converted to text here, giving e.g. "7/" followed by the member
			// cap.
			myGuildMemberCountText.text 	= data["Guild"]["MemberCount"] + "/" + Guild.GUILD_MAX_MEMBER_SIZE;
			myGuildMinPlayerLevelText.text 	= data["Guild"]["MinPlayerLevel"].Value;

            // for the case where the leader gets demoted, or someone else is promote to leader
			if( data["GuildMember"] != null )
			{
				int newGuildId	= data["GuildMember"]["GuildId"].AsInt;
				// This local shadows the newRank field and leaves it unchanged.
				int newRank			= data["GuildMember"]["Rank"].AsInt;

				if( newGuildId != GameState.me.guildMember.guild_id )
				{
					GameState.me.guildMember.guild_id = newGuildId;
				}

				if( newRank != GameState.me.guildMember.rank )
				{
					GameState.me.guildMember.rank = newRank;
				}
			}

			// ShowMyGuild disabled both update buttons before the request. A leader gets both
			// back, an officer only the description button, and other ranks keep both disabled.
			switch( GameState.me.guildMember.rank )
			{
				case Server.GUILD_MEMBER_RANK_LEADER:
					myGuildUpdateDescriptionButton.interactable 	= true;
					myGuildUpdateMinMemberLevelButton.interactable 	= true;
					break;
				
				case Server.GUILD_MEMBER_RANK_OFFICER:
					myGuildUpdateDescriptionButton.interactable 	= true;
					break;
			}
		}
		else
		{
			otherGuildTitleText.text 			= data["Guild"]["GuildName"].Value;
			// In the other-guild view the description is shown as received, even when empty.
			otherGuildDescriptionText.text 		= data["Guild"]["Description"].Value;
			otherGuildLeaderText.text 			= data["Guild"]["LeaderName"].Value;
			otherGuildMemberCountText.text 		= data["Guild"]["MemberCount"] + "/" + Guild.GUILD_MAX_MEMBER_SIZE;
			otherGuildMinPlayerLevelText.text 	= data["Guild"]["MinPlayerLevel"].Value;

			// The join button is disabled once the member count reaches the cap, e.g. with a cap
			// of 20, counts of 20 or more disable it.
			int memberCount = data["Guild"]["MemberCount"].AsInt;

			if( memberCount >= Guild.GUILD_MAX_MEMBER_SIZE )
				joinGuildButton.interactable = false;
			else
				joinGuildButton.interactable = true;
		}
	}

	private void SendSearchGuild()
	{
        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		// The search text goes to the server as it is; matching happens on the server side.
		f.AddField( "name", searchGuildText.text );

		BgServer.CreatePost("guild/search", f).Subscribe(  xs =>ReceiveSearchGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Search Guild", true);} );
	}

	/// <summary>
	/// The loading message is hidden and the list is cleared before the reply is checked. A null
	/// from HasError therefore leaves an empty list, while a failed status or no results shows the
	/// "no guild found" row.
	/// </summary>
	private void ReceiveSearchGuild( string res )
	{
		MessageControllerNew.Hide();
		Utils.DestroyChildren( searchGuildPanelsHolder );

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"				||
			data["GuildList"] == null				||
			data["GuildList"].Count == 0
		)
		{
			ShowNoGuildResults();
		}
		else
		{
			for( int serial = 0; serial < data["GuildList"].Count; serial++ )
			{
				// Do not display player guild in results
				if( data["GuildList"][serial]["Id"].AsInt == GameState.me.guildMember.guild_id )
					continue;

				GameObject gd 					= Instantiate(Resources.Load("GUI/Guild/GuildSearchPanel")) as GameObject;
				GuildSearchPanel template 		= gd.GetComponent<GuildSearchPanel>();

				// The panel is instantiated before this null check, so a skipped entry is never
				// parented under the holder.
				if( data["GuildList"][serial] == null )
					continue;

				gd.transform.SetParent(searchGuildPanelsHolder.transform, false);

				// Since this is dynamically instantiated (no longer provided translation that is stored in LocalizationPackage)
				template.UpdateUITranslations();

				// Search rows show no rank number or star; only ranking rows use those.
				template.rankText.text			= string.Empty;
				template.starImage.gameObject.SetActive(false);

				template.nameText.text 			= data["GuildList"][serial]["GuildName"].Value;
				template.memberText.text 	= data["GuildList"][serial]["MemberCount"].Value + "/" + Guild.GUILD_MAX_MEMBER_SIZE;

				template.totalInfamyText.text = LocalizationPackage.Language.Get("TOTAL_INFAMY","General") + ": " + string.Format( "{0:n0}", data["GuildList"][serial]["TotalInfamy"].AsInt );

				// The minimum level is stored on the row for JoinGuildButtonClick's check and
				// shown lime when the player's level meets it, red otherwise.
				int minPlayerLevel = data["GuildList"][serial]["MinPlayerLevel"].AsInt;
				template.minPlayerLevel = minPlayerLevel;

				if( GameState.me.level >= minPlayerLevel )
					template.minLevelText.text 		= "<color=lime>" + minPlayerLevel + "</color>";
				else
					template.minLevelText.text 		= "<color=red>" + minPlayerLevel + "</color>";

				template.guildId = data["GuildList"][serial]["Id"].AsInt;

				// Rows for the player's own guild are highlighted and cannot be opened with the
				// view button.
				if( template.guildId == GameState.me.guildMember.guild_id )
				{
					template.highlightPanel.gameObject.SetActive(true);
					template.viewButton.gameObject.SetActive(false);
				}
				else
				{
					template.highlightPanel.gameObject.SetActive(false);
					template.viewButton.gameObject.SetActive(true);
				}
			}
		}
	}

    // Ranking
    private void SendGetRankingsByTotalInfamy()
    {
        // Ranking requests are GETs with no form, so no token is sent.
        BgServer.CreateGet("guild/ranking/total_infamy", null).Subscribe(xs => ReceiveGetRankingsByTotalInfamy(xs), ex => { BgServer.ErrorResponse(ex, "Error SendGetRankingsByTotalInfamy", true); });
    }

    /// <summary>
    /// Same reply handling as search, but each entry is rendered by ProcessRankingPanel with the
    /// total-infamy label and field.
    /// </summary>
    private void ReceiveGetRankingsByTotalInfamy(string res)
    {
        MessageControllerNew.Hide();
        Utils.DestroyChildren(searchGuildPanelsHolder);

        JSONNode data = BgServer.HasError(res, true);
        if( data == null ) return;

        if
        (
            data["Status"].Value != "1" ||
            data["GuildList"] == null ||
            data["GuildList"].Count == 0
        )
        {
            ShowNoGuildResults();
        }
        else
        {
            for (int serial = 0; serial < data["GuildList"].Count; serial++)
            {
                ProcessRankingPanel(data["GuildList"][serial], serial, "TOTAL_INFAMY", "TotalInfamy");
            }
        }
    }

    private void SendGetRankingsByCurrentWeekPvpPoint()
    {
        BgServer.CreateGet("guild/ranking/current_week_pvp_point", null).Subscribe(xs => ReceiveGetRankingsByCurrentWeekPvpPoint(xs), ex => { BgServer.ErrorResponse(ex, "Error SendGetRankingsByCurrentWeekPvpPoint", true); });
    }

    /// <summary>
    /// Labels the value with "INFAMY" and reads the CurrentWeekPvpPoint field of each entry.
    /// </summary>
    private void ReceiveGetRankingsByCurrentWeekPvpPoint(string res)
    {
        MessageControllerNew.Hide();
        Utils.DestroyChildren(searchGuildPanelsHolder);

        JSONNode data = BgServer.HasError(res, true);
        if( data == null ) return;

        if
            (
                data["Status"].Value != "1" ||
                data["GuildList"] == null ||
                data["GuildList"].Count == 0
            )
        {
            ShowNoGuildResults();
        }
        else
        {
            for (int serial = 0; serial < data["GuildList"].Count; serial++)
            {
                ProcessRankingPanel(data["GuildList"][serial], serial, "INFAMY", "CurrentWeekPvpPoint");
            }
        }
    }

    private void SendGetRankingsByLastWeekPvpPoint()
    {
        BgServer.CreateGet("guild/ranking/last_week_pvp_point", null).Subscribe(xs => ReceiveGetRankingsByLastWeekPvpPoint(xs), ex => { BgServer.ErrorResponse(ex, "Error SendGetRankingsByLastWeekPvpPoint", true); });
    }

    /// <summary>
    /// Labels the value with "INFAMY" and reads the LastWeekPvpPoint field of each entry.
    /// </summary>
    private void ReceiveGetRankingsByLastWeekPvpPoint(string res)
    {
        MessageControllerNew.Hide();
        Utils.DestroyChildren(searchGuildPanelsHolder);

        JSONNode data = BgServer.HasError(res, true);
        if( data == null ) return;

        if
            (
                data["Status"].Value != "1" ||
                data["GuildList"] == null ||
                data["GuildList"].Count == 0
            )
        {
            ShowNoGuildResults();
        }
        else
        {
            for (int serial = 0; serial < data["GuildList"].Count; serial++)
            {
                ProcessRankingPanel(data["GuildList"][serial], serial, "INFAMY", "LastWeekPvpPoint");
            }
        }
    }

    /// <summary>
    /// Renders one ranking row from a list index. The members area is hidden, the shown rank is
    /// serial + 1, and the star and frame depend on position. For example, serial 12 shows rank
    /// "13" with frameSprites[2]. The prefab's starSprites need at least three entries and
    /// frameSprites at least four.
    /// </summary>
    private void ProcessRankingPanel(JSONNode node, int serial, string rankTitle, string rankKey)
    {
        GameObject gd = Instantiate(Resources.Load("GUI/Guild/GuildSearchPanel")) as GameObject;
        GuildSearchPanel template = gd.GetComponent<GuildSearchPanel>();
        template.membersPanel.SetActive(false);

        // The panel already exists at this point, so a null node is skipped without being parented
        // under the holder.
        if (node == null)
            return;

        gd.transform.SetParent(searchGuildPanelsHolder.transform, false);

        // Since this is dynamically instantiated (no longer provided translation that is stored in LocalizationPackage)
        template.UpdateUITranslations();

        template.rankText.text = (serial + 1).ToString();

        // Positions 1 to 3 get their own star sprite and the first frame.
        if (serial < 3)
        {
            template.starImage.gameObject.SetActive(true);
            template.starImage.sprite = template.starSprites[serial];

            template.frameImage.sprite = template.frameSprites[0];
        }
        else
        {
            template.starImage.gameObject.SetActive(false);

            // Indices 3 to 9 use frame 1, 10 to 19 frame 2 and 20 to 49 frame 3. From index 50 on,
            // the prefab's own frame sprite is kept.
            if (serial < 10)
                template.frameImage.sprite = template.frameSprites[1];
            else if (serial < 20)
                template.frameImage.sprite = template.frameSprites[2];
            else if (serial < 50)
                template.frameImage.sprite = template.frameSprites[3];
        }

        template.nameText.text = node["GuildName"].Value;

        template.totalInfamyText.text = LocalizationPackage.Language.Get(rankTitle, "General") + ": " + string.Format("{0:n0}", node[rankKey].AsInt);

        template.guildId = node["Id"].AsInt;

        // The player's own guild is highlighted and cannot be opened with the view button.
        if (template.guildId == GameState.me.guildMember.guild_id)
        {
            template.highlightPanel.gameObject.SetActive(true);
            template.viewButton.gameObject.SetActive(false);
        }
        else
        {
            template.highlightPanel.gameObject.SetActive(false);
            template.viewButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the ranking selector over the search window; the three ranking buttons close it again.
    /// </summary>
    public void RankingSelectButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        searchGuildSelectRankingPanel.SetActive(true);
    }

    public void RankingSelectCloseButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        searchGuildSelectRankingPanel.SetActive(false);
    }
    /// <summary>
    /// Closes the selector, shows the loading message that the ranking reply handler hides, and
    /// requests the total-infamy ranking.
    /// </summary>
    public void RankingInfamyButtonClick()
    {
        AudioManager.current.play_sfx( "UI/sfx_ui_click" );
        searchGuildSelectRankingPanel.SetActive(false);

        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);
        SendGetRankingsByTotalInfamy();
    }

    /// <summary>
    /// Same flow as RankingInfamyButtonClick for the current-week ranking.
    /// </summary>
    public void RankingCurrentWeekPvpPointButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        searchGuildSelectRankingPanel.SetActive(false);

        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);
        SendGetRankingsByCurrentWeekPvpPoint();
    }

    /// <summary>
    /// Same flow as RankingInfamyButtonClick for the last-week ranking.
    /// </summary>
    public void RankingLastWeekPvpPointButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        searchGuildSelectRankingPanel.SetActive(false);

        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);
        SendGetRankingsByLastWeekPvpPoint();
    }

    /// <summary>
    /// Adds one placeholder row with guild id 0 and the view button hidden, so an empty search or
    /// ranking still shows feedback.
    /// </summary>
    private void ShowNoGuildResults()
    {
        GameObject gd = Instantiate(Resources.Load("GUI/Guild/GuildSearchPanel")) as GameObject;
        GuildSearchPanel template = gd.GetComponent<GuildSearchPanel>();

        gd.transform.SetParent(searchGuildPanelsHolder.transform, false);

        template.nameText.text = LocalizationPackage.Language.Get("NO_GUILD_FOUND", "Guild");
        template.memberText.text = string.Empty;
        template.minLevelText.text = string.Empty;
        template.totalInfamyText.text = string.Empty;
        template.guildId = 0;
        template.viewButton.gameObject.SetActive(false);

        // Since this is dynamically instantiated (no longer provided translation that is stored in LocalizationPackage)
        template.UpdateUITranslations();
    }

	/// <summary>
	/// The loading message stays up until ReceiveSearchGuild hides it.
	/// </summary>
	public void SearchGuildNameButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

		SendSearchGuild();
	}

	/// <summary>
	/// Refreshes all labels on every open, activates the main panel and hides the information
	/// overlay. It then opens the search window for a player whose guild id is 0, or the player's
	/// own guild otherwise. The join and update replies also call this to reload the screen.
	/// </summary>
	public void ShowMainGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		UpdateUITranslations();

		mainGuildCanvasGroup.gameObject.SetActive(true);
		Utils.ShowCanvasGroup( mainGuildCanvasGroup );				// Show main Guild Panel

		Utils.HideCanvasGroup( guildInformationCanvasGroup );		// Hide Guild Information panel

		if( GameState.me.guildMember.guild_id == 0 )				// not in any guild
		{
			ShowSubGuildPanel( searchGuildCanvasGroup );
			// No loading message is shown here, but ReceiveSearchGuild calls Hide anyway.
			SendSearchGuild();
			currentViewType = ViewType.OtherGuild;
		}
		else
		{
			ShowMyGuild();
		}
	}

	/// <summary>
	/// Disables both update buttons until ReceiveLoadGuild re-enables them by the player's rank,
	/// and closes any open update panel.
	/// </summary>
	private void ShowMyGuild()
	{
		ShowSubGuildPanel( myGuildCanvasGroup );

		SendGetGuildDetails( GameState.me.guildMember.guild_id );
		// The view type is set after the request is sent, which is still before the reply can
		// arrive.
		currentViewType = ViewType.MyGuild;

		Utils.HideCanvasGroup( myGuildUpdateCanvasGroup );
		myGuildUpdateDescriptionButton.interactable 	= false;
		myGuildUpdateMinMemberLevelButton.interactable 	= false;
	}

	/// <summary>
	/// The mode string decides how the shared input is set up. "description" allows up to 255
	/// characters of standard text; "min_member_level" allows only integers of up to 3 characters,
	/// so at most 999. Both start from the values stored in myGuild.
	/// </summary>
	public void ShowMyGuildUpdatePanelButtonClick( string mode )
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		Utils.ShowCanvasGroup( myGuildUpdateCanvasGroup );

		myGuildUpdateField = mode;

		if( mode == "description" )
		{
			myGuildUpdateTitleText.text 					= LocalizationPackage.Language.Get("UPDATE", "General") + " " + LocalizationPackage.Language.Get("GUILD_DESCRIPTION", "Guild");
			myGuildUpdateInputText.text 					= myGuild.description;
			myGuildUpdateInputText.contentType	 			= InputField.ContentType.Standard;
			myGuildUpdateInputText.characterLimit 			= 255;
			myGuildUpdateInputPlaceholderText.text 			= LocalizationPackage.Language.Get("GUILD_DESCRIPTION", "Guild");
		}
		else if( mode == "min_member_level" )
		{
			myGuildUpdateTitleText.text 					= LocalizationPackage.Language.Get("UPDATE", "General") + " " + LocalizationPackage.Language.Get("MIN_MEMBER_LVL", "Guild");
			myGuildUpdateInputText.text 					= myGuild.min_player_level.ToString();
			myGuildUpdateInputText.contentType	 			= InputField.ContentType.IntegerNumber;
			myGuildUpdateInputText.characterLimit 			= 3;
			myGuildUpdateInputPlaceholderText.text 			= string.Empty;

			if( myGuildUpdateInputText.text == string.Empty ) myGuildUpdateInputText.text = "1";
		}
	}

	public void ShowInformationPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		Utils.ShowCanvasGroup( guildInformationCanvasGroup );
	}

	/// <summary>
	/// Swaps search for create directly; other sub windows are left as they are.
	/// </summary>
	public void ShowCreateGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		Utils.HideCanvasGroup( searchGuildCanvasGroup );
		Utils.ShowCanvasGroup( createGuildCanvasGroup );
	}

	/// <summary>
	/// Each visit to the search window runs a new search with the current search text.
	/// </summary>
	public void ShowSearchGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		ShowSubGuildPanel( searchGuildCanvasGroup );
		SendSearchGuild();
	}

	/// <summary>
	/// Hides the five sub windows except the target, then shows the target. The update and
	/// information groups are not part of this set and keep their state.
	/// </summary>
	private void ShowSubGuildPanel( CanvasGroup target )
	{
		if( target != createGuildCanvasGroup )
			Utils.HideCanvasGroup( createGuildCanvasGroup );				// Hide Create Guild Panel

		if( target != searchGuildCanvasGroup )
			Utils.HideCanvasGroup( searchGuildCanvasGroup );				// Hide Search Guild Panel

		if( target != myGuildCanvasGroup )
			Utils.HideCanvasGroup( myGuildCanvasGroup );					// Hide My Guild Panel

		if( target != otherGuildCanvasGroup )
			Utils.HideCanvasGroup( otherGuildCanvasGroup );					// Hide Other Guild Panel

		if( target != membersCanvasGroup )
			Utils.HideCanvasGroup( membersCanvasGroup );					// Hide Members Panel

		Utils.ShowCanvasGroup( target );									// Show target panel
	}

	/// <summary>
	/// Called with a search or ranking row. The title is copied from the row right away, the
	/// remaining fields show loading text until ReceiveLoadGuild fills them, and the row is
	/// remembered for the join level check.
	/// </summary>
	public void ShowOtherGuildPanel( GuildSearchPanel otherGuildPanel )
	{
		currentSearchGuild = otherGuildPanel;

		otherGuildTitleText.text 			= otherGuildPanel.nameText.text;
		otherGuildDescriptionText.text 		= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		otherGuildLeaderText.text 			= "-- " + LocalizationPackage.Language.Get("LOADING", "General") + " --";
		otherGuildMemberCountText.text 		= "-";
		otherGuildMinPlayerLevelText.text	= "-";

		ShowSubGuildPanel( otherGuildCanvasGroup );

		SendGetGuildDetails( otherGuildPanel.guildId );
		currentViewType = ViewType.OtherGuild;
	}

	/// <summary>
	/// Deactivating the main object also hides every window inside it.
	/// </summary>
	public void CloseMainGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_cancel" );

		mainGuildCanvasGroup.gameObject.SetActive(false);
		ResourcesPanel.current.Show();
	}

	public void CloseCreateGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_cancel" );

		Utils.HideCanvasGroup( createGuildCanvasGroup );
		Utils.ShowCanvasGroup( searchGuildCanvasGroup );
	}

	public void CloseInformationPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		Utils.HideCanvasGroup( guildInformationCanvasGroup );
	}

	/// <summary>
	/// Returns to the my-guild window or to search, depending on which kind of guild was last
	/// opened.
	/// </summary>
	public void CloseMembersPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_cancel" );

		Utils.HideCanvasGroup( membersCanvasGroup );
		
		Debug.Log( "CloseMembersPanelButtonClick " + currentViewType );
		if( currentViewType == ViewType.MyGuild )
			Utils.ShowCanvasGroup( myGuildCanvasGroup );
		else
			Utils.ShowCanvasGroup( searchGuildCanvasGroup );
	}

	public void CloseSearchGuildPanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_cancel" );

		Utils.HideCanvasGroup( searchGuildCanvasGroup );
	}

	/// <summary>
	/// Closes the update overlay and brings the my-guild window back to the front.
	/// </summary>
	public void CloseMyGuildUpdatePanelButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_cancel" );

		Utils.HideCanvasGroup( myGuildUpdateCanvasGroup );
		ShowSubGuildPanel( myGuildCanvasGroup );
	}

	/// <summary>
	/// The leave request is sent only from the confirm callback.
	/// </summary>
	public void LeaveGuildButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("DO_YOU_WANT_TO_LEAVE_GUILD", "Guild") + "?",
			MessageControllerNew.Type.Confirm,
			() => SendLeaveGuild()
		);
	}

	private void SendLeaveGuild()
	{
		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );

		BgServer.CreatePost("guild/leave", f).Subscribe(  xs =>ReceiveLeaveGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Leave Guild", true);} );
	}

	/// <summary>
	/// On success the player's membership is replaced with a new GuildMember and the search window
	/// is shown. No new search is sent, so the list keeps whatever it last held.
	/// </summary>
	private void ReceiveLeaveGuild( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			MessageControllerNew.ShowMessage
			(
				"Error encountered. Please try again.",
				MessageControllerNew.Type.Close
			);
		}
		else
		{
			MessageControllerNew.ShowMessage
			(
				LocalizationPackage.Language.Get("YOU_HAVE_LEFT_GUILD","Guild"),
				MessageControllerNew.Type.Close
			);

			GameState.me.guildMember = new GuildMember();
			ShowSubGuildPanel( searchGuildCanvasGroup );
		}
	}

	/// <summary>
	/// Remembers the panel for the reply. Promoting an officer hands over leadership, so it asks
	/// for confirmation first. A plain member is raised to officer immediately. Leaders and any
	/// other rank value are left alone.
	/// </summary>
	public void PromoteMember ( GuildMemberPanel panel )
	{
		selectedGuildMemberPanel = panel;

		switch( selectedGuildMemberPanel.rank )
		{
			case Server.GUILD_MEMBER_RANK_LEADER:
				return; // Already at the highest rank
			
			case Server.GUILD_MEMBER_RANK_OFFICER:
				MessageControllerNew.ShowMessage
				(
					LocalizationPackage.Language.Get("PROMOTE_MEMBER_TO_LEADER", "Guild") + "?\n" + LocalizationPackage.Language.Get("ONLY_ONE_LEADER_ALLOWED", "Guild") + ".\n" + LocalizationPackage.Language.Get("YOU_WILL_BECOME_AN_OFFICER", "Guild") + ".",
					MessageControllerNew.Type.Confirm,
					() => ConfirmPromoteLeader()
				);
				break;

			case Server.GUILD_MEMBER_RANK_MEMBER:
				Debug.LogWarning("Promote3 " + panel.rank);
				SendUpdateMemberRank( selectedGuildMemberPanel.userId, Server.GUILD_MEMBER_RANK_OFFICER );
				break;
		}
	}

	private void ConfirmPromoteLeader()
	{
		SendUpdateMemberRank( selectedGuildMemberPanel.userId, Server.GUILD_MEMBER_RANK_LEADER );
	}

	/// <summary>
	/// Only an officer can be lowered, and only to plain member. Leader and member ranks send
	/// nothing.
	/// </summary>
	public void DemoteMember ( GuildMemberPanel panel )
	{
		selectedGuildMemberPanel = panel;

		Debug.LogWarning("DemoteMember " + panel.rank);

		switch( selectedGuildMemberPanel.rank )
		{
			case Server.GUILD_MEMBER_RANK_LEADER:
				return; // Can't lower the leader
			
			case Server.GUILD_MEMBER_RANK_OFFICER:
				SendUpdateMemberRank( selectedGuildMemberPanel.userId, Server.GUILD_MEMBER_RANK_MEMBER );
				break;

			case Server.GUILD_MEMBER_RANK_MEMBER:
				break; // Can't lower the member
		}
	}

	private void SendUpdateMemberRank( long memberUserId, int newRank )
	{
		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

		// Stored for ReceiveUpdateMemberRank, which needs to know what was requested.
		this.newRank = newRank;

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "member_user_id", memberUserId.ToString() );
		f.AddField( "new_rank", newRank.ToString() );

		BgServer.CreatePost("guild/update_member_rank", f).Subscribe(  xs =>ReceiveUpdateMemberRank(xs) , ex => {BgServer.ErrorResponse(ex, "Error Update Member Rank", true);} );
	}

	/// <summary>
	/// After a leadership handover the player is locally set to officer and the whole list is
	/// reloaded, because two rows change. Otherwise only the selected row gets its new rank and
	/// recomputed buttons.
	/// </summary>
	private void ReceiveUpdateMemberRank( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			MessageControllerNew.ShowMessage
			(
				"Error encountered. Please try again.",
				MessageControllerNew.Type.Close
			);
			return;
		}

		if( newRank == Server.GUILD_MEMBER_RANK_LEADER ) // only if leader is promoted
		{
			// Decreasing my rank
			GameState.me.guildMember.rank = Server.GUILD_MEMBER_RANK_OFFICER;

			// Refreshing the members list
			SendShowMembers( GameState.me.guildMember.guild_id );
		}
		else 											// Promoting a member or demoting an officer
		{
			selectedGuildMemberPanel.rank = newRank;
			SetMemberActionButtons( selectedGuildMemberPanel );
		}
	}

	/// <summary>
	/// Kicks use their own stored panel, so a pending rank change and a kick do not overwrite each
	/// other's target.
	/// </summary>
	public void KickMember ( GuildMemberPanel panel )
	{
		selectedKickMemberPanel = panel;

		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("DO_YOU_WANT_TO_KICK_THIS_MEMBER", "Guild") + "?",
			MessageControllerNew.Type.Confirm,
			() => SendKickMember( )
		);
	}

	private void SendKickMember()
	{
		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "member_user_id", selectedKickMemberPanel.userId.ToString() );

		BgServer.CreatePost("guild/kick", f).Subscribe(  xs =>ReceiveKickMember(xs) , ex => {BgServer.ErrorResponse(ex, "Error Kick Member", true);} );
	}

	private void ReceiveKickMember( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			MessageControllerNew.ShowMessage
			(
				"Error encountered. Please try again.",
				MessageControllerNew.Type.Close
			);
			return;
		}

		// remove the kicked member's panel
		selectedKickMemberPanel.transform.parent = null;
		Destroy( selectedKickMemberPanel.gameObject );
	}

	public void UpdateGuildSettingsButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		SendUpdateGuild();
	}

	/// <summary>
	/// Checks the global join level, then the viewed guild's minimum from its search row, and only
	/// then asks for confirmation. The request itself targets currentGuildId.
	/// </summary>
	public void JoinGuildButtonClick()
	{
		AudioManager.current.play_sfx( "UI/sfx_ui_click" );

		if( GameState.me.level < Guild.GUILD_JOIN_MIN_LEVEL )
		{
			MessageControllerNew.ShowMessage
			(
				string.Format(LocalizationPackage.Language.Get("AT_LEAST_LEVEL_JOIN_GUILD","Guild"), Guild.GUILD_JOIN_MIN_LEVEL)+".",
				MessageControllerNew.Type.Close
			);
		}
		else if( GameState.me.level < currentSearchGuild.minPlayerLevel )
		{
			MessageControllerNew.ShowMessage
			(
				string.Format(LocalizationPackage.Language.Get("AT_LEAST_LEVEL_JOIN_THIS_GUILD","Guild"), currentSearchGuild.minPlayerLevel)+".",
				MessageControllerNew.Type.Close
			);
		}
		else // join guild
		{
			MessageControllerNew.ShowMessage
			(
				LocalizationPackage.Language.Get("DO_YOU_WANT_TO_JOIN_GUILD", "Guild") + "?",
				MessageControllerNew.Type.Confirm,
				() => SendJoinGuild( )
			);
		}
	}

	private void SendJoinGuild()
	{
		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );
		f.AddField( "guild_id", currentGuildId.ToString() );

		BgServer.CreatePost("guild/join", f).Subscribe(  xs =>ReceiveJoinGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Join Guild", true);} );
	}

	/// <summary>
	/// On success the player becomes a plain member of the guild in NewGuild, and reopening the
	/// main panel loads that guild's details.
	/// </summary>
	private void ReceiveJoinGuild( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			MessageControllerNew.ShowMessage
			(
				"Error encountered. Please try again.",
				MessageControllerNew.Type.Close
			);
			return;
		}

		GameState.me.guildMember.guild_id 	= data["NewGuild"]["Id"].AsInt;
		GameState.me.guildMember.rank 		= Server.GUILD_MEMBER_RANK_MEMBER;

		ShowMainGuildPanelButtonClick();
	}

	/// <summary>
	/// Both fields are always sent. The field not being edited is taken from myGuild, e.g. editing
	/// the description sends the typed text with the stored min level unchanged.
	/// </summary>
	private void SendUpdateGuild()
	{
		MessageControllerNew.ShowMessage
		(
			LocalizationPackage.Language.Get("LOADING","General") + "...",
			MessageControllerNew.Type.NoClose
		);

        WWWForm f = new WWWForm();
		f.AddField( "token", GameState.token );

		if( myGuildUpdateField == "description" )
		{
			f.AddField( "description", myGuildUpdateInputText.text );
			f.AddField( "min_player_level", myGuild.min_player_level.ToString() );
		}
		else
		{
			f.AddField( "description", myGuild.description );
			f.AddField( "min_player_level", myGuildUpdateInputText.text );
		}

		BgServer.CreatePost("guild/update", f).Subscribe(  xs =>ReceiveUpdateGuild(xs) , ex => {BgServer.ErrorResponse(ex, "Error Update Guild", true);} );
	}

	/// <summary>
	/// On success, reopening the main panel re-requests the details, so the new values come back
	/// from the server.
	/// </summary>
	private void ReceiveUpdateGuild( string res )
	{
		MessageControllerNew.Hide();

		JSONNode data = BgServer.HasError( res, true );
		if( data == null ) return;

		if 
		(
			data["Status"].Value != "1"
		)
		{
			MessageControllerNew.ShowMessage
			(
				"Error encountered. Please try again.",
				MessageControllerNew.Type.Close
			);
			return;
		}

		ShowMainGuildPanelButtonClick();
	}

	/// <summary>
	/// Escape closes the main panel only when it is fully visible and active. Unlike the close
	/// button, it plays no sound and does not call ResourcesPanel.Show.
	/// </summary>
	void Update()
	{
		if( Input.GetKeyUp( KeyCode.Escape ) )
		{
			if( mainGuildCanvasGroup.alpha == 1 && mainGuildCanvasGroup.gameObject.activeInHierarchy )
			{
				mainGuildCanvasGroup.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Fills every static label plus the information text. The try/catch turns any failure into a
	/// warning, and the labels after the failing line keep their previous text.
	/// </summary>
	public void UpdateUITranslations()
	{
		try
		{
			// Windows: Main
			txtJoinGuildTitle.text 					= LocalizationPackage.Language.Get("Guilds", "Guild");

			// Windows: Search
			txtCreateGuildButton.text 				= LocalizationPackage.Language.Get("CREATE_GUILD", "Guild");
			txtSearchGuildInputPlaceholder.text 	= LocalizationPackage.Language.Get("SEARCH_GUILD", "Guild");
			txtSearchButton.text 					= LocalizationPackage.Language.Get("SEARCH", "Guild");

            // Windows: Select Ranking
            txtSelectRankingButton.text = LocalizationPackage.Language.Get("Ranking", "Guild");
            txtSelectRankingTitle.text = LocalizationPackage.Language.Get("Select Ranking", "Guild");
            txtWeeklyInfamyButton.text = LocalizationPackage.Language.Get("Weekly Infamy", "Guild");
            txtLastWeekInfamyButton.text = LocalizationPackage.Language.Get("Last Week Infamy", "Guild");
            txtTotalInfamyButton.text = LocalizationPackage.Language.Get("Total Infamy", "Guild");
            txtSelectRankingCloseButton.text = LocalizationPackage.Language.Get("CLOSE", "General"); 

			// Windows: Create
			txtCreateGuildTitle.text 				= LocalizationPackage.Language.Get("CREATE_GUILD", "Guild");
			txtEnterGuildName.text 					= LocalizationPackage.Language.Get("ENTER_GUILD_NAME", "Guild");
			txtCreateButton.text 					= LocalizationPackage.Language.Get("CREATE_GUILD", "Guild");
			// The cost is filled into the localized format string, e.g. its {0} placeholder.
			txtCreateGuildCost.text 				= string.Format( LocalizationPackage.Language.Get("CREATING_GUILD_WILL_COST","Guild"), Guild.GUILD_CREATE_COST );

			// Windows: My Guild
			txtMyGuildLeader.text 					= LocalizationPackage.Language.Get("GUILD_MEMBER_RANK1","Guild") + ":";
			txtMyGuildMembers.text 					= LocalizationPackage.Language.Get("MEMBERS", "Guild") + ":";
			txtMyGuildTotalInfamy.text 				= LocalizationPackage.Language.Get("TOTAL_INFAMY", "General") + ":";
			txtMyGuildMinPlayerLevel.text 			= LocalizationPackage.Language.Get("MIN_MEMBER_LVL", "Guild") + ":";
			txtMyGuildMembersButton.text 			= LocalizationPackage.Language.Get("MEMBERS", "Guild");
			txtMyGuildMoreGuildsButton.text 		= LocalizationPackage.Language.Get("MORE_GUILDS", "Guild");
			txtMyGuildLeaveButton.text 				= LocalizationPackage.Language.Get("LEAVE_GUILD", "Guild");
			txtMyGuildDescriptionUpdateButton.text	= LocalizationPackage.Language.Get("UPDATE", "General");
			txtMyGuildMinMemberLevelButton.text		= LocalizationPackage.Language.Get("UPDATE", "General");
			txtMyGuildUpdateButton.text 			= LocalizationPackage.Language.Get("UPDATE", "General");
			txtMyGuildCloseButton.text 				= LocalizationPackage.Language.Get("CLOSE", "General");

			// Windows: Other Guild
			txtOtherGuildLeader.text 				= LocalizationPackage.Language.Get("GUILD_MEMBER_RANK1","Guild") + ":";
			txtOtherGuildMembers.text 				= LocalizationPackage.Language.Get("MEMBERS", "Guild") + ":";
			txtOtherGuildMinPlayerLevel.text 		= LocalizationPackage.Language.Get("MIN_MEMBER_LVL", "Guild") + ":";
			txtOtherGuildMembersButton.text 		= LocalizationPackage.Language.Get("MEMBERS", "Guild");
			txtOtherGuildJoinButton.text 			= LocalizationPackage.Language.Get("JOIN", "Guild");

			// Windows: Members
			txtGuildMembers.text 					= LocalizationPackage.Language.Get("GUILD_MEMBERS", "Guild");

			// Windows: Rankings
			txtGuildInformationTitle.text 			= LocalizationPackage.Language.Get("GUILD_INFORMATION", "Guild");

			// The information text is a numbered rule list. The values from the Guild constants
			// are wrapped in lime color tags.
			string informationText = "1) "
					   	+ string.Format
						(
							LocalizationPackage.Language.Get("TO_CREATE_A_NEW_GUILD", "Guild"),
							"<color=lime>" + Guild.GUILD_CREATE_MIN_LEVEL + "</color>"
						) + "\n";
			informationText += "2) " 
						+ string.Format
						(
							LocalizationPackage.Language.Get("CREATING_GUILD_WILL_COST", "Guild"),
							"<color=lime>" + string.Format("{0:n0}", Guild.GUILD_CREATE_COST) + "</color>"
						) + "\n";
			informationText += "3) "
						+ string.Format
						(
							LocalizationPackage.Language.Get("A_GUILD_CAN_HAVE_MEMBERS", "Guild"),
							"<color=lime>" + Guild.GUILD_MAX_MEMBER_SIZE + "</color>"
						) + "\n\n";

			informationText += "4) " 	+ LocalizationPackage.Language.Get("DIFFERENT_RANKS_IN_GUILD", "Guild") + ":\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("AT_MOST", "Guild") + ": 1 " + LocalizationPackage.Language.Get("GUILD_MEMBER_RANK1", "Guild") + "\n";
			// The counts of one leader and three officers are literal text here and are not read
			// from any constant.
			informationText +=   "• " + LocalizationPackage.Language.Get("AT_MOST", "Guild") + ": 3 " + LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild") + "\n\n";

			informationText += "5) " + LocalizationPackage.Language.Get("GUILD_MEMBER_RANK1", "Guild") + " " + LocalizationPackage.Language.Get("RANK_PRIVILEGES", "Guild") + ":\n";
			informationText +=   "• " + string.Format( LocalizationPackage.Language.Get("CAN_PROMOTE_OTHER_MEMBERS_TO", "Guild"), LocalizationPackage.Language.Get("GUILD_MEMBER_RANK1", "Guild") ) + "\n";
			informationText +=   "• " + string.Format( LocalizationPackage.Language.Get("CAN_PROMOTE_OTHER_MEMBERS_TO", "Guild"), LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild") ) + "\n";
			informationText +=   "• " + string.Format( LocalizationPackage.Language.Get("CAN_DEMOTE_TO", "Guild"), LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild"), LocalizationPackage.Language.Get("GUILD_MEMBER_RANK10", "Guild") ) + "\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("CAN_KICK_MEMBERS", "Guild") + "\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("CAN_SET_MIN_PLAYER_LEVEL_REQUIREMENTS", "Guild") + "\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("CAN_SET_GUILD_DESCRIPTION", "Guild") + "\n\n";

			informationText += "6) " + LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild") + " " + LocalizationPackage.Language.Get("RANK_PRIVILEGES", "Guild") + ":\n";
			informationText +=   "• " + string.Format( LocalizationPackage.Language.Get("CAN_PROMOTE_OTHER_MEMBERS_TO", "Guild"), LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild") ) + "\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("CAN_KICK_MEMBERS", "Guild") + "\n";
			informationText +=   "• " + LocalizationPackage.Language.Get("CAN_SET_GUILD_DESCRIPTION", "Guild") + "\n\n";

			// The inactive-days constants and the officer rank name are filled into the localized
			// format strings.
			informationText += "7) " + string.Format
						(
							LocalizationPackage.Language.Get("LEADERS_WHO_ARE_INACTIVE", "Guild"),
							Guild.GUILD_DEMOTE_LEADER_INACTIVE_DAYS,
							LocalizationPackage.Language.Get("GUILD_MEMBER_RANK2", "Guild")
						) + "\n";
			informationText += "• " + string.Format
						(
							LocalizationPackage.Language.Get("MEMBERS_WHO_ARE_INACTIVE", "Guild"),
							Guild.GUILD_KICK_MEMBER_INACTIVE_DAYS
						) + "\n\n";

			informationText += "• " + LocalizationPackage.Language.Get("IF_LEADER_LEAVE_GUILD", "Guild") + "\n";

			txtGuildInformation.text 				= informationText;
		}
		catch( Exception e )
		{
			Debug.LogWarning(e);
		}
	}
}
