// Stand-in for the game server's client library: every call is answered at once by the in-process server (BackendServer).
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using static BackEnd.BackendServer;

namespace BackEnd
{
    public static class Backend
    {
        public static bool IsInitialized => initialized;

        public static void Initialize(Action callback)
        {
            initialized = Load();
            callback?.Invoke();
        }

        public static class BMember
        {
            public static BackendReturnObject AuthorizeFederation(string token, FederationType type, string etc)
            {
                if (string.IsNullOrEmpty(token)) return Fail("401", "BadUnauthorizedException", "bad token");
                var key = type + ":" + token;
                var a = State.accounts.FirstOrDefault(x => x.token == key);
                if (a != null)
                {
                    me = a;
                    return Ok(null);
                }
                me = NewAccount("google");
                me.token = key;
                return Done("201");
            }

            public static BackendReturnObject CustomSignUp(string id, string password, string etc)
            {
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password)) return Fail("400", "BadParameterException", "bad id or password");
                if (State.accounts.Any(x => x.customId == id)) return Fail("409", "DuplicatedParameterException", "duplicated customId");
                me = NewAccount("customSignUp");
                me.customId = id;
                me.password = password;
                return Done("201");
            }

            public static BackendReturnObject CustomLogin(string id, string password, string etc)
            {
                var a = State.accounts.FirstOrDefault(x => x.customId == id);
                if (a == null) return Fail("401", "BadUnauthorizedException", "bad customId");
                if (a.password != password) return Fail("401", "BadUnauthorizedException", "bad customPassword");
                me = a;
                return Ok(null);
            }

            static ServerAccount NewAccount(string type)
            {
                var a = new ServerAccount { inDate = NewInDate(), gamerId = "gamer" + (State.accounts.Count + 1), subscriptionType = type };
                State.accounts.Add(a);
                return a;
            }

            public static BackendReturnObject CreateNickname(bool isAsync, string nickname) => SetNickname(nickname);
            public static BackendReturnObject UpdateNickname(bool isAsync, string nickname) => SetNickname(nickname);

            static BackendReturnObject SetNickname(string nickname) => SignedIn(a =>
            {
                if (string.IsNullOrWhiteSpace(nickname) || nickname.Length > 20 || nickname.Trim() != nickname)
                    return Fail("400", "UndefinedParameterException", "bad nickname");
                if (State.accounts.Any(x => x.nickname == nickname)) return Fail("409", "DuplicatedParameterException", "duplicated nickname");
                a.nickname = nickname;
                return Done();
            });

