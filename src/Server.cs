/// <summary>
/// Values as the server sends them.
/// </summary>
public static class Server
{
	// Guild member ranks: a lower number is a higher rank.
	public const int GUILD_MEMBER_RANK_LEADER = Guild.GUILD_MEMBER_RANK_LEADER;
	public const int GUILD_MEMBER_RANK_OFFICER = Guild.GUILD_MEMBER_RANK_OFFICER;
	public const int GUILD_MEMBER_RANK_MEMBER = Guild.GUILD_MEMBER_RANK_MEMBER;
}
