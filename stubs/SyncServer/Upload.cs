// Stand-in for the remote sync server's upload handling (/v1/SubmitFramesAndFiles): the frames and files of one
// record become a new or changed Record, RecordFiles, MarkupFiles and PlanLinks, each with a new TransactionID.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyncServer
{
    static class Json
    {
        public static JObject Parse(string text) =>
            JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(text) ? "{}" : text,
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject ?? new JObject();

        /// <summary>Property names match whatever their case, as the client's JSON converter does.</summary>
        public static JToken Get(JToken o, string name) => (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static string Str(JToken o, string name)
        {
            var t = Get(o, name);
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        public static int Int(JToken o, string name) =>
            int.TryParse(Str(o, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

        public static bool Bool(JToken o, string name) => string.Equals(Str(o, name), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>An enum sent as its number or its name.</summary>
        public static int Enum(JToken o, string name, params string[] names)
        {
            var text = Str(o, name);
            if (int.TryParse(text, out var v)) return v;
            return Math.Max(0, Array.FindIndex(names, n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase)));
        }

        public static IEnumerable<JObject> List(JToken o, string name) => (Get(o, name) as JArray ?? new JArray()).OfType<JObject>();
    }

    class Upload
    {
        public const int Success = 1, RevisionMismatch = 2, InternalServerError = 3, ProjectIsArchived = 4;

        readonly Store _store;
        readonly ProjectData _p;
        readonly User _user;
        bool _bypass;
        readonly Dictionary<int, int> _serverIdOfClientId = new Dictionary<int, int>();
        readonly List<int> _subRecords = new List<int>();

        public Upload(Store store, ProjectData project, User user)
        {
            _store = store;
            _p = project;
            _user = user;
        }

        /// <summary>Applies the parts and answers a SyncResponse: the record, its state, and the client IDs of the
        /// nested (associated) records that were saved.</summary>
        public object Apply(JObject info, List<Part> parts)
        {
            SyncObj record = null;
            string error = null;
            int state = Success;
            // SyncType: FrameAndFiles 0, Frame 1, Files 2, NoFrameData 3 (and BypassingFrames): frame values are not applied.
            _bypass = Json.Enum(info, "SyncType", "FrameAndFiles", "Frame", "Files", "NoFrameData", "BypassingFrames") >= 3;
            var frame = parts.FirstOrDefault(x => x.Name == "FrameRequest");
            if (_p.IsArchived)
                state = ProjectIsArchived;
            else if (frame != null)
                state = ApplyFrame(Json.Parse(frame.Text), out record, out error);
            if (state == Success)
                record = ApplyFiles(parts, record);
            _store.Save();
            return new { RecordID = record?.Id, State = state, ErrorToken = error, SuccessfullSubRecordIds = _subRecords };
        }

        int ApplyFrame(JObject request, out SyncObj record, out string error)
        {
            error = null;
            int recordId = Json.Int(request, "RecordID");
            string mobileKey = Json.Str(request, "UniqueMobileKey");
            record = recordId != 0 ? _p.Get("Record", recordId) : null;
            if (recordId != 0 && record == null)
            {
                error = $"Record {recordId} does not exist";
                return InternalServerError;
            }
            if (record == null && !string.IsNullOrEmpty(mobileKey))
            {
                // The same new record sent again (its first answer was lost): it is not made twice.
                record = _p.All("Record").FirstOrDefault(r => r.D.GetValueOrDefault("UniqueMobileKey") == mobileKey);
                if (record != null)
                {
                    _serverIdOfClientId[Json.Int(request, "ClientRecordID")] = record.Id;
                    return Success;
                }
            }
            int revision = record == null ? 0 : int.Parse(record.D.GetValueOrDefault("Revision") ?? "0", CultureInfo.InvariantCulture);
            if (record != null && Json.Int(request, "Revision") != revision)
                return RevisionMismatch;
            var version = _p.Get("WorkflowVersion", Json.Int(request, "WorkflowVersionID")) ?? (record == null ? null : _p.Rel(record, "WorkflowVersion"));
            if (version == null)
            {
                error = $"Workflow version {Json.Int(request, "WorkflowVersionID")} does not exist";
                return InternalServerError;
            }
            if (record == null)
            {
                var definition = _p.Rel(_p.Rel(version, "Workflow"), "RecordDefinition");
                int number = _p.All("Record").Where(r => _p.Rel(r, "RecordDefinition") == definition)
                    .Select(r => int.Parse(r.D.GetValueOrDefault("RecordID") ?? "0", CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
                record = _store.Add(_p, new SyncObj
                {
                    T = "Record", F = new Dictionary<int, FieldValue>(),
                    D = { ["RecordID"] = number.ToString(CultureInfo.InvariantCulture), ["CreationDate"] = Store.Now, ["UniqueMobileKey"] = mobileKey },
                    R = { ["RecordDefinition"] = definition.Key, ["WorkflowVersion"] = version.Key }
                });
            }
            var frames = Json.List(request, "Frames").OrderBy(f => Json.Int(f, "Order")).ToList();
            // Bypassed frames (a pin added to a record) change neither the values nor the record's node.
            if (!_bypass && !Json.Bool(request, "BypassFrames"))
            {
                foreach (var f in frames) ApplyValues(record, f);
                MoveThroughWorkflow(record, version, frames);
            }
            record.D["Revision"] = (revision + 1).ToString(CultureInfo.InvariantCulture);
            record.D["LastUpdated"] = Store.Now;
            _store.Touch(record);
            _serverIdOfClientId[Json.Int(request, "ClientRecordID")] = record.Id;
            foreach (var link in Json.List(request, "PlanLinks"))
            {
                var plan = _p.Get("Plan", Json.Int(link, "PlanID"));
                if (plan != null)
                    _store.Add(_p, new SyncObj
                    {
                        T = "PlanLink", D = { ["XLocation"] = Json.Str(link, "XLocation"), ["YLocation"] = Json.Str(link, "YLocation") },
                        R = { ["Plan"] = plan.Key, ["Record"] = record.Key }
                    });
            }
            return Success;
        }

        /// <summary>"value_&lt;WorkflowFormField id&gt;" keys name the form field, whose RecordFieldDefinition says how
        /// the text is read; an option field sends one value per chosen option.</summary>
        void ApplyValues(SyncObj record, JObject frame)
        {
            var optionsSeen = new HashSet<int>();
            foreach (var value in Json.List(frame, "Values"))
            {
                var definition = Definition(Json.Str(value, "Key"));
                if (definition == null) continue;
                var field = Field(record, definition);
                var text = Json.Str(value, "Value");
                switch (int.Parse(definition.D["Type"], CultureInfo.InvariantCulture))
                {
                    case 0: field.S = text; break;
                    case 1: field.I = int.TryParse(text, out var n) ? n : null; break;
                    case 2: field.B = string.Equals(text, "true", StringComparison.OrdinalIgnoreCase); break;
                    case 3: case 4: case 5:
                        field.D = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("s", CultureInfo.InvariantCulture) : null;
                        break;
                    case 6:
                        if (optionsSeen.Add(definition.Id)) field.O = new List<int>();
                        if (int.TryParse(text, out var option) && option != 0) field.O.Add(option);
                        break;
                }
                foreach (var child in Json.List(value, "FrameRequests"))
                {
                    if (ApplyFrame(child, out var childRecord, out _) != Success) continue;
                    _subRecords.Add(Json.Int(child, "ClientRecordID"));
                    field.A ??= new List<int>();
                    if (!field.A.Contains(childRecord.Id)) field.A.Add(childRecord.Id);
                }
            }
            foreach (var signature in Json.List(frame, "SignatureValues"))
            {
                var definition = Definition(Json.Str(signature, "Key"));
                var image = Json.Str(signature, "Value");
                if (definition == null || string.IsNullOrEmpty(image)) continue;
                var key = Path.GetFileName(Json.Str(signature, "StorageKey") ?? "");
                if (key == "") key = $"signature-{Guid.NewGuid():N}.png";
                File.WriteAllBytes(_store.FilePath(key), Convert.FromBase64String(image.Substring(image.IndexOf(',') + 1)));
                var field = Field(record, definition);
                field.Sig = key;
                field.SigUser = _user.UserID;
                field.SigDate = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
            }
            foreach (var link in Json.List(frame, "HyperlinkValues"))
            {
                var definition = Definition(Json.Str(link, "Key"));
                if (definition == null) continue;
                var field = Field(record, definition);
                field.U = Json.Str(link, "Value");
                field.S = Json.Str(link, "HyperlinkText");
            }
        }

        SyncObj Definition(string key)
        {
            if (key == null || !key.StartsWith("value_") || !int.TryParse(key.Substring(6), out var formFieldId)) return null;
            var formField = _p.Get("WorkflowFormField", formFieldId);
            return formField == null ? null : _p.Rel(formField, "RecordFieldDefinition");
        }

        static FieldValue Field(SyncObj record, SyncObj definition)
        {
            record.F ??= new Dictionary<int, FieldValue>();
            if (!record.F.TryGetValue(definition.Id, out var field)) record.F[definition.Id] = field = new FieldValue();
            return field;
        }

        /// <summary>
        /// Follows the frames through the workflow from the record's current node (the last one done; a new record
        /// starts at the start node): a form frame fills the next node, a choice frame leads to its target node.
        /// The record then stands at the last node done, moved on through silent nodes to the end node, so that
        /// the app sees what it can continue with, or that the record is finished.
        /// </summary>
        void MoveThroughWorkflow(SyncObj record, SyncObj version, List<JObject> frames)
        {
            bool Shown(SyncObj n) => n != null && (n.D.GetValueOrDefault("NodeTypeID") == "2" || n.D.GetValueOrDefault("NodeTypeID") == "3");
            SyncObj Next(SyncObj n) => n == null ? null : _p.Get(n.R.GetValueOrDefault("NextNode"));
            var current = _p.Get(record.R.GetValueOrDefault("CurrentNode"));
            var last = current != null && _p.Rel(current, "WorkflowVersion") == version
                ? current
                : _p.All("WorkflowNode").FirstOrDefault(n => _p.Rel(n, "WorkflowVersion") == version && n.D.GetValueOrDefault("NodeTypeID") == "1");
            SyncObj chosen = null;
            foreach (var frame in frames)
            {
                var shown = chosen ?? Next(last);
                chosen = null;
                if (shown == null) break;
                last = shown;
                var choice = Json.List(frame, "Values").FirstOrDefault(v => Json.Str(v, "Key") == "choice");
                if (choice != null) chosen = _p.Get("WorkflowNode", Json.Int(choice, "Value"));
            }
            if (chosen != null && !Shown(chosen)) last = chosen;
            while (last != null && Next(last) != null && !Shown(Next(last))) last = Next(last);
            if (last != null) record.R["CurrentNode"] = last.Key;
        }

        /// <summary>Each "FileInfo-i" part is followed by its data part; record files are stored before markups,
        /// which name their record file by storage key.</summary>
        SyncObj ApplyFiles(List<Part> parts, SyncObj record)
        {
            var files = new List<(JObject Info, JObject Data, Part File)>();
            for (int i = 0; ; i++)
            {
                int at = parts.FindIndex(x => x.Name == "FileInfo-" + i);
                if (at < 0) break;
                var info = Json.Parse(parts[at].Text);
                var file = at + 1 < parts.Count && parts[at + 1].FileName != null ? parts[at + 1] : null;
                if (file != null) files.Add((info, Json.Parse(Json.Str(info, "FileData")), file));
            }
            foreach (var (info, data, file) in files.OrderBy(f => Json.Enum(f.Info, "AttachmentType", "RecordFile", "Markup", "DebugData")))
            {
                var key = Path.GetFileName(Json.Str(info, "StorageKey") ?? Json.Str(data, "StorageKey") ?? file.FileName ?? "");
                if (key == "") continue;
                File.WriteAllBytes(_store.FilePath(key), file.Data);
                if (Json.Enum(info, "AttachmentType", "RecordFile", "Markup", "DebugData") == 0)
                {
                    var owner = _p.Get("Record", Json.Int(data, "RecordID"))
                        ?? (_serverIdOfClientId.TryGetValue(Json.Int(info, "ClientRecordID"), out var id) ? _p.Get("Record", id) : record);
                    if (owner == null) continue;
                    record ??= owner;
                    var existing = _p.All("RecordFile").FirstOrDefault(f => f.D.GetValueOrDefault("StorageKey") == key);
                    if (existing != null) _store.Touch(existing);
                    else
                        _store.Add(_p, new SyncObj
                        {
                            T = "RecordFile",
                            D = { ["Filename"] = Json.Str(info, "Filename") ?? Json.Str(data, "FileName") ?? key, ["StorageKey"] = key, ["DateUploaded"] = Store.Now },
                            R = { ["Record"] = owner.Key }
                        });
                }
                else
                {
                    var parent = _p.All("RecordFile").FirstOrDefault(f => f.D.GetValueOrDefault("StorageKey") == Json.Str(data, "ParentRecordFileStorageKey"));
                    if (parent == null) continue;
                    record ??= _p.Rel(parent, "Record");
                    var existing = _p.All("MarkupFile").FirstOrDefault(f => f.D.GetValueOrDefault("StorageKey") == key);
                    if (existing != null) _store.Touch(existing);
                    else
                        _store.Add(_p, new SyncObj
                        {
                            T = "MarkupFile", D = { ["StorageKey"] = key, ["DateUploaded"] = Store.Now }, R = { ["RecordFile"] = parent.Key }
                        });
                }
            }
            return record;
        }
    }
}
