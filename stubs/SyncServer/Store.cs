// Stand-in for the remote sync server's database: users, their tokens, projects and every synced object of a
// project with its TransactionID (the change log the app downloads), loaded from data.json and kept, with what
// the app uploads, in state.json in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyncServer
{
    class User
    {
        public int UserID;
        public string EmailAddress, Password, FirstName, LastName;
        public bool ServiceMenu;
    }

    /// <summary>The value of one record field, by kind: S text, I number, B yes/no, D date/time, U link,
    /// O chosen option ids, Sig signature file (with its user and time), A associated record ids.</summary>
    class FieldValue
    {
        public string S, D, U, Sig, SigDate;
        public int? I;
        public bool B;
        public int SigUser;
        public List<int> O, A;
    }

    /// <summary>One synced object: type name, ObjectID, SyncGuid, TransactionID, data keys, and relations
    /// (relation name to "Type:ObjectID"). Records carry their field values (F), hotspots their outline (Pts).</summary>
    class SyncObj
    {
        public string T;
        public int Id;
        public string G;
        public int Tx;
        public Dictionary<string, string> D = new Dictionary<string, string>();
        public Dictionary<string, string> R = new Dictionary<string, string>();
        public Dictionary<int, FieldValue> F;
        public List<double[]> Pts;
        [JsonIgnore] public string Key => T + ":" + Id;
    }

    class ProjectData
    {
        public int ProjectID;
        public string Name, AccountName;
        public bool IsArchived;
        public List<SyncObj> Objects = new List<SyncObj>();
        [JsonIgnore] public Dictionary<string, SyncObj> Index = new Dictionary<string, SyncObj>();

        public SyncObj Get(string key) => key != null && Index.TryGetValue(key, out var o) ? o : null;
        public SyncObj Get(string type, int id) => Get(type + ":" + id);
        public IEnumerable<SyncObj> All(string type) => Objects.Where(o => o.T == type);
        /// <summary>The target of the first relation to the given type, or of the named relation.</summary>
        public SyncObj Rel(SyncObj o, string typeOrName) =>
            Get(o.R.TryGetValue(typeOrName, out var k) ? k : o.R.Values.FirstOrDefault(v => v.StartsWith(typeOrName + ":")));
    }

    class Store
    {
        public string SeedHash;
        public List<User> Users = new List<User>();
        public List<ProjectData> Projects = new List<ProjectData>();
        public Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public int LastTx;

        [JsonIgnore] public string FilesDir;
        [JsonIgnore] string _statePath;

        static readonly JsonSerializerSettings StateSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore, DateParseHandling = DateParseHandling.None
        };

        public static string Now => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Reads state.json from the data folder when it was made from the same data file, else the data file.</summary>
        public static Store Open(string dataFile, string dataDir)
        {
            var seedText = File.ReadAllText(dataFile);
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seedText)));
            var statePath = Path.Combine(dataDir, "state.json");
            Store store = null;
            if (File.Exists(statePath))
            {
                store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(statePath), StateSettings);
                if (store.SeedHash != hash) store = null;
            }
            store ??= FromSeed(seedText, hash);
            store._statePath = statePath;
            store.FilesDir = Path.Combine(dataDir, "files");
            Directory.CreateDirectory(store.FilesDir);
            foreach (var p in store.Projects)
                foreach (var o in p.Objects) p.Index[o.Key] = o;
            store.Check();
            store.MakeFiles();
            store.Save();
            return store;
        }

        static Store FromSeed(string seedText, string hash)
        {
            var seed = (JObject)JsonConvert.DeserializeObject(seedText, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            var store = new Store { SeedHash = hash, Users = seed["Users"].ToObject<List<User>>() };
            foreach (JObject jp in seed["Projects"])
            {
                var p = new ProjectData
                {
                    ProjectID = (int)jp["ProjectID"], Name = (string)jp["Name"], AccountName = (string)jp["AccountName"],
                    IsArchived = (bool?)jp["IsArchived"] ?? false
                };
                foreach (JObject jo in jp["Objects"])
                {
                    var o = new SyncObj { T = (string)jo["T"], Id = (int)jo["Id"] };
                    foreach (var prop in jo.Properties())
                    {
                        switch (prop.Name)
                        {
                            case "T": case "Id": break;
                            case "R":
                                foreach (var r in ((JObject)prop.Value).Properties())
                                    o.R[r.Name] = r.Value.Type == JTokenType.Integer ? r.Name + ":" + r.Value : (string)r.Value;
                                break;
                            case "F": o.F = prop.Value.ToObject<Dictionary<int, FieldValue>>(); break;
                            case "Pts": o.Pts = prop.Value.ToObject<List<double[]>>(); break;
                            default: o.D[prop.Name] = Text(prop.Value); break;
                        }
                    }
                    if (o.T == "Record") o.F ??= new Dictionary<int, FieldValue>();
                    o.G = DerivedGuid($"{p.ProjectID}:{o.Key}");
                    p.Objects.Add(o);
                    p.Index[o.Key] = o;
                }
                // TransactionIDs in an order that puts every referenced object before the objects that refer to it,
                // in file order otherwise. A cycle (a Workflow and its active WorkflowVersion) is broken at the object
                // with the fewest references still to send; the app buffers that one until its target arrives.
                var ordered = new List<SyncObj>();
                var pending = p.Objects.ToList();
                var sent = new HashSet<SyncObj>();
                int Waiting(SyncObj o) => o.R.Values.Select(k => p.Get(k)).Distinct().Count(t => t != null && t != o && !sent.Contains(t));
                while (pending.Count > 0)
                {
                    var next = pending.FirstOrDefault(o => Waiting(o) == 0) ?? pending.OrderBy(Waiting).First();
                    pending.Remove(next);
                    sent.Add(next);
                    ordered.Add(next);
                    next.Tx = ++store.LastTx;
                }
                p.Objects = ordered;
                store.Projects.Add(p);
            }
            return store;
        }

        static string Text(JToken v) => v.Type switch
        {
            JTokenType.Null => null,
            JTokenType.Boolean => (bool)v ? "true" : "false",
            JTokenType.Float => ((double)v).ToString(CultureInfo.InvariantCulture),
            _ => (string)v
        };

        static string DerivedGuid(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToString();

        void Check()
        {
            foreach (var p in Projects)
                foreach (var o in p.Objects)
                    foreach (var r in o.R)
                        if (p.Get(r.Value) == null) throw new InvalidDataException($"{o.Key} refers to missing {r.Value}");
        }

        /// <summary>Draws the files the data names that are not in the files folder yet: plan .pak archives,
        /// signatures, photos and markups.</summary>
        void MakeFiles()
        {
            foreach (var p in Projects)
            foreach (var o in p.Objects)
            {
                if (o.T == "Plan" && !File.Exists(FilePath(o.D["StorageKey"])))
                    Images.WritePak(FilePath(o.D["StorageKey"]), Images.PlanTiles(int.Parse(o.D["WidthInPixels"]),
                        int.Parse(o.D["HeightInPixels"]), int.Parse(o.D["ZoomLevelCount"]), o.Id % 2 == 0 ? 0xC8DCF0 : 0xE6DCC8));
                if ((o.T == "RecordFile" || o.T == "MarkupFile") && !File.Exists(FilePath(o.D["StorageKey"])))
                    File.WriteAllBytes(FilePath(o.D["StorageKey"]), Images.Photo(o.Id, o.T == "MarkupFile"));
                foreach (var f in o.F?.Values ?? Enumerable.Empty<FieldValue>())
                    if (f.Sig != null && !File.Exists(FilePath(f.Sig)))
                        File.WriteAllBytes(FilePath(f.Sig), Images.Signature(o.Id));
            }
        }

        public string FilePath(string storageKey) => Path.Combine(FilesDir, Path.GetFileName(storageKey));

        public void Save()
        {
            var temp = _statePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.None, StateSettings));
            File.Move(temp, _statePath, true);
        }

        // ---- users and visibility ----

        public User UserOfToken(string token) =>
            token != null && Tokens.TryGetValue(token, out var id) ? Users.FirstOrDefault(u => u.UserID == id) : null;

        public User CheckPassword(string email, string password)
        {
            var user = Users.FirstOrDefault(u => string.Equals(u.EmailAddress, email?.Trim(), StringComparison.OrdinalIgnoreCase));
            return user != null && user.Password == password ? user : null;
        }

        public string IssueToken(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = user.UserID;
            Save();
            return token;
        }

        public SyncObj ProjectUser(ProjectData p, User u) =>
            p.All("ProjectUser").FirstOrDefault(pu => pu.D.TryGetValue("UserSyncID", out var id) && id == u.UserID.ToString(CultureInfo.InvariantCulture));

        public IEnumerable<ProjectData> ProjectsOf(User u) => Projects.Where(p => ProjectUser(p, u) != null);

        List<SyncObj> RolesOf(ProjectData p, User u)
        {
            var pu = ProjectUser(p, u);
            return p.All("ProjectUserRole").Where(r => p.Rel(r, "ProjectUser") == pu).Select(r => p.Rel(r, "Role")).ToList();
        }

        public List<int> VisibleRecordDefinitions(ProjectData p, User u)
        {
            var roles = RolesOf(p, u);
            var admin = ProjectUser(p, u).D.GetValueOrDefault("IsSystemAdministrator") == "true";
            return p.All("RecordDefinition").Where(rd => admin || roles.Any(role => role.D.GetValueOrDefault("AllRecords") == "true")
                    || p.All("RoleRecordDefinition").Any(rr => roles.Contains(p.Rel(rr, "Role")) && p.Rel(rr, "RecordDefinition") == rd))
                .Select(rd => rd.Id).ToList();
        }

        public List<int> VisibleRecords(ProjectData p, User u)
        {
            var definitions = VisibleRecordDefinitions(p, u);
            return p.All("Record").Where(r => definitions.Contains(p.Rel(r, "RecordDefinition").Id)).Select(r => r.Id).ToList();
        }

        public List<int> VisiblePlans(ProjectData p, User u) => p.All("Plan").Select(o => o.Id).ToList();

        /// <summary>Every record of a schedule's row definition matches the schedule's search.</summary>
        public List<object> ScheduleSearch(ProjectData p) =>
            p.All("ProgressScheduleView").SelectMany(view => p.All("Record")
                    .Where(r => p.Rel(r, "RecordDefinition") == p.Rel(view, "RecordDefinition"))
                    .Select(r => (object)new { RecordId = r.Id, ProgressScheduleId = view.Id }))
                .ToList();

        // ---- the object stream ----

        public IEnumerable<SyncObj> Changes(ProjectData p, int delta) => p.Objects.Where(o => o.Tx > delta).OrderBy(o => o.Tx);

        /// <summary>The SyncObject frame the app's SyncObjectWriter reads: data keys as strings, foreign keys as
        /// relations by SyncGuid, file URLs made from the address the app called.</summary>
        public string Frame(ProjectData p, SyncObj o, string baseUrl)
        {
            var data = new JObject();
            foreach (var kv in o.D) data[kv.Key] = kv.Value;
            if (o.T == "Record") data["Body"] = RecordBody(p, o, baseUrl).ToString(Formatting.None);
            if (o.T == "PlanHotspot")
                data["Body"] = new JArray((o.Pts ?? new List<double[]>()).Select((pt, i) => new JObject
                {
                    ["SyncGuid"] = DerivedGuid($"{p.ProjectID}:{o.Key}:{i}"), ["SyncID"] = o.Id * 100 + i,
                    ["XLocation"] = pt[0], ["YLocation"] = pt[1], ["SortOrder"] = i
                })).ToString(Formatting.None);
            if (o.T == "Plan" || o.T == "RecordFile" || o.T == "MarkupFile")
            {
                var key = o.D["StorageKey"];
                data["Url"] = FileUrl(baseUrl, key);
                data["FileSize"] = FileSize(key).ToString(CultureInfo.InvariantCulture);
                if (o.T != "Plan" && IsImage(key))
                    data["ThumbnailUrl"] = data["LargeThumbnailUrl"] = FileUrl(baseUrl, key) + "?thumbnail=1";
            }
            var frame = new JObject
            {
                ["RecordName"] = o.T, ["SyncGuid"] = o.G, ["TransactionID"] = o.Tx, ["ObjectID"] = o.Id, ["Data"] = data,
                ["Relations"] = new JArray(o.R.Select(r =>
                {
                    var target = p.Get(r.Value);
                    return new JObject { ["RecordName"] = target.T, ["SyncGuid"] = target.G, ["RelationName"] = r.Key };
                })),
                ["IsDeletion"] = false
            };
            return frame.ToString(Formatting.None);
        }

        static bool IsImage(string key) =>
            new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }.Contains(Path.GetExtension(key).ToLowerInvariant());

        static string FileUrl(string baseUrl, string key) => baseUrl + "/files/" + Uri.EscapeDataString(key);

        long FileSize(string key) => File.Exists(FilePath(key)) ? new FileInfo(FilePath(key)).Length : 0;

        /// <summary>The record's fields as the JSON array of RecordField the app unpacks after the stream, one per field
        /// definition of the record's definition (empty where the data holds no value), with
        /// option values, associated records and signatures inside each field, cross references by SyncGuid.</summary>
        JArray RecordBody(ProjectData p, SyncObj record, string baseUrl)
        {
            var body = new JArray();
            var recordDefinition = p.Rel(record, "RecordDefinition");
            foreach (var definition in p.All("RecordFieldDefinition").Where(d => p.Rel(d, "RecordDefinition") == recordDefinition).OrderBy(d => d.Id))
            {
                var v = record.F.GetValueOrDefault(definition.Id) ?? new FieldValue();
                int fieldId = record.Id * 1000 + definition.Id;
                var options = new JArray();
                var group = p.Rel(definition, "OptionGroup");
                var groupType = group?.D.GetValueOrDefault("OptionGroupTypeID") ?? "1";
                foreach (var (option, i) in (v.O ?? new List<int>()).Select((x, i) => (x, i)))
                {
                    var value = groupType == "1" ? p.Get("OptionGroupValue", option) : null;
                    options.Add(new JObject
                    {
                        ["SyncGuid"] = DerivedGuid($"{p.ProjectID}:{record.Key}:{definition.Id}:o{i}"), ["SyncID"] = fieldId * 20 + i,
                        ["ObjectID"] = option, ["OptionGroupValueSyncGuid"] = value?.G
                    });
                }
                var associated = new JArray((v.A ?? new List<int>()).Select(id => p.Get("Record", id)).Where(r => r != null).Select((r, i) => new JObject
                {
                    ["SyncGuid"] = DerivedGuid($"{p.ProjectID}:{record.Key}:{definition.Id}:a{i}"), ["SyncID"] = fieldId * 20 + i,
                    ["RecordSyncGuid"] = r.G
                }));
                var signatures = new JArray();
                if (v.Sig != null)
                    signatures.Add(new JObject
                    {
                        ["SyncGuid"] = DerivedGuid($"{p.ProjectID}:{record.Key}:{definition.Id}:s"), ["SyncID"] = fieldId,
                        ["StorageKey"] = v.Sig, ["Url"] = FileUrl(baseUrl, v.Sig), ["FileSize"] = FileSize(v.Sig),
                        ["DateTime"] = v.SigDate ?? record.D.GetValueOrDefault("LastUpdated")?.Replace(' ', 'T'), ["UserSyncID"] = v.SigUser
                    });
                body.Add(new JObject
                {
                    ["SyncGuid"] = DerivedGuid($"{p.ProjectID}:{record.Key}:{definition.Id}"), ["SyncID"] = fieldId,
                    ["RecordFieldDefinitionSyncGuid"] = definition.G,
                    ["StringState"] = v.S, ["IntState"] = v.I, ["BoolState"] = v.B, ["DateState"] = v.D, ["UrlState"] = v.U,
                    ["Disabled"] = false, ["OptionValues"] = options, ["AssociatedRecords"] = associated, ["Signatures"] = signatures
                });
            }
            return body;
        }

        // ---- uploads ----

        public SyncObj Add(ProjectData p, SyncObj o)
        {
            o.Id = o.Id != 0 ? o.Id : p.All(o.T).Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
            o.G ??= Guid.NewGuid().ToString();
            p.Objects.Add(o);
            p.Index[o.Key] = o;
            Touch(o);
            return o;
        }

        /// <summary>A change: the object gets the next TransactionID, so the next download brings it.</summary>
        public void Touch(SyncObj o) => o.Tx = ++LastTx;
    }
}
