// Stands in for MongoDB: a small server on 127.0.0.1:27017 that speaks the MongoDB wire protocol (OP_MSG, and OP_QUERY
// for the first handshake) for the commands MongoDB.Driver sends from the TELVILIO.Mongo repositories: hello/isMaster,
// insert, find/getMore, update (a whole replacement), delete, aggregate ($match, $group with $sum: CountDocuments), with
// filters of fields, regular expressions, $and, $or and $ne. Each collection is kept as a file of BSON documents under the data folder.
// Usage: MongoStub <data-folder> [port]
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MongoStub
{
    class CommandException : Exception
    {
        public int Code;
        public CommandException(int code, string message) : base(message) { Code = code; }
    }

    class Cursor
    {
        public string Ns;
        public Queue<BsonDocument> Rest;
    }

    static class Program
    {
        const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        const int MaxWireVersion = 17; // MongoDB 6.0
        static string dataDir;
        static readonly object sync = new object();
        static readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();
        static readonly Dictionary<long, Cursor> cursors = new Dictionary<long, Cursor>();
        static long nextCursorId = DateTime.UtcNow.Ticks & 0xFFFFFFFF, nextRequestId;
        static int nextConnectionId;

        static void Main(string[] args)
        {
            dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 27017;
            Directory.CreateDirectory(dataDir);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"MongoStub listening on 127.0.0.1:{port}, data in {dataDir}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                int connectionId = Interlocked.Increment(ref nextConnectionId);
                Task.Run(() => Serve(client, connectionId));
            }
        }

        // ---------------- wire protocol ----------------

        static void Serve(TcpClient client, int connectionId)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    client.NoDelay = true;
                    var header = new byte[16];
                    while (ReadFull(stream, header, 16))
                    {
                        int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                        var body = new byte[length - 16];
                        if (!ReadFull(stream, body, body.Length)) return;
                        byte[] reply = null;
                        if (opCode == OpMsg) reply = HandleMsg(body, requestId, connectionId);
                        else if (opCode == OpQuery) reply = HandleQuery(body, requestId, connectionId);
                        else Console.Error.WriteLine("unsupported opCode " + opCode);
                        if (reply != null) stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        static bool ReadFull(Stream s, byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        static byte[] HandleMsg(byte[] body, int requestId, int connectionId)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = body.Length - ((flags & 1) != 0 ? 4 : 0), pos = 4;
            BsonDocument command = null;
            var sequences = new List<KeyValuePair<string, BsonArray>>();
            while (pos < end)
            {
                byte kind = body[pos++];
                int size = BitConverter.ToInt32(body, pos);
                if (kind == 0)
                {
                    command = ReadDocument(body, pos, size);
                }
                else
                {
                    int nameEnd = Array.IndexOf(body, (byte)0, pos + 4);
                    string name = System.Text.Encoding.UTF8.GetString(body, pos + 4, nameEnd - pos - 4);
                    var docs = new BsonArray();
                    for (int p = nameEnd + 1; p < pos + size; p += BitConverter.ToInt32(body, p))
                        docs.Add(ReadDocument(body, p, BitConverter.ToInt32(body, p)));
                    sequences.Add(new KeyValuePair<string, BsonArray>(name, docs));
                }
                pos += size;
            }
            foreach (var s in sequences) command[s.Key] = s.Value;
            var response = Execute(command, command.GetValue("$db", "admin").AsString, connectionId);
            if ((flags & 2) != 0) return null; // moreToCome: the client wants no answer
            var bson = response.ToBson();
            var ms = new MemoryStream();
            WriteHeader(ms, 16 + 4 + 1 + bson.Length, requestId, OpMsg);
            ms.Write(BitConverter.GetBytes(0), 0, 4);
            ms.WriteByte(0);
            ms.Write(bson, 0, bson.Length);
            return ms.ToArray();
        }

        static byte[] HandleQuery(byte[] body, int requestId, int connectionId)
        {
            int nameEnd = Array.IndexOf(body, (byte)0, 4);
            string fullName = System.Text.Encoding.UTF8.GetString(body, 4, nameEnd - 4);
            int pos = nameEnd + 1 + 8;
            var query = ReadDocument(body, pos, BitConverter.ToInt32(body, pos));
            var response = Execute(query, fullName.Substring(0, fullName.Length - 5), connectionId);
            var bson = response.ToBson();
            var ms = new MemoryStream();
            WriteHeader(ms, 16 + 20 + bson.Length, requestId, OpReply);
            ms.Write(BitConverter.GetBytes(0), 0, 4);      // responseFlags
            ms.Write(BitConverter.GetBytes(0L), 0, 8);     // cursorID
            ms.Write(BitConverter.GetBytes(0), 0, 4);      // startingFrom
            ms.Write(BitConverter.GetBytes(1), 0, 4);      // numberReturned
            ms.Write(bson, 0, bson.Length);
            return ms.ToArray();
        }

        static void WriteHeader(Stream s, int length, int responseTo, int opCode)
        {
            s.Write(BitConverter.GetBytes(length), 0, 4);
            s.Write(BitConverter.GetBytes((int)Interlocked.Increment(ref nextRequestId)), 0, 4);
            s.Write(BitConverter.GetBytes(responseTo), 0, 4);
            s.Write(BitConverter.GetBytes(opCode), 0, 4);
        }

        static BsonDocument ReadDocument(byte[] buf, int offset, int size)
        {
            using (var reader = new BsonBinaryReader(new MemoryStream(buf, offset, size)))
                return BsonSerializer.Deserialize<BsonDocument>(reader);
        }

        // ---------------- commands ----------------

        static BsonDocument Execute(BsonDocument cmd, string db, int connectionId)
        {
            string name = cmd.ElementCount > 0 ? cmd.GetElement(0).Name : "";
            try
            {
                BsonDocument result;
                lock (sync) result = Run(name, cmd, db, connectionId);
                result["ok"] = 1.0;
                return result;
            }
            catch (CommandException ex)
            {
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", ex.Message }, { "code", ex.Code } };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{name}: {ex}");
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", ex.Message }, { "code", 2 }, { "codeName", "BadValue" } };
            }
        }

        static BsonDocument Run(string name, BsonDocument cmd, string db, int connectionId)
        {
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                        { "minWireVersion", 0 }, { "maxWireVersion", MaxWireVersion }, { "readOnly", false }
                    };
                case "insert": return Insert(cmd, db);
                case "find": return Find(cmd, db);
                case "getmore": return GetMore(cmd);
                case "update": return Update(cmd, db);
                case "delete": return Delete(cmd, db);
                case "aggregate": return Aggregate(cmd, db);
                default:
                    throw new CommandException(59, $"no such command: '{name}'");
            }
        }

        static List<BsonDocument> Collection(string db, string name)
        {
            string key = db + "." + name;
            if (!collections.TryGetValue(key, out var docs))
            {
                docs = new List<BsonDocument>();
                string file = Path.Combine(dataDir, key + ".bson");
                if (File.Exists(file))
                    using (var reader = new BsonBinaryReader(File.OpenRead(file)))
                        while (!reader.IsAtEndOfFile())
                            docs.Add(BsonSerializer.Deserialize<BsonDocument>(reader));
                collections[key] = docs;
            }
            return docs;
        }

        static void Save(string db, string name)
        {
            string file = Path.Combine(dataDir, db + "." + name + ".bson"), tmp = file + ".tmp";
            using (var fs = File.Create(tmp))
                foreach (var doc in Collection(db, name))
                {
                    var bytes = doc.ToBson();
                    fs.Write(bytes, 0, bytes.Length);
                }
            File.Move(tmp, file, true);
        }

        static BsonDocument Insert(BsonDocument cmd, string db)
        {
            string coll = cmd["insert"].AsString;
            var docs = Collection(db, coll);
            var errors = new BsonArray();
            int n = 0, i = 0;
            foreach (BsonDocument doc in cmd["documents"].AsBsonArray)
            {
                if (docs.Any(d => d["_id"].Equals(doc["_id"])))
                {
                    errors.Add(new BsonDocument { { "index", i }, { "code", 11000 }, { "errmsg", $"E11000 duplicate key error collection: {db}.{coll} index: _id_ dup key: {{ _id: {doc["_id"]} }}" } });
                    if (cmd.GetValue("ordered", true).ToBoolean()) break;
                }
                else { docs.Add(doc); n++; }
                i++;
            }
            Save(db, coll);
            var result = new BsonDocument("n", n);
            if (errors.Count > 0) result["writeErrors"] = errors;
            return result;
        }

        static BsonDocument Find(BsonDocument cmd, string db)
        {
            string coll = cmd["find"].AsString;
            var filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
            IEnumerable<BsonDocument> docs = Collection(db, coll).Where(d => Matches(d, filter));
            if (cmd.Contains("sort")) docs = Sort(docs, cmd["sort"].AsBsonDocument);
            if (cmd.Contains("skip")) docs = docs.Skip(cmd["skip"].ToInt32());
            int limit = cmd.GetValue("limit", 0).ToInt32();
            if (limit > 0) docs = docs.Take(limit);
            return CursorReply(db + "." + coll, docs.Select(d => d.DeepClone().AsBsonDocument).ToList(), 101);
        }

        static BsonDocument CursorReply(string ns, List<BsonDocument> docs, int batchSize)
        {
            long id = 0;
            if (docs.Count > batchSize)
            {
                id = ++nextCursorId;
                cursors[id] = new Cursor { Ns = ns, Rest = new Queue<BsonDocument>(docs.Skip(batchSize)) };
                docs = docs.Take(batchSize).ToList();
            }
            return new BsonDocument("cursor", new BsonDocument { { "firstBatch", new BsonArray(docs) }, { "id", id }, { "ns", ns } });
        }

        static BsonDocument GetMore(BsonDocument cmd)
        {
            long id = cmd["getMore"].ToInt64();
            if (!cursors.TryGetValue(id, out var cursor)) throw new CommandException(43, $"cursor id {id} not found");
            int batchSize = cmd.GetValue("batchSize", 0).ToInt32();
            var batch = new BsonArray();
            while (cursor.Rest.Count > 0 && (batchSize <= 0 || batch.Count < batchSize)) batch.Add(cursor.Rest.Dequeue());
            if (cursor.Rest.Count == 0) { cursors.Remove(id); id = 0; }
            return new BsonDocument("cursor", new BsonDocument { { "nextBatch", batch }, { "id", id }, { "ns", cursor.Ns } });
        }

        static BsonDocument Update(BsonDocument cmd, string db)
        {
            string coll = cmd["update"].AsString;
            var docs = Collection(db, coll);
            int n = 0, modified = 0;
            foreach (BsonDocument u in cmd["updates"].AsBsonArray)
            {
                var change = u["u"].AsBsonDocument;
                if (change.Names.Any(x => x.StartsWith("$"))) throw new CommandException(9, "only a whole replacement is served");
                var doc = docs.FirstOrDefault(d => Matches(d, u["q"].AsBsonDocument));
                if (doc == null) continue;
                var before = doc.DeepClone();
                var id = doc["_id"];
                doc.Clear();
                doc["_id"] = change.GetValue("_id", id);
                foreach (var e in change) if (e.Name != "_id") doc[e.Name] = e.Value;
                n++;
                if (!doc.Equals(before)) modified++;
            }
            Save(db, coll);
            return new BsonDocument { { "n", n }, { "nModified", modified } };
        }

        static BsonDocument Delete(BsonDocument cmd, string db)
        {
            string coll = cmd["delete"].AsString;
            var docs = Collection(db, coll);
            int n = 0;
            foreach (BsonDocument d in cmd["deletes"].AsBsonArray)
            {
                var targets = docs.Where(x => Matches(x, d["q"].AsBsonDocument)).ToList();
                if (d.GetValue("limit", 0).ToInt32() == 1) targets = targets.Take(1).ToList();
                foreach (var t in targets) docs.Remove(t);
                n += targets.Count;
            }
            Save(db, coll);
            return new BsonDocument("n", n);
        }

        static BsonDocument Aggregate(BsonDocument cmd, string db)
        {
            string coll = cmd["aggregate"].AsString;
            IEnumerable<BsonDocument> docs = Collection(db, coll).Select(d => d.DeepClone().AsBsonDocument).ToList();
            foreach (BsonDocument stage in cmd["pipeline"].AsBsonArray)
            {
                var spec = stage[0];
                switch (stage.GetElement(0).Name)
                {
                    case "$match": docs = docs.Where(d => Matches(d, spec.AsBsonDocument)).ToList(); break;
                    case "$group": docs = Group(docs, spec.AsBsonDocument); break;
                    default: throw new CommandException(40324, $"Unrecognized pipeline stage name: '{stage.GetElement(0).Name}'");
                }
            }
            return CursorReply(db + "." + coll, docs.ToList(), 101);
        }

        static List<BsonDocument> Group(IEnumerable<BsonDocument> docs, BsonDocument spec)
        {
            var groups = new List<KeyValuePair<BsonValue, List<BsonDocument>>>();
            foreach (var d in docs)
            {
                var key = Evaluate(d, spec["_id"]);
                var g = groups.FirstOrDefault(x => x.Key.Equals(key));
                if (g.Value == null) groups.Add(g = new KeyValuePair<BsonValue, List<BsonDocument>>(key, new List<BsonDocument>()));
                g.Value.Add(d);
            }
            return groups.Select(g =>
            {
                var r = new BsonDocument("_id", g.Key);
                foreach (var acc in spec.Where(e => e.Name != "_id"))
                {
                    var a = acc.Value.AsBsonDocument.GetElement(0);
                    var values = g.Value.Select(d => Evaluate(d, a.Value)).ToList();
                    switch (a.Name)
                    {
                        case "$sum":
                            var nums = values.Where(v => v.IsNumeric).ToList();
                            r[acc.Name] = nums.All(v => v.IsInt32) && nums.Sum(v => (long)v.AsInt32) <= int.MaxValue ? (BsonValue)nums.Sum(v => v.AsInt32)
                                : nums.Any(v => v.IsDouble) ? (BsonValue)nums.Sum(v => v.ToDouble()) : nums.Sum(v => v.ToInt64());
                            break;
                        default: throw new CommandException(15952, $"unknown group operator '{a.Name}'");
                    }
                }
                return r;
            }).ToList();
        }

        static BsonValue Evaluate(BsonDocument doc, BsonValue expr)
        {
            if (expr.IsString && expr.AsString.StartsWith("$")) return Values(doc, expr.AsString.Substring(1)).FirstOrDefault() ?? BsonNull.Value;
            return expr;
        }

        // ---------------- queries ----------------

        static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument sort)
        {
            IOrderedEnumerable<BsonDocument> ordered = null;
            foreach (var e in sort)
            {
                Func<BsonDocument, BsonValue> key = d => Values(d, e.Name).FirstOrDefault() ?? BsonNull.Value;
                bool desc = e.Value.ToInt32() < 0;
                ordered = ordered == null ? (desc ? docs.OrderByDescending(key, Comparer) : docs.OrderBy(key, Comparer))
                    : (desc ? ordered.ThenByDescending(key, Comparer) : ordered.ThenBy(key, Comparer));
            }
            return ordered ?? docs;
        }

        // The values a dotted path reaches; an array is given whole and also element by element. Missing gives nothing.
        static List<BsonValue> Values(BsonValue root, string path)
        {
            var current = new List<BsonValue> { root };
            foreach (var part in path.Split('.'))
            {
                var next = new List<BsonValue>();
                foreach (var v in current)
                {
                    if (v is BsonDocument d && d.TryGetValue(part, out var child)) next.Add(child);
                    else if (v is BsonArray a)
                        foreach (var item in a)
                            if (item is BsonDocument id && id.TryGetValue(part, out var c)) next.Add(c);
                }
                current = next;
            }
            var result = new List<BsonValue>();
            foreach (var v in current)
            {
                result.Add(v);
                if (v is BsonArray a) result.AddRange(a);
            }
            return result;
        }

        static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (var e in filter)
            {
                switch (e.Name)
                {
                    case "$and": if (!e.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument))) return false; break;
                    case "$or": if (!e.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument))) return false; break;
                    default:
                        if (e.Name.StartsWith("$")) throw new CommandException(2, $"unknown top level operator: {e.Name}");
                        if (!FieldMatches(Values(doc, e.Name), e.Value)) return false;
                        break;
                }
            }
            return true;
        }

        static bool FieldMatches(List<BsonValue> values, BsonValue condition)
        {
            if (condition is BsonDocument cd && cd.ElementCount > 0 && cd.GetElement(0).Name.StartsWith("$"))
                return cd.All(op => Operator(values, op.Name, op.Value));
            return Equal(values, condition);
        }

        static bool Equal(List<BsonValue> values, BsonValue target)
        {
            if (target is BsonRegularExpression re) return values.Any(v => v.IsString && ToRegex(re).IsMatch(v.AsString));
            if (target.IsBsonNull && values.Count == 0) return true;
            return values.Any(v => Comparer.Compare(v, target) == 0);
        }

        static bool Operator(List<BsonValue> values, string op, BsonValue arg)
        {
            switch (op)
            {
                case "$ne": return !Equal(values, arg);
                default: throw new CommandException(2, $"unknown operator: {op}");
            }
        }

        static Regex ToRegex(BsonRegularExpression re)
        {
            var options = RegexOptions.CultureInvariant;
            foreach (char c in re.Options)
                options |= c == 'i' ? RegexOptions.IgnoreCase : c == 'm' ? RegexOptions.Multiline : c == 's' ? RegexOptions.Singleline : c == 'x' ? RegexOptions.IgnorePatternWhitespace : 0;
            return new Regex(re.Pattern, options);
        }

        // BSON comparison order: null < numbers < strings < documents < arrays < binary < ObjectId < bool < date < timestamp < regex
        static int Rank(BsonValue v)
        {
            switch (v.BsonType)
            {
                case BsonType.MinKey: return 0;
                case BsonType.Null: case BsonType.Undefined: return 1;
                case BsonType.Int32: case BsonType.Int64: case BsonType.Double: case BsonType.Decimal128: return 2;
                case BsonType.String: case BsonType.Symbol: return 3;
                case BsonType.Document: return 4;
                case BsonType.Array: return 5;
                case BsonType.Binary: return 6;
                case BsonType.ObjectId: return 7;
                case BsonType.Boolean: return 8;
                case BsonType.DateTime: return 9;
                case BsonType.Timestamp: return 10;
                case BsonType.RegularExpression: return 11;
                case BsonType.MaxKey: return 13;
                default: return 12;
            }
        }

        static readonly IComparer<BsonValue> Comparer = Comparer<BsonValue>.Create((a, b) =>
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            switch (ra)
            {
                case 1: return 0;
                case 2: return a.IsDecimal128 || b.IsDecimal128 ? a.ToDecimal().CompareTo(b.ToDecimal()) : a.ToDouble().CompareTo(b.ToDouble());
                case 3: return string.CompareOrdinal(a.ToString(), b.ToString());
                case 4:
                case 5:
                    return string.CompareOrdinal(a.ToJson(), b.ToJson());
                default: return a.CompareTo(b);
            }
        });
    }
}
