// Stand-in for the loyalty service, which can't be had here: serves the routes that
// JalvevelClient calls over HttpListener on 127.0.0.1, keeps its state in memory and computes every
// answer from what it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace LoyaltyService
{
    public sealed class LoyaltyServer : IDisposable
    {
        private const string Prefix = "/program-api/loyalty";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly object _lock = new object();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly Dictionary<(string, string), Operation> _operations = new Dictionary<(string, string), Operation>();
        private readonly Dictionary<Guid, JsonNode> _categories = new Dictionary<Guid, JsonNode>();
        private readonly Dictionary<Guid, JsonNode> _nomenclatures = new Dictionary<Guid, JsonNode>();
        private readonly Random _random = new Random();

        public LoyaltyServer(int port, string apiKey)
        {
            _apiKey = apiKey;
            BaseAddress = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts a server on a port that is free at the moment, as tests do in-process.
        /// </summary>
        public static LoyaltyServer StartOnFreePort(string apiKey)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new LoyaltyServer(port, apiKey);
        }

        public string BaseAddress { get; }

        public IReadOnlyDictionary<Guid, JsonNode> Categories => _categories;

        public IReadOnlyDictionary<Guid, JsonNode> Nomenclatures => _nomenclatures;

        /// <summary>
        /// The body of the operation recorded under (externalSystem, id), or null when there is none.
        /// </summary>
        public JsonNode RecordedOperation(string externalSystem, string id)
        {
            lock (_lock)
                return _operations.TryGetValue((externalSystem, id), out var operation) ? operation.Request : null;
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                JsonNode body;
                try
                {
                    lock (_lock)
                    {
                        (status, body) = Handle(context.Request);
                    }
                }
                catch (Exception e)
                {
                    (status, body) = Error(400, e.Message);
                }

                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, JsonNode) Handle(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != "Bearer " + _apiKey)
                return Error(401, "Unauthenticated.");

            var query = request.QueryString;
            JsonNode json;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                json = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
            }

            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "GET " + Prefix + "/account": return GetAccount(query["phone"], query["barcode"], query["number"], query["id"], query["with[0]"] == "segments");
                case "POST " + Prefix + "/account": return CreateAccount(json);
                case "PUT " + Prefix + "/account": return UpdateAccount(json);
                case "POST " + Prefix + "/account/referrer/code": return LinkReferrer(query["account_id"], query["refer_code"]);
                case "POST " + Prefix + "/sale/bonus/calc": return Calculate(json);
                case "POST " + Prefix + "/sale/bonus/create": return CreateOperation(json);
                case "DELETE " + Prefix + "/sale/bonus/delete": return DeleteOperation(json);
                case "POST " + Prefix + "/nomenclature/category/import": return Import(json["categories"], "parent_category_uuid", _categories, _categories);
                case "POST " + Prefix + "/nomenclature/import": return Import(json["nomenclatures"], "category_uuid", _categories, _nomenclatures);
                default: return Error(404, "Route not found.");
            }
        }

        #region Accounts

        private (int, JsonNode) GetAccount(string phone, string barcode, string number, string id, bool withSegments)
        {
            var account = _accounts.FirstOrDefault(a =>
                (phone == null || a.Phone == phone) && (barcode == null || a.Barcode == barcode) &&
                (number == null || a.Number == number) && (id == null || a.Id.ToString() == id));
            if (account == null || phone == null && barcode == null && number == null && id == null)
                return Error(404, "Account not found.");

            var data = account.ToJson();
            if (withSegments)
                data["segments"] = new JsonArray();
            return Data(data);
        }

        private (int, JsonNode) CreateAccount(JsonNode json)
        {
            var phone = (string)json["phone"];
            if (string.IsNullOrWhiteSpace(phone))
                return Validation("phone", "The phone field is required.");
            if (_accounts.Any(a => a.Phone == phone))
                return Validation("phone", "The phone has already been taken.");

            Account referrer = null;
            var referCode = (string)json["refer_code"];
            if (!string.IsNullOrWhiteSpace(referCode) && (referrer = _accounts.FirstOrDefault(a => a.ReferCode == referCode)) == null)
                return Validation("refer_code", "The selected refer code is invalid.");

            var id = _accounts.Count + 1;
            string code;
            do
                code = _random.Next(10000000, 100000000).ToString();
            while (_accounts.Any(a => a.ReferCode == code));

            var account = new Account
            {
                Id = id,
                Phone = phone,
                Number = (100000 + id).ToString(),
                Barcode = (2000000000000000L + id).ToString(),
                ReferCode = code,
                Referrer = referrer,
                CreatedAt = DateTimeOffset.Now,
            };
            account.Update(json, "name");
            _accounts.Add(account);

            return Data(new JsonObject
            {
                ["id"] = account.Id,
                ["phone"] = account.Phone,
                ["client_name"] = account.ClientName,
                ["number"] = account.Number,
                ["barcode"] = account.Barcode,
                ["refer_code"] = account.ReferCode,
            });
        }

        private (int, JsonNode) UpdateAccount(JsonNode json)
        {
            var account = _accounts.FirstOrDefault(a => a.Id == (long?)json["id"]);
            if (account == null)
                return Error(404, "Account not found.");

            if (json["phone"] != null)
                account.Phone = (string)json["phone"];
            account.Update(json, "client_name");
            return Data(account.ToJson());
        }

        private (int, JsonNode) LinkReferrer(string accountId, string referCode)
        {
            var account = _accounts.FirstOrDefault(a => a.Id.ToString() == accountId);
            var referrer = _accounts.FirstOrDefault(a => a.ReferCode == referCode);
            if (account == null || referrer == null)
                return Error(404, account == null ? "Account not found." : "Refer code not found.");
            if (referrer == account)
                return Validation("refer_code", "The account can't refer itself.");
            if (account.Referrer != null)
                return Validation("refer_code", "The account has a referrer already.");

            account.Referrer = referrer;
            return Data(account.ToJson());
        }

        #endregion

        #region Bonuses

        /// <summary>
        /// CREDIT accrues 5 % of the sum; DEBIT may spend up to the balance and at most half of the
        /// sum; the receipt discount is 3 % unless without_discount is set.
        /// </summary>
        private (int, JsonNode) Calculate(JsonNode json)
        {
            var account = _accounts.FirstOrDefault(a => a.Id == (long?)json["account_id"]);
            if (account == null)
                return Error(404, "Account not found.");

            var positions = json["positions"]?.AsArray() ?? new JsonArray();
            var sum = positions.Sum(p => (decimal)p["price"] * (decimal)p["quantity"]);
            var program = json["bonus_program"];
            var debit = IsDebit(program);
            var percent = (bool?)program?["without_discount"] == true ? 0m : 3m;
            var bonusValue = debit ? Math.Min(account.Balance, Math.Round(sum * 0.5m, 2)) : Math.Round(sum * 0.05m, 2);

            return (200, new JsonObject
            {
                ["receipt_discount"] = Math.Round(sum * percent / 100, 2),
                ["positions"] = new JsonArray(positions.Select(p => (JsonNode)new JsonObject
                {
                    ["uuid"] = (string)p["uuid"],
                    ["price"] = (decimal)p["price"],
                    ["quantity"] = (decimal)p["quantity"],
                    ["discounted_price"] = Math.Round((decimal)p["price"] * (100 - percent) / 100, 2),
                    ["discount_percent"] = percent,
                }).ToArray()),
                ["bonus_program"] = new JsonObject
                {
                    ["operation_type"] = debit ? "DEBIT" : "CREDIT",
                    ["balance"] = account.Balance,
                    ["balance_after"] = debit ? account.Balance - bonusValue : account.Balance + bonusValue,
                    ["bonus_value"] = bonusValue,
                },
            });
        }

        private (int, JsonNode) CreateOperation(JsonNode json)
        {
            var account = _accounts.FirstOrDefault(a => a.Id == (long?)json["account_id"]);
            if (account == null)
                return Error(404, "Account not found.");

            var key = ((string)json["external_system"], (string)json["id"]);
            if (_operations.ContainsKey(key))
                return Validation("id", "The operation has already been recorded.");

            var program = json["bonus_program"];
            var value = (decimal?)program?["bonus_value"] ?? 0m;
            var debit = IsDebit(program);
            if (debit && account.Balance < value)
                return Validation("bonus_value", "Not enough bonuses on the balance.");

            account.Balance += debit ? -value : value;
            _operations[key] = new Operation { Account = account, Change = debit ? -value : value, Request = json };
            return (200, new JsonObject());
        }

        private (int, JsonNode) DeleteOperation(JsonNode json)
        {
            var key = ((string)json["external_system"], (string)json["external_id"]);
            if (!_operations.TryGetValue(key, out var operation))
                return Error(404, "Operation not found.");

            operation.Account.Balance -= operation.Change;
            _operations.Remove(key);
            return (200, new JsonObject());
        }

        private static bool IsDebit(JsonNode program)
            => string.Equals((string)program?["operation_type"], "DEBIT", StringComparison.OrdinalIgnoreCase);

        #endregion

        /// <summary>
        /// Stores each item by uuid, a repeat replacing the one before. The uuid in parentField must be
        /// held in parents, or sent in the same request.
        /// </summary>
        private (int, JsonNode) Import(JsonNode items, string parentField, Dictionary<Guid, JsonNode> parents, Dictionary<Guid, JsonNode> store)
        {
            var list = items?.AsArray().ToList() ?? new List<JsonNode>();
            var sent = new HashSet<Guid>(parents == store ? list.Select(i => Guid.Parse((string)i["uuid"])) : Enumerable.Empty<Guid>());
            foreach (var item in list)
            {
                var parent = (string)item[parentField];
                if (parent != null && !parents.ContainsKey(Guid.Parse(parent)) && !sent.Contains(Guid.Parse(parent)))
                    return Validation(parentField, $"The category {parent} is unknown.");
            }

            foreach (var item in list)
                store[Guid.Parse((string)item["uuid"])] = item.DeepClone();
            return (200, new JsonObject());
        }

        private static (int, JsonNode) Data(JsonNode data) => (200, new JsonObject { ["data"] = data });

        private static (int, JsonNode) Error(int status, string message) => (status, new JsonObject { ["message"] = message });

        private static (int, JsonNode) Validation(string field, string message)
            => (422, new JsonObject { ["validation"] = new JsonObject { [field] = new JsonArray(message) } });

        private sealed class Operation
        {
            public Account Account;
            public decimal Change;
            public JsonNode Request;
        }

        private sealed class Account
        {
            public long Id;
            public string Phone, Email, ClientName, Gender, Comment, Birthday, Number, Barcode, ReferCode;
            public bool ConsentSms, ConsentAdvertising;
            public Account Referrer;
            public decimal Balance;
            public DateTimeOffset CreatedAt;

            /// <summary>
            /// Takes the profile fields of a create or update body; the name comes under nameField.
            /// </summary>
            public void Update(JsonNode json, string nameField)
            {
                Email = (string)json["email"];
                ClientName = (string)json[nameField];
                Gender = (string)json["gender"];
                Comment = (string)json["comment"];
                Birthday = (string)json["birthday"];
                ConsentSms = (bool?)json["consent_sms"] ?? false;
                ConsentAdvertising = (bool?)json["consent_advertising"] ?? false;
            }

            public JsonObject ToJson() => new JsonObject
            {
                ["id"] = Id,
                ["client_name"] = ClientName,
                ["comment"] = Comment,
                ["gender"] = Gender,
                ["created_at"] = CreatedAt.ToString("o"),
                ["refer_code"] = ReferCode,
                ["referrer_account"] = Referrer == null ? null : new JsonObject { ["client_name"] = Referrer.ClientName },
                ["consent_sms"] = ConsentSms,
                ["consent_advertising"] = ConsentAdvertising,
                ["number"] = Number,
                ["barcode"] = Barcode,
                ["birthday"] = Birthday,
                ["user"] = new JsonObject { ["phone"] = Phone, ["email"] = Email },
                ["bonus_unit_balances"] = new JsonArray(new JsonObject { ["id"] = 1, ["name"] = "Bonuses", ["is_main"] = true, ["money_ratio"] = 1, ["balance"] = Balance }),
            };
        }
    }
}
