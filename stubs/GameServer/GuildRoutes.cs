// Stand-in for the game's HTTP server: the guild endpoints (search, rankings, details, create, join, leave, members, ranks).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        // Member ranks as the client's Guild class numbers them (a lower number is a higher rank).
        const int Leader = 1, Officer = 2, Member = 10, MaxOfficers = 3;

        /// <summary>A guild: its settings and its members by user id (rank, join time, infamy at the week's start).</summary>
        class GuildRecord
        {
            public int Id;
            public string Name, Description = "";
            public int MinPlayerLevel = 1;
            public long Week;          // the week (Now / 7 days) the weekly points count from
            public int LastWeekPoints;
            public readonly Dictionary<long, GuildSeat> Seats = new Dictionary<long, GuildSeat>();
        }

        class GuildSeat { public Account Player; public int Rank; public long Joined; public int WeekBase; }

        readonly List<GuildRecord> guilds = new List<GuildRecord>();

        void AddGuildRoutes()
        {
            routes["guild/search"] = Signed(GuildSearch);
            routes["guild/ranking/total_infamy"] = r => GuildRanking("TotalInfamy", g => Infamy(g));
            routes["guild/ranking/current_week_pvp_point"] = r => GuildRanking("CurrentWeekPvpPoint", g => WeekPoints(g));
            routes["guild/ranking/last_week_pvp_point"] = r => GuildRanking("LastWeekPvpPoint", g => { WeekPoints(g); return g.LastWeekPoints; });
            routes["guild/details"] = Signed(GuildDetails);
            routes["guild/create"] = Signed(GuildCreate);
            routes["guild/join"] = Signed(GuildJoin);
            routes["guild/leave"] = Signed(GuildLeave);
            routes["guild/members"] = Signed(GuildMembers);
            routes["guild/kick"] = Signed(GuildKick);
            routes["guild/update"] = Signed(GuildUpdate);
            routes["guild/update_member_rank"] = Signed(GuildUpdateMemberRank);
        }

        static JObject Ok() { return new JObject { { "Status", "1" } }; }

        static long UserId(Account a) { return (long)a.Me["Id"]; }

        GuildRecord GuildOf(Account a) { return guilds.FirstOrDefault(g => g.Seats.ContainsKey(UserId(a))); }

        static int Infamy(GuildRecord g) { return g.Seats.Values.Sum(s => (int?)s.Player.Me["PvpPoint"] ?? 0); }

        /// <summary>Infamy gained by the members since the week began; a new week keeps the ended one's sum.</summary>
        int WeekPoints(GuildRecord g)
        {
            long week = Now / (7 * 86400);
            if (week != g.Week)
            {
                int ended = g.Seats.Values.Sum(s => ((int?)s.Player.Me["PvpPoint"] ?? 0) - s.WeekBase);
                g.LastWeekPoints = week == g.Week + 1 ? ended : 0;
                g.Week = week;
                foreach (GuildSeat s in g.Seats.Values) s.WeekBase = (int?)s.Player.Me["PvpPoint"] ?? 0;
            }
            return g.Seats.Values.Sum(s => ((int?)s.Player.Me["PvpPoint"] ?? 0) - s.WeekBase);
        }

        /// <summary>The player's membership as player/data sends it ("GuildMember"), and as guild/details echoes it.</summary>
        void SetMembership(Account a, GuildRecord g, int rank)
        {
            if (g == null) a.Data.Remove("GuildMember");
            else a.Data["GuildMember"] = new JObject { { "UserId", UserId(a) }, { "GuildId", g.Id }, { "Rank", rank }, { "GuildName", g.Name } };
        }

        void Seat(GuildRecord g, Account a, int rank)
        {
            WeekPoints(g);
            g.Seats[UserId(a)] = new GuildSeat { Player = a, Rank = rank, Joined = Now, WeekBase = (int?)a.Me["PvpPoint"] ?? 0 };
            SetMembership(a, g, rank);
        }

        void SetRank(GuildRecord g, GuildSeat s, int rank)
        {
            s.Rank = rank;
            SetMembership(s.Player, g, rank);
        }

        void Unseat(GuildRecord g, Account a)
        {
            g.Seats.Remove(UserId(a));
            SetMembership(a, null, 0);
            if (g.Seats.Count == 0) guilds.Remove(g);
            // A leader who leaves hands the guild to the highest-ranked, longest-standing member.
            else if (!g.Seats.Values.Any(s => s.Rank == Leader))
                SetRank(g, g.Seats.Values.OrderBy(s => s.Rank).ThenBy(s => s.Joined).First(), Leader);
        }

        JObject GuildRow(GuildRecord g)
        {
            return new JObject { { "Id", g.Id }, { "GuildName", g.Name }, { "MemberCount", g.Seats.Count }, { "TotalInfamy", Infamy(g) }, { "MinPlayerLevel", g.MinPlayerLevel } };
        }

        object GuildSearch(Request r)
        {
            string name = (r["name"] ?? "").Trim();
            var list = new JArray(guilds.Where(g => g.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(GuildRow));
            JObject reply = Ok();
            reply["GuildList"] = list;
            return reply;
        }

        object GuildRanking(string key, Func<GuildRecord, int> score)
        {
            JObject reply = Ok();
            reply["GuildList"] = new JArray(guilds.Select(g => new { g, s = score(g) }).OrderByDescending(x => x.s).ThenBy(x => x.g.Id).Take(50)
                .Select(x => new JObject { { "Id", x.g.Id }, { "GuildName", x.g.Name }, { key, x.s } }));
            return reply;
        }

        object GuildDetails(Request r)
        {
            GuildRecord g = guilds.FirstOrDefault(x => x.Id == r.Int("guild_id"));
            if (g == null) return Error("This guild no longer exists.");
            GuildSeat leader = g.Seats.Values.FirstOrDefault(s => s.Rank == Leader);
            JObject row = GuildRow(g);
            row["Description"] = g.Description;
            row["LeaderName"] = leader == null ? "" : (string)leader.Player.Me["Name"];
            JObject reply = Ok();
            reply["Guild"] = row;
            // The asker's own membership, so that a rank changed by others reaches the client.
            if (r["user_id"] != null)
            {
                GuildRecord mine = GuildOf(r.Player);
                reply["GuildMember"] = new JObject { { "GuildId", mine == null ? 0 : mine.Id }, { "Rank", mine == null ? 0 : mine.Seats[UserId(r.Player)].Rank } };
            }
            return reply;
        }

        object GuildCreate(Request r)
        {
            JObject me = r.Player.Me;
            string name = (r["name"] ?? "").Trim();
            int cost = (int)Prop("guild_create_cost");
            if (GuildOf(r.Player) != null) return Error("You are already in a guild.");
            if ((int)me["Level"] < (int)Prop("guild_create_min_level")) return Error("You need level " + Prop("guild_create_min_level") + " to create a guild.");
            if ((int)me["CurrencyIngame"] < cost) return Error("Insufficient credits.");
            if (name == "") return Error("Enter a guild name.");
            if (guilds.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))) return Error("That guild name is taken.");
            var guild = new GuildRecord { Id = guilds.Count == 0 ? 1 : guilds.Max(g => g.Id) + 1, Name = name, Week = Now / (7 * 86400) };
            guilds.Add(guild);
            me["CurrencyIngame"] = (int)me["CurrencyIngame"] - cost;
            Seat(guild, r.Player, Leader);
            JObject reply = Ok();
            reply["Guild"] = new JObject { { "Id", guild.Id } };
            reply["GuildLeader"] = new JObject { { "Rank", Leader }, { "UserId", UserId(r.Player) } };
            return reply;
        }

        object GuildJoin(Request r)
        {
            GuildRecord g = guilds.FirstOrDefault(x => x.Id == r.Int("guild_id"));
            int level = (int)r.Player.Me["Level"];
            if (GuildOf(r.Player) != null) return Error("You are already in a guild.");
            if (g == null) return Error("This guild no longer exists.");
            if (g.Seats.Count >= (int)Prop("guild_max_member_size")) return Error("This guild is full.");
            if (level < (int)Prop("guild_join_min_level") || level < g.MinPlayerLevel) return Error("Your level is too low to join this guild.");
            Seat(g, r.Player, Member);
            JObject reply = Ok();
            reply["NewGuild"] = new JObject { { "Id", g.Id } };
            return reply;
        }

        object GuildLeave(Request r)
        {
            GuildRecord g = GuildOf(r.Player);
            if (g == null) return Error("You are not in a guild.");
            Unseat(g, r.Player);
            return Ok();
        }

        object GuildMembers(Request r)
        {
            GuildRecord g = guilds.FirstOrDefault(x => x.Id == r.Int("guild_id"));
            if (g == null) return Error("This guild no longer exists.");
            JObject reply = Ok();
            reply["MemberList"] = new JArray(g.Seats.Values.OrderBy(s => s.Rank).ThenBy(s => s.Joined).Select(s => new JObject {
                { "UserId", UserId(s.Player) }, { "Rank", s.Rank }, { "Name", s.Player.Me["Name"] },
                { "LastLogin", (string)s.Player.Me["LastLogin"] ?? (string)s.Player.Me["CreatedDate"] }, { "JoinDate", IsoTime(s.Joined) },
                { "Level", s.Player.Me["Level"] }, { "Infamy", s.Player.Me["PvpPoint"] }, { "Profile", s.Player.Me["Profile"] } }));
            return reply;
        }

        /// <summary>The asker's seat and the named member's seat in the asker's guild, or an error message.</summary>
        string Seats(Request r, out GuildRecord g, out GuildSeat mine, out GuildSeat target)
        {
            g = GuildOf(r.Player);
            mine = target = null;
            if (g == null) return "You are not in a guild.";
            mine = g.Seats[UserId(r.Player)];
            if (!g.Seats.TryGetValue(r.Long("member_user_id"), out target) || target == mine) return "That player is not a member of your guild.";
            return null;
        }

        object GuildKick(Request r)
        {
            GuildRecord g; GuildSeat mine, target;
            string refused = Seats(r, out g, out mine, out target);
            if (refused != null) return Error(refused);
            if (mine.Rank > Officer || target.Rank <= mine.Rank) return Error("Your rank cannot kick this member.");
            Unseat(g, target.Player);
            return Ok();
        }

        /// <summary>Leader only: member to officer (at most MaxOfficers), officer to member, officer to leader (the leader
        /// becomes an officer).</summary>
        object GuildUpdateMemberRank(Request r)
        {
            GuildRecord g; GuildSeat mine, target;
            string refused = Seats(r, out g, out mine, out target);
            if (refused != null) return Error(refused);
            int rank = r.Int("new_rank");
            if (mine.Rank != Leader) return Error("Only the leader can change ranks.");
            if (rank == Leader && target.Rank == Officer) { SetRank(g, target, Leader); SetRank(g, mine, Officer); }
            else if (rank == Officer && target.Rank == Member)
            {
                if (g.Seats.Values.Count(s => s.Rank == Officer) >= MaxOfficers) return Error("A guild can have at most " + MaxOfficers + " officers.");
                SetRank(g, target, Officer);
            }
            else if (rank == Member && target.Rank == Officer) SetRank(g, target, Member);
            else return Error("That rank change is not allowed.");
            return Ok();
        }

        /// <summary>Leader: description and minimum level; officer: description only.</summary>
        object GuildUpdate(Request r)
        {
            GuildRecord g = GuildOf(r.Player);
            if (g == null) return Error("You are not in a guild.");
            int rank = g.Seats[UserId(r.Player)].Rank, minLevel;
            string description = r["description"] ?? "";
            if (!int.TryParse(r["min_player_level"], out minLevel) || minLevel < 1) return Error("Enter a minimum level of 1 or more.");
            if (description.Length > 255) return Error("The description is too long.");
            if (rank > Officer || (rank == Officer && minLevel != g.MinPlayerLevel)) return Error("Your rank cannot change this.");
            g.Description = description;
            g.MinPlayerLevel = minLevel;
            return Ok();
        }
    }
}
