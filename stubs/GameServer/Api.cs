// The stand-in for the game's HTTP server: the paths the scripts call and the data file behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads the data file, or starts an empty one. Its parts: "devices" (device_id to the
        /// device's current user_id), "accounts", "deleted" (deleted accounts, whose ids stay valid
        /// for the device's session), "settings" (by user_id), "orders", "sessions" (seeded by
        /// hand: {"user_id","date":"yyyy-MM-dd","time":"HH:MM:SS","score"}), "next_user_id" and
        /// "next_upload".
        /// </summary>
        void Load()
        {
            data = File.Exists(dataFile) ? JObject.Parse(File.ReadAllText(dataFile)) : new JObject();
            foreach (string part in new[] { "devices", "settings", "accounts", "deleted", "orders", "sessions" })
            {
                if (data[part] == null)
                {
                    data[part] = part == "devices" || part == "settings" ? (JToken)new JObject() : new JArray();
                }
            }
            data["next_user_id"] = data["next_user_id"] ?? 1;
            data["next_upload"] = data["next_upload"] ?? 1;
            Save();
        }

        void Save()
        {
            Directory.CreateDirectory(dataDir);
            File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Returns the result code, or -1 for an unknown path.
        /// </summary>
        int Route(string path, Dictionary<string, string> p, byte[] upload, out JToken result)
        {
            result = null;
            string userId = Get(p, "user_id");
            string eId = Get(p, "e_id");
            JObject user = userId == "" ? null : Accounts().FirstOrDefault(a => (string)a["user_id"] == userId);
            JObject issued = user ?? ((JArray)data["deleted"]).OfType<JObject>().FirstOrDefault(a => (string)a["user_id"] == userId);
            if (eId != "" && (issued == null || (string)issued["e_id"] != eId))
            {
                return INVALID_USER;
            }

            string device = Get(p, "device_id");
            JObject account;
            switch (path)
            {
                case "proc/register":
                    if (device == "")
                    {
                        return FAIL;
                    }
                    if (data["devices"][device] == null)
                    {
                        data["devices"][device] = "";
                        Save();
                    }
                    account = Current(device);
                    result = account;
                    return account == null ? NOT_EXISTS : SUCCESS;

                case "user/deviceAccountInfo":
                    result = new JArray(Accounts().Where(a => (string)a["device_id"] == device));
                    return SUCCESS;

                case "user/selectUserAccount":
                    account = Find(device, Get(p, "user_name"));
                    if (account == null)
                    {
                        return NOT_EXISTS;
                    }
                    data["devices"][device] = (string)account["user_id"];
                    Save();
                    result = account;
                    return SUCCESS;

                case "user/plusAccount":
                    if (device == "" || Get(p, "user_name") == "")
                    {
                        return FAIL;
                    }
                    if (Find(device, Get(p, "user_name")) != null)
                    {
                        return ALREADY_EXISTS;
                    }
                    account = new JObject();
                    account["user_id"] = data["next_user_id"].ToString();
                    account["e_id"] = Guid.NewGuid().ToString("N");
                    account["device_id"] = device;
                    account["user_name"] = Get(p, "user_name");
                    account["age"] = Get(p, "age");
                    account["gender"] = Get(p, "gender");
                    account["profile_url"] = Get(p, "profile_url");
                    data["next_user_id"] = (int)data["next_user_id"] + 1;
                    ((JArray)data["accounts"]).Add(account);
                    data["devices"][device] = (string)account["user_id"];
                    Save();
                    result = account;
                    return SUCCESS;

                case "user/get":
                    result = user;
                    return user == null ? NOT_EXISTS : SUCCESS;

                case "user/update":
                    // A new name is the device's current account renamed, the one last selected.
                    return Change(Find(device, Get(p, "user_name")) ?? Current(device), p);

                case "user/userAccountUpdate":
                    return Change(Find(device, Get(p, "preUser_name")), p);

                case "user/delete":
                    account = Find(device, Get(p, "user_name"));
                    if (account == null)
                    {
                        return NOT_EXISTS;
                    }
                    account.Remove();  // The device's current account falls back in Current.
                    ((JArray)data["deleted"]).Add(account);
                    Save();
                    return SUCCESS;

                case "member/getSetting":
                    result = Settings(userId);
                    return SUCCESS;

                case "member/setSetting":
                    if (user == null)
                    {
                        return NOT_EXISTS;
                    }
                    JObject settings = Settings(userId);
                    foreach (JProperty field in settings.Properties())
                    {
                        if (p.ContainsKey(field.Name))
                        {
                            field.Value = p[field.Name];
                        }
                    }
                    data["settings"][userId] = settings;
                    Save();
                    return SUCCESS;

                case "score/getMonthScore":
                    DateTime month = DateTime.Today.AddMonths(Get(p, "param") == "prev" ? -1 : 0);
                    string who = Get(p, "realUser_id") != "" ? Get(p, "realUser_id") : userId;
                    result = new JArray(Days(who, month.ToString("yyyy-MM-", Invariant)).Select(d => Row(d.Key, d.ToList())));
                    return SUCCESS;

                case "score/getRankList":
                    // The user is the session's device's current account, the one last selected.
                    account = issued == null ? null : Current((string)issued["device_id"]);
                    if (account == null)
                    {
                        return NOT_EXISTS;
                    }
                    string today = DateTime.Today.ToString("yyyy-MM-dd", Invariant);
                    IGrouping<int, JObject> day = Days((string)account["user_id"], today).FirstOrDefault();
                    result = new JObject(new JProperty("my_rank", Row(DateTime.Today.Day, day == null ? new List<JObject>() : day.ToList())));
                    return SUCCESS;

                case "upload/profile":
                    if (upload == null || upload.Length == 0)
                    {
                        return FAIL;
                    }
                    // Each picture gets its own name, so a new one never replaces another account's.
                    string relative = "upload/profile/" + data["next_upload"] + ".png";
                    data["next_upload"] = (int)data["next_upload"] + 1;
                    Directory.CreateDirectory(Path.Combine(dataDir, "upload", "profile"));
                    File.WriteAllBytes(Path.Combine(dataDir, relative), upload);
                    Save();
                    result = relative;
                    return SUCCESS;

                case "user/sendMail":
                    JObject order = new JObject();
                    foreach (string field in new[] { "email", "name", "adress", "item", "user_id" })
                    {
                        order[field] = Get(p, field);
                    }
                    order["date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Invariant);
                    ((JArray)data["orders"]).Add(order);
                    Save();
                    return SUCCESS;
            }
            return -1;
        }

        static string Get(Dictionary<string, string> p, string name)
        {
            string value;
            return p.TryGetValue(name, out value) ? value : "";
        }

        IEnumerable<JObject> Accounts()
        {
            return ((JArray)data["accounts"]).OfType<JObject>();
        }

        JObject Find(string device, string userName)
        {
            return Accounts().FirstOrDefault(a => (string)a["device_id"] == device && (string)a["user_name"] == userName);
        }

        /// <summary>
        /// The device's current account; when it is gone, the device's first one.
        /// </summary>
        JObject Current(string device)
        {
            string userId = (string)data["devices"][device] ?? "";
            return Accounts().FirstOrDefault(a => (string)a["user_id"] == userId && (string)a["device_id"] == device)
                ?? Accounts().FirstOrDefault(a => (string)a["device_id"] == device);
        }

        /// <summary>
        /// Applies user_name, age, gender and profile_url; a new name must not be taken on the
        /// device.
        /// </summary>
        int Change(JObject account, Dictionary<string, string> p)
        {
            if (account == null)
            {
                return NOT_EXISTS;
            }
            string newName = Get(p, "user_name");
            if (newName != "" && newName != (string)account["user_name"] && Find((string)account["device_id"], newName) != null)
            {
                return ALREADY_EXISTS;
            }
            foreach (string field in new[] { "user_name", "age", "gender", "profile_url" })
            {
                if (Get(p, field) != "")
                {
                    account[field] = Get(p, field);
                }
            }
            Save();
            return SUCCESS;
        }

        JObject Settings(string userId)
        {
            JObject settings = JObject.Parse("{\"use_sound\":\"1\",\"use_pvp_noti\":\"1\",\"use_chocobar\":\"1\",\"is_agree\":\"0\"}");
            settings.Merge(userId == "" ? null : data["settings"][userId]);
            return settings;
        }

        /// <summary>
        /// The user's sessions whose date starts with the prefix, by day of the month, each day's
        /// sessions in time order.
        /// </summary>
        IEnumerable<IGrouping<int, JObject>> Days(string userId, string datePrefix)
        {
            return ((JArray)data["sessions"]).OfType<JObject>()
                .Where(s => userId != "" && (string)s["user_id"] == userId && DayOf(s) > 0)
                .Where(s => ((string)s["date"]).StartsWith(datePrefix, StringComparison.Ordinal))
                .OrderBy(s => (string)s["time"], StringComparer.Ordinal)
                .GroupBy(DayOf)
                .OrderBy(g => g.Key);
        }

        /// <summary>
        /// The day of the month of a session's "yyyy-MM-dd" date, or 0 when it is malformed.
        /// </summary>
        static int DayOf(JObject session)
        {
            DateTime date;
            bool ok = DateTime.TryParseExact((string)session["date"], "yyyy-MM-dd", Invariant, DateTimeStyles.None, out date);
            return ok ? date.Day : 0;
        }

        /// <summary>
        /// One calendar row: count is the number of sessions plus one, as the calendar expects,
        /// with the scores and times of the first three sessions.
        /// </summary>
        static JObject Row(int day, List<JObject> sessions)
        {
            JObject row = new JObject();
            row["day"] = day.ToString();
            row["count"] = (sessions.Count + 1).ToString();
            for (int i = 0; i < 3; i++)
            {
                row["score_" + (i + 1)] = i < sessions.Count ? (sessions[i]["score"] ?? "0").ToString() : "0";
                row["time_" + (i + 1)] = i < sessions.Count ? (string)sessions[i]["time"] ?? "" : "";
            }
            return row;
        }
    }
}
