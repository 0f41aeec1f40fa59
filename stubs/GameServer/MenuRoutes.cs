// Stand-in for the game's HTTP server: the main menu's endpoints (rename, language, referrals, inbox, announcements).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        // Referrals: the credits a new player gets for someone's code, and the premium currency the code's owner
        // earns for each, up to the limit.
        const int ReferralCredits = 5000, ReferralReward = 50, ReferralLimit = 10, RenameTokenItem = 700;
        readonly Dictionary<Account, Account> referrer = new Dictionary<Account, Account>();

        void AddMenuRoutes()
        {
            routes["player/rename"] = Signed(Rename);
            routes["player/settings/lang"] = Signed(r => { r.Player.Me["Language"] = r["lang"]; return new JObject { { "Status", 1 } }; });
            routes["referral/status"] = Signed(r => new JObject { { "Status", referrer.ContainsKey(r.Player) ? "Referred" : "Eligible" } });
            routes["referral/count"] = Signed(r => new JObject {
                { "ReferralCount", referrer.Values.Count(a => a == r.Player) }, { "ReferralLimit", ReferralLimit }, { "ReferralReward", ReferralReward } });
            routes["referral/send"] = Signed(SendReferral);
            routes["player/inbox/get"] = Signed(r => Inbox(r.Player));
            routes["player/inbox/delete"] = Signed(DeleteMail);
            routes["player/inbox/claim"] = Signed(ClaimMail);
            routes["announcement/get"] = Signed(r => Table("announcement"));
        }

        /// <summary>Form {token, name, mode}: mode "token" spends one rename token (item 700), else its Price in premium
        /// currency. A blank name or one another player has is refused. {"Status":1,"NewName":..,"TokenCost"|"CurrencyCost":n}.</summary>
        object Rename(Request r)
        {
            string name = (r["name"] ?? "").Trim();
            if (name == "") return Error("Please enter a valid name.");
            if (byToken.Values.Any(a => a != r.Player && (string)a.Me["Name"] == name)) return Error("This name is already taken.");
            JObject me = r.Player.Me, reply = new JObject { { "Status", 1 }, { "NewName", name } };
            if (r["mode"] == "token")
            {
                JToken token = List(r.Player, "Inventories").FirstOrDefault(i => (int)i["ItemId"] == RenameTokenItem);
                if (token == null) return Error("You have no name change token.");
                token.Remove();
                reply["TokenCost"] = 1;
            }
            else
            {
                int price = (int)Row("misc", RenameTokenItem)["Price"];
                if ((int)me["CurrencyPremium"] < price) return Error("Not enough Unobtainium.");
                me["CurrencyPremium"] = (int)me["CurrencyPremium"] - price;
                reply["CurrencyCost"] = price;
            }
            me["Name"] = name;
            return reply;
        }

        /// <summary>Form {token, referral, flag}: another player's code, once per player; {"Status":1,"CreditsGained":n}.</summary>
        object SendReferral(Request r)
        {
            Account owner = byToken.Values.FirstOrDefault(a => (string)a.Me["Code"] == (r["referral"] ?? "").Trim());
            if (referrer.ContainsKey(r.Player)) return Error("You have already used a referral code.");
            if (owner == null) return Error("Invalid referral code.");
            if (owner == r.Player) return Error("You cannot use your own referral code.");
            if (referrer.Values.Count(a => a == owner) < ReferralLimit) owner.Me["CurrencyPremium"] = (int)owner.Me["CurrencyPremium"] + ReferralReward;
            referrer[r.Player] = owner;
            r.Player.Me["CurrencyIngame"] = (int)r.Player.Me["CurrencyIngame"] + ReferralCredits;
            return new JObject { { "Status", 1 }, { "CreditsGained", ReferralCredits } };
        }

        /// <summary>The player's mail: [{"Id","Sender","Message","Time","Reward":"<resource type>:<qty>" or "","Claimed"}];
        /// it starts with a welcome gift of 1,000 credits.</summary>
        JArray Inbox(Account a)
        {
            if (a.Data["Inbox"] != null) return (JArray)a.Data["Inbox"];
            a.Data["Inbox"] = new JArray();
            return SendMail(a, "Fleet Command", "Welcome aboard, Captain. Here is something to get you started.", "1:1000").Parent as JArray;
        }

        /// <summary>Puts a message in the player's inbox (reward as achievements give it, e.g. "1:500" for 500 credits).</summary>
        public JObject SendMail(Account a, string sender, string message, string reward = "")
        {
            lock (gate)
            {
                var mail = new JObject { { "Id", NewId() }, { "Sender", sender }, { "Message", message }, { "Time", IsoTime(Now) }, { "Reward", reward }, { "Claimed", false } };
                Inbox(a).Add(mail);
                return mail;
            }
        }

        JObject Mail(Request r) { return Inbox(r.Player).Children<JObject>().FirstOrDefault(m => (string)m["Id"] == r["msgId"]); }

        /// <summary>Form {token, msgId}: removes the message; {"Status":1}.</summary>
        object DeleteMail(Request r)
        {
            JObject mail = Mail(r);
            if (mail == null) return Error("Message not found.");
            mail.Remove();
            return new JObject { { "Status", 1 } };
        }

        /// <summary>Form {token, msgId}: pays the message's reward once, with the gain keys of an achievement reward
        /// ("CreditsGain", "MineralGain", ...); {"Status":1,...}.</summary>
        object ClaimMail(Request r)
        {
            JObject mail = Mail(r);
            if (mail == null) return Error("Message not found.");
            string reward = (string)mail["Reward"];
            if ((bool)mail["Claimed"] || string.IsNullOrEmpty(reward)) return Error("There is nothing to claim.");
            string[] keys = rewardKeys[int.Parse(reward.Split(':')[0]) - 1];
            int qty = int.Parse(reward.Split(':')[1]);
            if (keys[0].StartsWith("Energy")) Regen(r.Player);
            r.Player.Me[keys[0]] = (int)r.Player.Me[keys[0]] + qty;
            if (keys[0].StartsWith("Energy")) Regen(r.Player);
            mail["Claimed"] = true;
            return new JObject { { "Status", 1 }, { keys[1], qty } };
        }
    }
}
