/*
 * Holds a player's PvP standing for one week: rank, tier and points. init copies only the keys
 * present in the JSON, so absent keys keep their earlier or zero values.
 */
using SimpleJSON;

public class PlayerPvpWeeklyRank
{
    public int id;
    public int week;
    public int rank;
    public int tier;
    public int point;
    public PlayerPvpWeeklyRank()
    {

    }

    public int Id()
    {
        return this.id;
    }

    public void init(JSONNode json)
    {
        if (json["Id"] != null)
            this.id = json["Id"].AsInt;
        if (json["Week"] != null)
            this.week = json["Week"].AsInt;
        if (json["Rank"] != null)
            this.rank = json["Rank"].AsInt;
        if (json["Tier"] != null)
            this.tier = json["Tier"].AsInt;
        if (json["Point"] != null)
            this.point = json["Point"].AsInt;
    }
}
