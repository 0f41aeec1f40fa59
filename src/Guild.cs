/*
 * Holds a guild's summary fields with defaults set by the constructor, plus rank codes and guild
 * rule values.
 */
using SimpleJSON;
using UnityEngine;

public class Guild
{
    public int id;
	public string name;
	public string description;
	public string leader_name;	
	public int min_player_level;
	public int member_count;

	public const int GUILD_MEMBER_RANK_LEADER = 1;	
	public const int GUILD_MEMBER_RANK_OFFICER = 2;
	public const int GUILD_MEMBER_RANK_MEMBER = 10;
	
	public Guild(){
		this.id = 0;		
		this.name = string.Empty;
		this.description = string.Empty;
		this.leader_name = string.Empty;
		// Defaults to 1, not 0, unlike the other numeric fields.
		this.min_player_level = 1;
		this.member_count = 0;
	}
		
	
	/// <summary>
	/// Plain static fields rather than const, so they can be reassigned at runtime, unlike the rank
	/// codes above.
	/// </summary>
	public static int GUILD_CREATE_MIN_LEVEL = 10;
	public static int GUILD_JOIN_MIN_LEVEL = 1;
	public static int GUILD_MAX_MEMBER_SIZE = 20;
	public static int GUILD_CREATE_COST = 50000;
	
	public static int GUILD_DEMOTE_LEADER_INACTIVE_DAYS = 30;
	public static int GUILD_KICK_MEMBER_INACTIVE_DAYS = 60;
}
