// Stand-in for the SQL Server that holds the SEC console database with the CloudMigration210
// schema (read by the Sec SecDataDataContext and the bootstrapper's DatabaseDataContext). It listens on 127.0.0.1
// only and speaks TDS 7.4 as Mono's System.Data.SqlClient sends it: PRELOGIN (answered with
// ENCRYPT_NOT_SUP, so no TLS), LOGIN7 with a SQL login checked against the seed, SQL batches,
// RPCs (sp_executesql with @p0.. parameters, or a procedure called by name). It answers only the statement shapes LINQ to SQL generates for this code
// (Store.cs parses them) over in-memory tables loaded from seed.json; nothing is written back.
// Start: mono SqlServerStandIn.exe --port 0 --seed seed.json   (first stdout line: listening 127.0.0.1:PORT)
// Connection string: User ID=<seed login.user>;Password=<seed login.password>;Data Source=127.0.0.1,PORT;Encrypt=False
//
// Decisions (kept the same in the Sec provider):
// - @ComputerIdList: comma-separated decimal ints ("1,2,3", spaces tolerated); @UserOrGroupList /
//   @usersAndGroups: comma-separated account names (DOMAIN\name), matched case-insensitively.
// - MigrationState holds the EndpointMigrationState ints: NotMigrating 0, Pending 1, Migrating 2,
//   Migrated 3, MigratedWithErrors 4, CloudAvailableWithErrors 5, PendingTimeout 6,
//   PendingTimeoutOffline 7, MigratingTimeout 8, RolledBack 9, Rejected 10, EndpointError 11.
// - Every procedure returns 0 as its return value; bad arguments give SQL errors (50000).
// - AddExclusion sets ExcludedByAdministrator=1 and ExclusionReason; RemoveExclusions clears both
//   (reason ''). AddMigrationJob adds a MigrationJob row (ID, Tag, InsertedAt, ComputerIdList) and
//   sets the computers to Pending with MigrationStateTimestamp = now (UTC). DeleteMigrationJob
//   deletes the job row only. SetState sets the given state, SetStateMigrating 2, SetStateInCloud 3,
//   SetStateCloudError 4 (MigratedWithErrors); the RuleID is kept in the computer's RuleID column.
// - NULL minutes mean "no timeout" (nothing moves). RefreshInCloudStates: 4 older than the minutes
//   -> 5. RefreshPendingTimeoutStates: 1 older than PendingTimeoutInMinutes -> 6 when the computer
//   sent a message after it became pending, else 7 once older than PendingTimeoutOfflineInMinutes.
//   RefreshMigratingTimeoutStates: 2 older than the minutes -> 8. ResetPendingStates: 1, 6, 7 -> 0.
//   ResetRolledBackComputers: 9 older than the minutes -> 0. RefreshEndpointReportedStates: a
//   computer's non-null ReportedState (seeded, what the endpoint reported) becomes its
//   MigrationState and is cleared. RefreshMigrationAgentReportedStates: when a
//   MigrationAgentStatus row of the latest job (Rollout = job ID) has an error Status (not 0, not
//   9999), the computers still Pending in that job become EndpointError (11).
// - UpdateMigrationAgentStatus(ComputerID, Status, JobID) upserts the row (Rollout = JobID).
//   SavePersistedData upserts CloudMigrationDataStore by Type (NULLs stored as '').
// - Views: vSecEndpoint shows the managed, not deleted computers with the ISecEndpoint columns;
//   InstalledFeatures/ActiveFeatures/ServerRoles/MigrationErrors are comma-separated int lists
//   ('' when empty). vCustomSubestates (ID, Name) comes from the sub-estates; vEndpointMigrationList
//   (ComputerId, MigrationJobId) has one row per computer of each job. vUpdateLocation, Parameter
//   (ServerGuid row), LatestDataCustomerSetting (ID, LicenseFamily), EvteniaAccount (ID, UserName)
//   are seed rows.
// - SubestatesOfUser: sub-estates whose Members list names one of the accounts ("*" = everyone).
//   ComputerIdList(@SubestateID): its ComputerIds. IsUserAllowedToMigrate: one row (IsAllowed bit):
//   1 when an account (or "*") is in the seed's MigrationAccess rows with Allowed=1 and none with 0.
// - EndpointMigrationList(@AddGroups): one Entry per computer Pending (in any job, so a package
//   rebuilt for a later or empty job still lists them):
//   "IdentityTagForMigration,Name,DomainName" plus ",GroupPath" when @AddGroups = 1.
// - LatestMigrationJobId(): the newest job (ID, InsertedAt), no row when there is none.
// - NumberOfUnmanagedEndpoints[Se]: computers with Managed=0 and not deleted (in the sub-estate);
//   NumberOfMigratedAndDeletedComputers[SE]: deleted computers in state 3; ...WithCentralErrors[SE]:
//   deleted computers in state 4 or 5; the ...ByOs functions group those by OperatingSystemCode.
// - FailNextStatements(n, number): the next n requests (batch or RPC) fail with that error number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        private readonly Store store;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly object sync = new object();
        private TcpListener listener;
        private int failCount;
        private int failNumber;

        public TdsServer(string seedPath)
        {
            store = Store.Load(seedPath);
        }

        public int Port { get; private set; }

        public static int Main(string[] args)
        {
            int port = 0;
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--seed") seed = args[i + 1];
            }

            var server = new TdsServer(seed);
            Console.WriteLine("listening 127.0.0.1:" + server.Start(port));
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public int Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            listener?.Stop();
            lock (sync)
            {
                foreach (var c in clients) c.Close();
                clients.Clear();
            }
        }

        /// <summary>Makes the next <paramref name="count"/> requests fail with SQL error <paramref name="errorNumber"/>.</summary>
        public void FailNextStatements(int count, int errorNumber)
        {
            lock (sync)
            {
                failCount = count;
                failNumber = errorNumber;
            }
        }

        private bool TakeFailure(out int number)
        {
            lock (sync)
            {
                number = failNumber;
                if (failCount <= 0) return false;
                failCount--;
                return true;
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (sync) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    new Session(this, client.GetStream()).Run();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("session failed: " + e);
            }
            finally
            {
                lock (sync) clients.Remove(client);
            }
        }

        /// <summary>One client connection: reads TDS messages and writes the answers.</summary>
        private sealed class Session
        {
            private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
            private readonly TdsServer server;
            private readonly Stream stream;
            private readonly Store.Context context;
            private int packetSize = 4096;

            public Session(TdsServer server, Stream stream)
            {
                this.server = server;
                this.stream = stream;
                context = new Store.Context(server.store);
            }

            public void Run()
            {
                while (true)
                {
                    byte type;
                    byte[] msg = ReadMessage(out type);
                    if (msg == null) return;
                    var r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: if (!Login(r, w)) { Send(w); return; } break;
                        case 0x01: SkipHeaders(r); Batch(Encoding.Unicode.GetString(msg, (int)r.BaseStream.Position, msg.Length - (int)r.BaseStream.Position), w); break;
                        case 0x03: SkipHeaders(r); Rpc(r, w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default: throw new InvalidDataException("unexpected TDS message type " + type);
                    }

                    Send(w);
                }
            }

            private byte[] ReadMessage(out byte type)
            {
                var body = new MemoryStream();
                var header = new byte[8];
                type = 0;
                while (true)
                {
                    if (!ReadExactly(header, 8)) return null;
                    type = header[0];
                    int len = (header[2] << 8) | header[3];
                    var part = new byte[len - 8];
                    if (!ReadExactly(part, part.Length)) return null;
                    body.Write(part, 0, part.Length);
                    if ((header[1] & 0x01) != 0) return body.ToArray();
                }
            }

            private bool ReadExactly(byte[] buffer, int count)
            {
                int done = 0;
                while (done < count)
                {
                    int n = stream.Read(buffer, done, count - done);
                    if (n <= 0) return false;
                    done += n;
                }

                return true;
            }

            private void Send(TokenWriter w)
            {
                byte[] data = w.ToArray();
                int max = packetSize - 8, offset = 0;
                byte id = 1;
                do
                {
                    int len = Math.Min(max, data.Length - offset);
                    bool last = offset + len >= data.Length;
                    var packet = new byte[len + 8];
                    packet[0] = 0x04;
                    packet[1] = (byte)(last ? 1 : 0);
                    packet[2] = (byte)((len + 8) >> 8);
                    packet[3] = (byte)(len + 8);
                    packet[5] = 51;
                    packet[6] = id++;
                    Buffer.BlockCopy(data, offset, packet, 8, len);
                    stream.Write(packet, 0, packet.Length);
                    offset += len;
                }
                while (offset < data.Length);
                stream.Flush();
            }

            private static void SkipHeaders(BinaryReader r)
            {
                int total = r.ReadInt32();
                r.BaseStream.Position += total - 4;
            }

            private void PreLogin(TokenWriter w)
            {
                // Options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; then data.
                byte[][] data = { new byte[] { 13, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
                int offset = data.Length * 5 + 1;
                for (int i = 0; i < data.Length; i++)
                {
                    w.Byte((byte)i);
                    w.BigEndian16(offset);
                    w.BigEndian16(data[i].Length);
                    offset += data[i].Length;
                }

                w.Byte(0xFF);
                foreach (var d in data) w.Bytes(d);
            }

            private bool Login(BinaryReader r, TokenWriter w)
            {
                byte[] login = ((MemoryStream)r.BaseStream).ToArray();
                int requested = BitConverter.ToInt32(login, 8);
                string user = LoginString(login, 40, false), password = LoginString(login, 44, true);
                string database = LoginString(login, 68, false);
                if (user != server.store.User || password != server.store.Password)
                {
                    w.Error(18456, 14, "Login failed for user '" + user + "'.");
                    w.Done(0xFD, 0x02, 0, 0);
                    return false;
                }

                if (requested >= 512 && requested <= 32767) packetSize = requested;
                w.EnvChange(1, string.IsNullOrEmpty(database) ? "EETest" : database, "master");
                w.Byte(0xE3);
                w.Int16(3 + Collation.Length);
                w.Byte(7);
                w.Byte((byte)Collation.Length);
                w.Bytes(Collation);
                w.Byte(0);
                w.EnvChange(2, "us_english", string.Empty);
                var ack = new TokenWriter();
                ack.Byte(1);
                ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                ack.BVarChar("Microsoft SQL Server");
                ack.Bytes(new byte[] { 13, 0, 0x0F, 0xA0 });
                byte[] body = ack.ToArray();
                w.Byte(0xAD);
                w.Int16(body.Length);
                w.Bytes(body);
                w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
                w.Done(0xFD, 0, 0, 0);
                return true;
            }

            private static string LoginString(byte[] login, int at, bool password)
            {
                int offset = BitConverter.ToUInt16(login, at), len = BitConverter.ToUInt16(login, at + 2) * 2;
                var bytes = new byte[len];
                Buffer.BlockCopy(login, offset, bytes, 0, len);
                if (password)
                {
                    for (int i = 0; i < len; i++)
                    {
                        int b = bytes[i] ^ 0xA5;
                        bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                    }
                }

                return Encoding.Unicode.GetString(bytes);
            }

            private void Batch(string sql, TokenWriter w)
            {
                int number;
                if (server.TakeFailure(out number))
                {
                    w.Error(number, 16, "Injected failure " + number + ".");
                    w.Done(0xFD, 0x02, 0, 0);
                    return;
                }

                try
                {
                    foreach (var result in context.Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)))
                    {
                        WriteResult(w, result, 0xFD);
                    }

                    w.Done(0xFD, 0, 0, 0);
                }
                catch (SqlError e)
                {
                    w.Error(e.Number, 16, e.Message);
                    w.Done(0xFD, 0x02, 0, 0);
                }
            }

            private static void WriteResult(TokenWriter w, Store.Result result, byte doneToken)
            {
                if (result.Table != null)
                {
                    w.ColMetadata(result.Table.Cols);
                    foreach (var row in result.Table.Rows) w.Row(result.Table.Cols, row);
                    w.Done(doneToken, 0x11, 0xC1, result.Table.Rows.Count);
                }
                else if (result.Count >= 0)
                {
                    w.Done(doneToken, 0x11, 0xC3, result.Count);
                }
            }

            private void Rpc(BinaryReader r, TokenWriter w)
            {
                int nameLength = r.ReadUInt16();
                string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(nameLength));
                r.ReadUInt16();
                var parameters = new List<RpcParameter>();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    var p = new RpcParameter { Name = new string(r.ReadChars(r.ReadByte())) };
                    p.Output = (r.ReadByte() & 1) != 0;
                    p.Value = TdsValues.Read(r);
                    parameters.Add(p);
                }

                int number;
                if (server.TakeFailure(out number))
                {
                    w.Error(number, 16, "Injected failure " + number + ".");
                    w.Done(0xFE, 0x02, 0, 0);
                    return;
                }

                try
                {
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    int returnStatus = 0;
                    if (proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    {
                        for (int i = 2; i < parameters.Count; i++) values[parameters[i].Name] = parameters[i].Value;
                        foreach (var result in context.Execute((string)parameters[0].Value, values)) WriteResult(w, result, 0xFF);
                    }
                    else
                    {
                        foreach (var p in parameters) values[p.Name.TrimStart('@')] = p.Value;
                        var result = context.CallProcedure(proc, values, out returnStatus);
                        WriteResult(w, new Store.Result { Table = result }, 0xFF);
                    }

                    w.Byte(0x79);
                    w.Int32(returnStatus);
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (parameters[i].Output) w.ReturnValue(i, parameters[i].Name, values.TryGetValue(parameters[i].Name, out object v) ? v : null);
                    }

                    w.Done(0xFE, 0, 0xE0, 0);
                }
                catch (SqlError e)
                {
                    w.Error(e.Number, 16, e.Message);
                    w.Done(0xFE, 0x02, 0, 0);
                }
            }

            private sealed class RpcParameter
            {
                public string Name;
                public bool Output;
                public object Value;
            }
        }
    }

    /// <summary>A SQL error with its number, sent to the client as an ERROR token.</summary>
    public sealed class SqlError : Exception
    {
        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>Builds a TDS token stream.</summary>
    internal sealed class TokenWriter
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter w;

        public TokenWriter()
        {
            w = new BinaryWriter(buffer);
        }

        public byte[] ToArray() => buffer.ToArray();

        public void Byte(byte b) => w.Write(b);

        public void Bytes(byte[] b) => w.Write(b);

        public void Int16(int v) => w.Write((ushort)v);

        public void Int32(int v) => w.Write(v);

        public void BigEndian16(int v)
        {
            w.Write((byte)(v >> 8));
            w.Write((byte)v);
        }

        public void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + (newValue.Length + oldValue.Length) * 2));
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Done(byte token, int status, int command, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }

        public void Error(int number, byte severity, string message)
        {
            var body = new TokenWriter();
            body.Int32(number);
            body.Byte(1);
            body.Byte(severity);
            body.UsVarChar(message);
            body.BVarChar("SQLSTANDIN");
            body.BVarChar(string.Empty);
            body.Int32(1);
            byte[] b = body.ToArray();
            w.Write((byte)0xAA);
            w.Write((ushort)b.Length);
            w.Write(b);
        }

        public void ColMetadata(List<Col> cols)
        {
            w.Write((byte)0x81);
            w.Write((ushort)cols.Count);
            foreach (var c in cols)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                TypeInfo(c.Type);
                BVarChar(c.Name);
            }
        }

        public void Row(List<Col> cols, object[] row)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, row[i]);
        }

        public void ReturnValue(int ordinal, string name, object value)
        {
            char type = Col.TypeOf(value, 'i');
            w.Write((byte)0xAC);
            w.Write((ushort)ordinal);
            BVarChar(name);
            w.Write((byte)1);
            w.Write(0);
            w.Write((ushort)0x0001);
            TypeInfo(type);
            Value(type, value);
        }

        private void TypeInfo(char type)
        {
            switch (type)
            {
                case 'i': w.Write((byte)0x26); w.Write((byte)4); break;
                case 'b': w.Write((byte)0x68); w.Write((byte)1); break;
                case 'd': w.Write((byte)0x6F); w.Write((byte)8); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
        }

        private void Value(char type, object v)
        {
            if (type == 's')
            {
                if (v == null)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }

                byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ulong)b.Length);
                if (b.Length > 0)
                {
                    w.Write(b.Length);
                    w.Write(b);
                }

                w.Write(0);
                return;
            }

            if (v == null)
            {
                w.Write((byte)0);
                return;
            }

            switch (type)
            {
                case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                case 'b': w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
                default:
                    w.Write((byte)8);
                    TdsValues.WriteDateTime(w, (DateTime)v);
                    break;
            }
        }
    }

    /// <summary>Reads RPC parameter values and converts SQL datetime.</summary>
    internal static class TdsValues
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        public static void WriteDateTime(BinaryWriter w, DateTime d)
        {
            w.Write((d.Date - Epoch).Days);
            w.Write((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
        }

        public static DateTime ReadDateTime(int days, uint ticks)
        {
            return Epoch.AddDays(days).AddTicks((long)Math.Round(ticks * (double)TimeSpan.TicksPerSecond / 300.0));
        }

        /// <summary>Rounds to the 1/300 s steps of SQL datetime, as storing it would.</summary>
        public static DateTime Round(DateTime d)
        {
            uint ticks = (uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
            return ReadDateTime((d.Date - Epoch).Days, ticks);
        }

        public static object Read(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6F: case 0x6D: case 0x24:
                    {
                        r.ReadByte();
                        int len = r.ReadByte();
                        if (len == 0) return null;
                        byte[] b = r.ReadBytes(len);
                        if (type == 0x68) return b[0] != 0;
                        if (type == 0x24) return new Guid(b);
                        if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        if (type == 0x6F) return len == 4 ? Epoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)) : ReadDateTime(BitConverter.ToInt32(b, 0), BitConverter.ToUInt32(b, 4));
                        return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                    }

                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = r.ReadUInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) r.ReadBytes(5);
                        byte[] b;
                        if (max == 0xFFFF)
                        {
                            b = ReadPlp(r);
                        }
                        else
                        {
                            int len = r.ReadUInt16();
                            b = len == 0xFFFF ? null : r.ReadBytes(len);
                        }

                        return Decode(type, b);
                    }

                case 0x63: case 0x23: case 0x22:
                    {
                        r.ReadInt32();
                        if (type != 0x22) r.ReadBytes(5);
                        int len = r.ReadInt32();
                        return Decode(type, len == -1 ? null : r.ReadBytes(len));
                    }

                default: throw new SqlError(8016, "Unsupported parameter type 0x" + type.ToString("X2") + ".");
            }
        }

        private static object Decode(byte type, byte[] b)
        {
            if (b == null) return null;
            if (type == 0xA5 || type == 0xAD || type == 0x22) return b;
            if (type == 0xA7 || type == 0xAF || type == 0x23) return Encoding.GetEncoding(28591).GetString(b);
            return Encoding.Unicode.GetString(b);
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            while (true)
            {
                int chunk = r.ReadInt32();
                if (chunk == 0) return data.ToArray();
                data.Write(r.ReadBytes(chunk), 0, chunk);
            }
        }
    }
}