            public static BackendReturnObject GetUserInfo() => SignedIn(a =>
            {
                var row = Obj();
                row["gamerId"] = a.gamerId;
                row["nickname"] = a.nickname;
                row["inDate"] = a.inDate;
                row["subscriptionType"] = a.subscriptionType;
                var j = Obj();
                j["row"] = row;
                return Ok(j);
            });
        }

        public static class GameInfo
        {
            public static BackendReturnObject Insert(string table, Param param) => SignedIn(a =>
            {
                var row = Obj();
                var inDate = NewInDate();
                row["inDate"] = S(inDate);
                foreach (var kv in param.GetValue())
                    if (kv.Key != "inDate") row[kv.Key] = Param.Cell(kv.Value);
                State.rows.Add(new ServerRow { table = table, owner = a.inDate, data = row.ToJson() });
                Save();
                var j = Obj();
                j["inDate"] = inDate;
                return Ok(j);
            });

            public static BackendReturnObject Update(string table, string inDate, Param param) => SignedIn(a =>
            {
                foreach (var r in State.rows.Where(r => r.table == table && r.owner == a.inDate))
                {
                    var row = JsonMapper.ToObject(r.data);
                    if ((string)row["inDate"]["S"] != inDate) continue;
                    foreach (var kv in param.GetValue())
                        if (kv.Key != "inDate") row[kv.Key] = Param.Cell(kv.Value);
                    r.data = row.ToJson();
                    return Done();
                }
                return NotFound("row");
            });

            public static BackendReturnObject GetPrivateContents(string table) => SignedIn(a => Ok(TableRows(table, a.inDate)));

            public static BackendReturnObject GetPublicContentsByGamerIndate(string table, string gamerInDate) => Ok(TableRows(table, gamerInDate));

            static JsonData TableRows(string table, string owner) =>
                Rows(State.rows.Where(r => r.table == table && r.owner == owner).Select(r => JsonMapper.ToObject(r.data)));

            /// <summary>
            /// In this stub every callback overload calls its callback before it returns. In the
            /// SDK, callback calls are asynchronous and the callback comes later, so waits such as
            /// the loop in UIMain.TBCCunsume never yield here.
            /// </summary>
            public static void Insert(string table, Param param, Action<BackendReturnObject> callback) => callback(Insert(table, param));
            public static void Update(string table, string inDate, Param param, Action<BackendReturnObject> callback) => callback(Update(table, inDate, param));
            public static void GetPrivateContents(string table, Action<BackendReturnObject> callback) => callback(GetPrivateContents(table));
            public static void GetPublicContentsByGamerIndate(string table, string gamerInDate, Action<BackendReturnObject> callback) =>
                callback(GetPublicContentsByGamerIndate(table, gamerInDate));
        }

        public static class Social
        {
            public static BackendReturnObject GetGamerIndateByNickname(string nickname)
            {
                var rows = new List<JsonData>();
                var a = string.IsNullOrEmpty(nickname) ? null : State.accounts.FirstOrDefault(x => x.nickname == nickname);
                if (a != null)
                {
                    var row = Obj();
                    row["inDate"] = S(a.inDate);
                    rows.Add(row);
                }
                return Ok(Rows(rows));
            }

            public static void GetGamerIndateByNickname(string nickname, Action<BackendReturnObject> callback) => callback(GetGamerIndateByNickname(nickname));

            static JsonData GamerRow(string gamerInDate, string createdAt)
            {
                var row = Obj();
                row["nickname"] = S(Find(gamerInDate)?.nickname ?? "");
                row["inDate"] = S(gamerInDate);
                row["createdAt"] = S(createdAt);
                return row;
            }

            public static class Friend
            {
                public static BackendReturnObject GetFriendList() => SignedIn(a =>
                    Ok(Rows(State.friends.Where(f => f.from == a.inDate || f.to == a.inDate)
                        .Select(f => GamerRow(f.from == a.inDate ? f.to : f.from, f.inDate)))));

                public static BackendReturnObject GetReceivedRequestList() => SignedIn(a =>
                    Ok(Rows(State.requests.Where(r => r.to == a.inDate).Select(r => GamerRow(r.from, r.inDate)))));

                public static BackendReturnObject GetSentRequestList() => SignedIn(a =>
                    Ok(Rows(State.requests.Where(r => r.from == a.inDate).Select(r => GamerRow(r.to, r.inDate)))));

                public static BackendReturnObject RequestFriend(string gamerInDate) => SignedIn(a =>
                {
                    if (Find(gamerInDate) == null) return NotFound("gamer");
                    if (gamerInDate == a.inDate) return Fail("400", "BadParameterException", "cannot request oneself");
                    if (Friendship(a.inDate, gamerInDate) != null || Request(a.inDate, gamerInDate) != null || Request(gamerInDate, a.inDate) != null)
                        return Fail("409", "DuplicatedParameterException", "already requested or friends");
                    if (State.requests.Count(r => r.to == gamerInDate) >= 100) return Fail("412", "PreconditionFailed", "receiver's request list is full");
                    State.requests.Add(new ServerLink { from = a.inDate, to = gamerInDate, inDate = NewInDate() });
                    return Done();
                });

                public static BackendReturnObject RevokeSentRequest(string gamerInDate) => SignedIn(a => Remove(State.requests, Request(a.inDate, gamerInDate), "request"));

                public static BackendReturnObject RejectFriend(string gamerInDate) => SignedIn(a => Remove(State.requests, Request(gamerInDate, a.inDate), "request"));

                public static BackendReturnObject AcceptFriend(string gamerInDate) => SignedIn(a =>
                {
                    var r = Request(gamerInDate, a.inDate);
                    if (r == null) return NotFound("request");
                    State.requests.Remove(r);
                    State.friends.Add(new ServerLink { from = gamerInDate, to = a.inDate, inDate = NewInDate() });
                    return Done();
                });

                public static BackendReturnObject BreakFriend(string gamerInDate) => SignedIn(a => Remove(State.friends, Friendship(a.inDate, gamerInDate), "friend"));

                static ServerLink Request(string from, string to) => State.requests.FirstOrDefault(r => r.from == from && r.to == to);

                static ServerLink Friendship(string x, string y) =>
                    State.friends.FirstOrDefault(f => (f.from == x && f.to == y) || (f.from == y && f.to == x));

                static BackendReturnObject Remove(List<ServerLink> list, ServerLink link, string what)
                {
                    if (link == null) return NotFound(what);
                    list.Remove(link);
                    return Done();
                }

                public static void GetFriendList(Action<BackendReturnObject> callback) => callback(GetFriendList());
                public static void GetReceivedRequestList(Action<BackendReturnObject> callback) => callback(GetReceivedRequestList());
                public static void GetSentRequestList(Action<BackendReturnObject> callback) => callback(GetSentRequestList());
                public static void RequestFriend(string gamerInDate, Action<BackendReturnObject> callback) => callback(RequestFriend(gamerInDate));
                public static void RevokeSentRequest(string gamerInDate, Action<BackendReturnObject> callback) => callback(RevokeSentRequest(gamerInDate));
                public static void RejectFriend(string gamerInDate, Action<BackendReturnObject> callback) => callback(RejectFriend(gamerInDate));
                public static void AcceptFriend(string gamerInDate, Action<BackendReturnObject> callback) => callback(AcceptFriend(gamerInDate));
                public static void BreakFriend(string gamerInDate, Action<BackendReturnObject> callback) => callback(BreakFriend(gamerInDate));
            }

            public static class Message
            {
                public static BackendReturnObject SendMessage(string gamerInDate, string content) => SignedIn(a =>
                {
                    if (Find(gamerInDate) == null) return NotFound("gamer");
                    if (gamerInDate == a.inDate || string.IsNullOrEmpty(content)) return Fail("400", "BadParameterException", "bad receiver or content");
                    State.messages.Add(new ServerLink { from = a.inDate, to = gamerInDate, inDate = NewInDate(), content = content });
                    return Done();
                });

                public static BackendReturnObject GetReceivedMessageList() => SignedIn(a =>
                    Ok(Rows(State.messages.Where(m => m.to == a.inDate).Select(m =>
                    {
                        var row = Obj();
                        row["inDate"] = S(m.inDate);
                        row["content"] = S(m.content);
                        row["nickname"] = S(Find(m.from)?.nickname ?? "");
                        row["senderIndate"] = S(m.from);
                        return row;
                    }))));

                public static BackendReturnObject DeleteReceivedMessage(string messageInDate) => SignedIn(a =>
                {
                    var m = State.messages.FirstOrDefault(x => x.inDate == messageInDate && x.to == a.inDate);
                    if (m == null) return NotFound("message");
                    State.messages.Remove(m);
                    return Done();
                });

                public static void SendMessage(string gamerInDate, string content, Action<BackendReturnObject> callback) => callback(SendMessage(gamerInDate, content));
                public static void GetReceivedMessageList(Action<BackendReturnObject> callback) => callback(GetReceivedMessageList());
                public static void DeleteReceivedMessage(string messageInDate, Action<BackendReturnObject> callback) => callback(DeleteReceivedMessage(messageInDate));
            }
        }

        public static class Rank
        {
            public static BackendReturnObject RankList()
            {
                if (Failing.Contains(nameof(RankList))) return Unavailable();
                var rows = new List<JsonData>();
                foreach (JsonData r in List("ranks"))
                {
                    var row = Obj();
                    row["uuid"] = S((string)r["uuid"]);
                    row["title"] = S(r.ContainsKey("title") ? (string)r["title"] : (string)r["column"]);
                    row["table"] = S((string)r["table"]);
                    row["range"] = S((string)r["column"]);
                    rows.Add(row);
                }
                return Ok(Rows(rows));
            }

            public static BackendReturnObject GetRankByUuid(string uuid, int limit = 10)
            {
                var ranked = Ranking(uuid);
                return ranked == null ? NotFound("rank") : Ok(Rows(ranked.Take(limit)));
            }

            public static BackendReturnObject GetMyRank(string uuid, int gap = 0) => SignedIn(a =>
            {
                var ranked = Ranking(uuid);
                int i = ranked == null ? -1 : ranked.FindIndex(r => (string)r["gamerInDate"]["S"] == a.inDate);
                if (i < 0) return NotFound("rank");
                int from = Math.Max(0, i - gap);
                return Ok(Rows(ranked.Skip(from).Take(Math.Min(ranked.Count, i + gap + 1) - from)));
            });

            // Every player's best value of the rank's column, highest first.
            static List<JsonData> Ranking(string uuid)
            {
                JsonData def = null;
                foreach (JsonData r in List("ranks"))
                    if ((string)r["uuid"] == uuid) def = r;
                if (def == null) return null;
                string table = (string)def["table"], column = (string)def["column"];
                var best = new Dictionary<string, long>();
                foreach (var r in State.rows.Where(r => r.table == table))
                {
                    var row = JsonMapper.ToObject(r.data);
                    if (!row.ContainsKey(column)) continue;
                    var cell = row[column];
                    var text = cell.ContainsKey("N") ? cell["N"].ToString() : cell.ContainsKey("S") ? cell["S"].ToString() : null;
                    if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) continue;
                    if (!best.TryGetValue(r.owner, out var b) || v > b) best[r.owner] = (long)v;
                }
                var list = new List<JsonData>();
                foreach (var kv in best.Where(kv => Find(kv.Key)?.nickname != null).OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key))
                {
                    var row = Obj();
                    row["gamerInDate"] = S(kv.Key);
                    row["nickname"] = S(Find(kv.Key).nickname);
                    row["score"] = N(kv.Value);
                    row["rank"] = N(list.Count + 1);
                    row["index"] = N(list.Count);
                    list.Add(row);
                }
                return list;
            }

            public static void RankList(Action<BackendReturnObject> callback) => callback(RankList());
            public static void GetRankByUuid(string uuid, int limit, Action<BackendReturnObject> callback) => callback(GetRankByUuid(uuid, limit));
            public static void GetMyRank(string uuid, int gap, Action<BackendReturnObject> callback) => callback(GetMyRank(uuid, gap));
        }

        public static class Probability
        {
            public static BackendReturnObject GetProbabilityCardList()
            {
                if (Failing.Contains(nameof(GetProbabilityCardList))) return Unavailable();
                var rows = new List<JsonData>();
                foreach (JsonData c in List("probabilityCards"))
                {
                    var file = Obj();
                    file["uuid"] = S((string)c["uuid"]);
                    var m = Obj();
                    m["M"] = file;
                    var row = Obj();
                    row["probabilityCardName"] = S((string)c["name"]);
                    row["selectedProbabilityCardFile"] = m;
                    rows.Add(row);
                }
                return Ok(Rows(rows));
            }

            // One element of the card, drawn by its "percent" weight; each field comes as {"S":text}.
            public static BackendReturnObject GetProbability(string uuid)
            {
                foreach (JsonData c in List("probabilityCards"))
                {
                    if ((string)c["uuid"] != uuid) continue;
                    var elements = c["elements"];
                    if (elements.Count == 0) break;
                    double total = 0;
                    foreach (JsonData e in elements) total += Weight(e);
                    double pick = random.NextDouble() * total;
                    JsonData chosen = elements[elements.Count - 1];
                    foreach (JsonData e in elements)
                        if ((pick -= Weight(e)) < 0) { chosen = e; break; }
                    var element = Obj();
                    foreach (var key in chosen.Keys) element[key] = S(chosen[key].ToString());
                    var j = Obj();
                    j["element"] = element;
                    return Ok(j);
                }
                return NotFound("probability card");
            }

            static double Weight(JsonData e) =>
                e.ContainsKey("percent") ? double.Parse(e["percent"].ToString(), System.Globalization.CultureInfo.InvariantCulture) : 1;
        }

        public static class Utils
        {
            public static BackendReturnObject GetServerTime()
            {
                var fails = Setting("serverTimeFails");
                if (fails != null && fails.IsBoolean && (bool)fails) return Fail("503", "ServiceUnavailable", "server time unavailable");
                var j = Obj();
                j["utcTime"] = Now().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                return Ok(j);
            }

            public static BackendReturnObject GetServerStatus()
            {
                var j = Obj();
                j["serverStatus"] = Setting("serverStatus") is JsonData s && s.IsInt ? (int)s : 0;
                return Ok(j);
            }

            public static BackendReturnObject GetLatestVersion()
            {
                var j = Obj();
                j["version"] = Setting("version") is JsonData v ? v.ToString() : UnityEngine.Application.version;
                j["type"] = Setting("versionType") is JsonData t && t.IsInt ? (int)t : 1;
                return Ok(j);
            }

            /// <summary>
            /// This stub returns a fixed string, while the SDK returns the hash key derived from
            /// the app's signing key.
            /// </summary>
            public static string GetGoogleHash() => "stand-in-google-hash";
        }

        public static class TBC
        {
            static JsonData Amount(int amount)
            {
                var j = Obj();
                j["amountTBC"] = amount;
                return j;
            }

            public static BackendReturnObject GetTBC() => SignedIn(a => Ok(Amount(a.tbc)));

            public static BackendReturnObject GetProductList()
            {
                var rows = new List<JsonData>();
                foreach (JsonData p in List("tbcProducts"))
                {
                    var row = Obj();
                    row["productId"] = S((string)p["productId"]);
                    row["amountTBC"] = N((int)p["amountTBC"]);
                    row["price"] = S(p["price"].ToString());
                    row["description"] = S(p["description"].ToString());
                    rows.Add(row);
                }
                return Ok(Rows(rows));
            }

            // The receipt is Product.receipt from the store stand-in: {"productId":..,"transactionId":..}.
            public static BackendReturnObject ChargeTBC(string receipt) => SignedIn(a =>
            {
                JsonData r;
                try { r = JsonMapper.ToObject(receipt); }
                catch (Exception) { return Fail("400", "BadParameterException", "bad receipt"); }
                if (!r.IsObject || !r.ContainsKey("productId") || !r.ContainsKey("transactionId")) return Fail("400", "BadParameterException", "bad receipt");
                JsonData product = null;
                foreach (JsonData p in List("tbcProducts"))
                    if ((string)p["productId"] == r["productId"].ToString()) product = p;
                if (product == null) return NotFound("product");
                var txn = r["transactionId"].ToString();
                if (State.charges.Contains(txn)) return Fail("409", "DuplicatedParameterException", "receipt already used");
                State.charges.Add(txn);
                a.tbc += (int)product["amountTBC"];
                Save();
                return Ok(Amount(a.tbc));
            });

            public static BackendReturnObject UseTBC(int amount, string summary) => SignedIn(a =>
            {
                if (amount <= 0) return Fail("400", "BadParameterException", "bad amount");
                if (a.tbc < amount) return Fail("412", "PreconditionFailed", "not enough TBC");
                a.tbc -= amount;
                Save();
                return Ok(Amount(a.tbc));
            });

            public static void GetTBC(Action<BackendReturnObject> callback) => callback(GetTBC());
            public static void GetProductList(Action<BackendReturnObject> callback) => callback(GetProductList());
            public static void ChargeTBC(string receipt, Action<BackendReturnObject> callback) => callback(ChargeTBC(receipt));
            public static void UseTBC(int amount, string summary, Action<BackendReturnObject> callback) => callback(UseTBC(amount, summary));
        }

        public static class Coupon
        {
            public static BackendReturnObject CouponList()
            {
                var rows = new List<JsonData>();
                foreach (JsonData c in List("coupons"))
                {
                    var row = Obj();
                    row["title"] = S(c.ContainsKey("title") ? c["title"].ToString() : "");
                    rows.Add(row);
                }
                return Ok(Rows(rows));
            }

            public static BackendReturnObject UseCoupon(string code) => SignedIn(a =>
            {
                foreach (JsonData c in List("coupons"))
                {
                    if ((string)c["code"] != code) continue;
                    if (a.coupons.Contains(code)) return Fail("409", "DuplicatedParameterException", "coupon already used");
                    a.coupons.Add(code);
                    Save();
                    var j = Obj();
                    j["itemObject"] = c.ContainsKey("items") ? c["items"] : Arr();
                    return Ok(j);
                }
                return NotFound("coupon");
            });

            public static void CouponList(Action<BackendReturnObject> callback) => callback(CouponList());
            public static void UseCoupon(string code, Action<BackendReturnObject> callback) => callback(UseCoupon(code));
        }

        public static class Chart
        {
            // Lists the charts and keeps each one's rows ({"rows":[{column:{"S":text}}]}) for GetLocalChartData.
            public static BackendReturnObject GetChartAndSave()
            {
                var rows = new List<JsonData>();
                foreach (JsonData c in List("charts"))
                {
                    var name = (string)c["chartName"];
                    var content = new List<JsonData>();
                    foreach (JsonData r in c["rows"])
                    {
                        var row = Obj();
                        foreach (var key in r.Keys) row[key] = S(r[key].ToString());
                        content.Add(row);
                    }
                    savedCharts[name] = Rows(content).ToJson();
                    var item = Obj();
                    item["chartName"] = S(name);
                    item["selectedChartFileId"] = N(rows.Count + 1);
                    rows.Add(item);
                }
                return Ok(Rows(rows));
            }

            public static string GetLocalChartData(string chartName) => savedCharts.TryGetValue(chartName, out var s) ? s : string.Empty;
        }

        public static class Android
        {
            public static BackendReturnObject PutDeviceToken() => SignedIn(a => { a.deviceToken = true; Save(); return Done(); });
            public static BackendReturnObject DeleteDeviceToken() => SignedIn(a => { a.deviceToken = false; Save(); return Done(); });
        }
    }
}
