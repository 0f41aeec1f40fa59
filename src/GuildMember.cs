/*
 * Records one user's membership in a guild, read from JSON.
 */
using SimpleJSON;
using UnityEngine;

public class GuildMember
{
	public int id;
	public long user_id;
	public int guild_id;
	public int rank;
	public string guild_name;
	
	/// <summary>
	/// These defaults stay for any key init does not find.
	/// </summary>
	public GuildMember(){
		this.id = 0;
		this.user_id = 0;
		this.guild_id = 0;
		this.rank = 0;
		this.guild_name = string.Empty;
	}
	
	public void init(JSONNode json)
	{
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
		}
		if (json["UserId"] != null) {
			// Read with AsLong to match the 64-bit field; the other ids are int.
			user_id = json["UserId"].AsLong;
		}
		if (json["GuildId"] != null) {
			guild_id = json["GuildId"].AsInt;
		}
		if (json["Rank"] != null) {
			rank = json["Rank"].AsInt;
		}
		if (json["GuildName"] != null) {
			this.guild_name = json["GuildName"].Value;
		}
	}

}
