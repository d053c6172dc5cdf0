// In-memory tables of the SQL Server stand-in (see TdsServer.cs for what it stands in for and the
// decisions) and a parser for the statement shapes LINQ to SQL generates: SELECT [TOP (n)] columns
// FROM table | view | table function | (subquery) [WHERE ..] [ORDER BY ..], scalar function
// SELECTs, EXEC @RETURN_VALUE = proc @A = @p0, SET options.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace SqlServerStandIn
{
    /// <summary>A column: name and type ('i' int, 'b' bit, 'd' datetime, 's' nvarchar).</summary>
    public sealed class Col
    {
        public Col(string name, char type, bool nullable = true)
        {
            Name = name;
            Type = type;
            Nullable = nullable;
        }

        public string Name { get; }

        public char Type { get; }

        public bool Nullable { get; }

        public static char TypeOf(object v, char fallback)
        {
            if (v is bool) return 'b';
            if (v is DateTime) return 'd';
            if (v is string) return 's';
            if (v is int || v is short || v is byte || v is long) return 'i';
            return fallback;
        }

        public object Coerce(object v)
        {
            if (v == null)
            {
                if (!Nullable) throw new SqlError(515, "Cannot insert the value NULL into column '" + Name + "'.");
                return null;
            }

            switch (Type)
            {
                // A long outside the int range makes Convert.ToInt32 throw OverflowException,
                // which is not a SqlError and so is not sent to the client as an error token,
                // unlike SQL Server, which answers with arithmetic overflow error 8115.
                case 'i': return Convert.ToInt32(v, CultureInfo.InvariantCulture);
                // A string other than '1' or 'true', such as '2' or 'yes', gives false here,
                // unlike SQL Server, which turns any nonzero numeric string into 1 and raises a
                // conversion error for text other than 'true' or 'false'.
                case 'b': return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                case 'd': return TdsValues.Round(v is string t ? DateTime.Parse(t, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) : (DateTime)v);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }

    public sealed class Table
    {
        public Table(string name, List<Col> cols)
        {
            Name = name;
            Cols = cols;
        }

        public string Name { get; }

        public List<Col> Cols { get; }

        public List<object[]> Rows { get; } = new List<object[]>();

        /// <summary>
        /// An unknown column name gives -1 here, so Get and Set then fail with
        /// IndexOutOfRangeException instead of SQL Server's "Invalid column name" error 207.
        /// </summary>
        public int Index(string col) => Cols.FindIndex(c => c.Name.Equals(col, StringComparison.OrdinalIgnoreCase));

        public object Get(object[] row, string col) => row[Index(col)];

        public void Set(object[] row, string col, object v)
        {
            int i = Index(col);
            row[i] = Cols[i].Coerce(v);
        }

        /// <summary>Builds a table from "Name type[?],..." (types i b d s; ? = nullable).</summary>
        public static Table Of(string name, string schema)
        {
            return new Table(name, schema.Split(',').Select(c => c.Trim().Split(' ')).Select(p => new Col(p[0], p[1][0], p[1].EndsWith("?"))).ToList());
        }

        public Table Project(string name, params string[] cols)
        {
            var t = new Table(name, cols.Select(c => Cols[Index(c)]).ToList());
            foreach (var r in Rows) t.Rows.Add(cols.Select(c => Get(r, c)).ToArray());
            return t;
        }
    }

    public sealed class Store
    {
        private const int Pending = 1, Migrating = 2, Migrated = 3, MigratedWithErrors = 4, CloudAvailableWithErrors = 5, PendingTimeout = 6,
            PendingTimeoutOffline = 7, MigratingTimeout = 8, RolledBack = 9, EndpointError = 11;

        private static readonly Dictionary<string, string> Schemas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CloudMigrationDataStore"] = "ID i,Type s,Version s,Checksum s,InsertedAt d,LastUpdated d,Content s",
            ["MigrationAgentStatus"] = "ComputerID i,Status i,Rollout i,LastUpdated d,InsertedAt d",
            ["Computers"] = "ComputerId i,Name s,DomainName s,Description s,DnsName s,Ip4Address s,OperatingSystemCode i,PlatformCode i,ServicePack s,"
                + "IdentityTag s,IdentityTagForMigration s,LastMessageTime d,LastLoggedOnUser s,RmsAddress s,SavVersion s,SavLine s,IsAdSyncAutoProtected b,"
                + "GroupId i,GroupPath s,InstalledFeatures s,ActiveFeatures s,ServerRoles s,PrimaryUpdateLocationIsUncPath b,PrimaryUpdateLocation s,"
                + "ExcludedByAdministrator b,ExclusionReason s,MigrationState i,MigrationStateTimestamp d,MigrationErrors s,InCurrentSubestate b,"
                + "Managed b,Deleted b,ReportedState i?,RuleID i?",
            ["Subestates"] = "ID i,Name s,Members s,ComputerIds s",
            ["MigrationJob"] = "ID i,Tag s,InsertedAt d,ComputerIdList s",
            ["MigrationAccess"] = "Name s,Allowed b",
            ["Parameter"] = "Name s,Value s?",
            ["vUpdateLocation"] = "Path s,SumHostName s,SumDomainName s?,SumIpAddress s?",
            ["LatestDataCustomerSetting"] = "ID i,LicenseFamily s?",
            ["EvteniaAccount"] = "ID i,UserName s",
        };

        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public string User { get; private set; }

        public string Password { get; private set; }

        private static DateTime Now => TdsValues.Round(DateTime.UtcNow);

        private Table Computers => tables["Computers"];

        public static Store Load(string seedPath)
        {
            var store = new Store();
            foreach (var s in Schemas) store.tables[s.Key] = Table.Of(s.Key, s.Value);
            var seed = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(seedPath));
            var login = (Dictionary<string, object>)seed["login"];
            store.User = (string)login["user"];
            store.Password = (string)login["password"];
            foreach (var entry in (Dictionary<string, object>)seed["tables"])
            {
                var rows = ((object[])entry.Value).Cast<Dictionary<string, object>>().ToList();
                if (!store.tables.TryGetValue(entry.Key, out Table t))
                {
                    // Seed-only tables take their columns from the seed rows.
                    var cols = rows.SelectMany(r => r).GroupBy(kv => kv.Key).Select(g => new Col(g.Key, Infer(g.Key, g.First(v => v.Value != null).Value))).ToList();
                    store.tables[entry.Key] = t = new Table(entry.Key, cols);
                }

                foreach (var r in rows) store.Insert(t, r.ToDictionary(kv => kv.Key, kv => Expand(kv.Value), StringComparer.OrdinalIgnoreCase), false);
            }

            return store;
        }

        private static char Infer(string name, object v)
        {
            char t = Col.TypeOf(v, 's');
            return t == 's' && (name.EndsWith("At") || name.EndsWith("Time") || name.EndsWith("Timestamp") || name.EndsWith("Updated")) ? 'd' : t;
        }

        /// <summary>Seed strings: $MACHINE is this host's name, $NOW / $NOW-30 the current UTC time (minus minutes).</summary>
        private static object Expand(object v)
        {
            if (!(v is string s)) return v;
            if (s.StartsWith("$NOW")) return DateTime.UtcNow.AddMinutes(s.Length > 4 ? double.Parse(s.Substring(4), CultureInfo.InvariantCulture) : 0);
            return s.Replace("$MACHINE", Environment.MachineName);
        }

        /// <summary>Inserts a row; missing NOT NULL columns of the seed get '', 0, false or now.</summary>
        internal object[] Insert(Table t, IDictionary<string, object> values, bool strict)
        {
            var row = new object[t.Cols.Count];
            for (int i = 0; i < row.Length; i++)
            {
                var c = t.Cols[i];
                if (values.TryGetValue(c.Name, out object v)) row[i] = c.Coerce(v);
                else if (i == 0 && c.Name == "ID" && c.Type == 'i') row[i] = t.Rows.Count == 0 ? 1 : t.Rows.Max(r => (int)r[0]) + 1;
                else if (c.Name == "Managed" || c.Name == "InCurrentSubestate") row[i] = true;
                else if (!c.Nullable && strict) throw new SqlError(515, "Cannot insert the value NULL into column '" + c.Name + "', table '" + t.Name + "'.");
                else if (!c.Nullable) row[i] = c.Type == 's' ? string.Empty : c.Type == 'i' ? 0 : c.Type == 'b' ? false : (object)Now;
            }

            if (Schemas.ContainsKey(t.Name) && t.Rows.Any(r => Equals(r[0], row[0])))
            {
                throw new SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_" + t.Name + "'. Cannot insert duplicate key in object 'CloudMigration210." + t.Name + "'.");
            }

            t.Rows.Add(row);
            return row;
        }

        internal Table Resolve(string name)
        {
            if (name.Equals("vSecEndpoint", StringComparison.OrdinalIgnoreCase))
            {
                var view = new Table(name, Computers.Cols);
                view.Rows.AddRange(Computers.Rows.Where(r => (bool)Computers.Get(r, "Managed") && !(bool)Computers.Get(r, "Deleted")));
                return view;
            }

            if (name.Equals("vCustomSubestates", StringComparison.OrdinalIgnoreCase)) return tables["Subestates"].Project(name, "ID", "Name");
            if (name.Equals("vEndpointMigrationList", StringComparison.OrdinalIgnoreCase))
            {
                var view = Table.Of(name, "ComputerId i,MigrationJobId i");
                foreach (var job in tables["MigrationJob"].Rows) view.Rows.AddRange(Ids(job[3]).Select(id => new object[] { id, job[0] }));
                return view;
            }

            if (tables.TryGetValue(name, out Table t)) return t;
            throw new SqlError(208, "Invalid object name 'CloudMigration210." + name + "'.");
        }

        private static List<int> Ids(object list)
        {
            return (list as string ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s.Trim(), out int id) ? id : throw new SqlError(245, "Conversion failed when converting the nvarchar value '" + s + "' to data type int.")).ToList();
        }

        private static List<string> Names(object list)
        {
            return (list as string ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private IEnumerable<object[]> ComputersIn(object list)
        {
            var ids = Ids(list);
            return Computers.Rows.Where(r => ids.Contains((int)r[0])).ToList();
        }

        private int State(object[] c) => (int)Computers.Get(c, "MigrationState");

        private void SetState(object[] c, int state)
        {
            Computers.Set(c, "MigrationState", state);
            Computers.Set(c, "MigrationStateTimestamp", Now);
        }

        private bool OlderThan(object[] c, object minutes) => minutes != null && (DateTime)Computers.Get(c, "MigrationStateTimestamp") <= Now.AddMinutes(-Convert.ToInt32(minutes));

        private object[] LatestJob() => tables["MigrationJob"].Rows.OrderByDescending(r => (DateTime)r[2]).ThenByDescending(r => (int)r[0]).FirstOrDefault();

        private IEnumerable<object[]> InSubestate(object subestateId)
        {
            if (subestateId == null) return Computers.Rows;
            var se = tables["Subestates"].Rows.FirstOrDefault(r => (int)r[0] == Convert.ToInt32(subestateId));
            var ids = se == null ? new List<int>() : Ids(se[3]);
            return Computers.Rows.Where(r => ids.Contains((int)r[0]));
        }

        internal object CallScalar(string name, List<object> args)
        {
            object se = args.Count > 0 ? args[0] : null;
            var rows = InSubestate(se).ToList();
            Func<object[], bool> deleted = r => (bool)Computers.Get(r, "Deleted");
            switch (name.ToLowerInvariant())
            {
                case "numberofunmanagedendpoints":
                case "numberofunmanagedendpointsse": return rows.Count(r => !deleted(r) && !(bool)Computers.Get(r, "Managed"));
                case "numberofmigratedanddeletedcomputers":
                case "numberofmigratedanddeletedcomputersse": return rows.Count(r => deleted(r) && State(r) == Migrated);
                case "numberofdeletedcomputerswithcentralerrors":
                case "numberofdeletedcomputerswithcentralerrorsse": return rows.Count(r => deleted(r) && (State(r) == MigratedWithErrors || State(r) == CloudAvailableWithErrors));
                default: throw new SqlError(4121, "Cannot find either column \"CloudMigration210\" or the user-defined function or aggregate \"CloudMigration210." + name + "\", or the name is ambiguous.");
            }
        }

        internal Table CallTableFunction(string name, List<object> args)
        {
            object a = args.Count > 0 ? args[0] : null;
            switch (name.ToLowerInvariant())
            {
                case "subestatesofuser":
                    {
                        var names = Names(a);
                        var t = new Table(name, Table.Of(name, "ID i,Name s").Cols);
                        foreach (var r in tables["Subestates"].Rows.Where(r => Names(r[2]).Any(m => m == "*" || names.Contains(m, StringComparer.OrdinalIgnoreCase))))
                        {
                            t.Rows.Add(new[] { r[0], r[1] });
                        }

                        return t;
                    }

                case "computeridlist":
                    {
                        var t = Table.Of(name, "ComputerId i");
                        t.Rows.AddRange(InSubestate(a).Select(r => new[] { r[0] }));
                        return t;
                    }

                case "endpointmigrationlist":
                    {
                        var t = Table.Of(name, "Entry s?");
                        bool groups = a != null && Convert.ToBoolean(a);
                        foreach (var c in Computers.Rows.Where(c => State(c) == Pending))
                        {
                            string entry = string.Join(",", new[] { "IdentityTagForMigration", "Name", "DomainName" }.Select(col => Computers.Get(c, col)));
                            t.Rows.Add(new object[] { groups ? entry + "," + Computers.Get(c, "GroupPath") : entry });
                        }

                        return t;
                    }

                case "latestmigrationjobid":
                    {
                        var t = Table.Of(name, "ID i,InsertedAt d");
                        var job = LatestJob();
                        if (job != null) t.Rows.Add(new[] { job[0], job[2] });
                        return t;
                    }

                case "deletedmigratedcomputersbyos":
                case "deletedcomputerswithcentralerrorsbyos":
                    {
                        var t = Table.Of(name, "OsCode i,Count i?");
                        var states = name.ToLowerInvariant().StartsWith("deletedmigrated") ? new[] { Migrated } : new[] { MigratedWithErrors, CloudAvailableWithErrors };
                        foreach (var g in Computers.Rows.Where(r => (bool)Computers.Get(r, "Deleted") && states.Contains(State(r))).GroupBy(r => (int)Computers.Get(r, "OperatingSystemCode")))
                        {
                            t.Rows.Add(new object[] { g.Key, g.Count() });
                        }

                        return t;
                    }

                default: throw new SqlError(208, "Invalid object name 'CloudMigration210." + name + "'.");
            }
        }

        /// <summary>Runs a procedure; returns its result set (or null) and sets its return value.</summary>
        internal Table CallProcedure(string name, IDictionary<string, object> a, out int returnValue)
        {
            returnValue = 0;
            Func<string, object> arg = n => a.TryGetValue(n, out object v) ? v : null;
            switch (name.ToLowerInvariant())
            {
                case "addexclusion":
                    foreach (var c in ComputersIn(arg("ComputerIdList")))
                    {
                        Computers.Set(c, "ExcludedByAdministrator", true);
                        Computers.Set(c, "ExclusionReason", arg("Reason") ?? string.Empty);
                    }

                    break;
                case "removeexclusions":
                    foreach (var c in ComputersIn(arg("ComputerIdList")))
                    {
                        Computers.Set(c, "ExcludedByAdministrator", false);
                        Computers.Set(c, "ExclusionReason", string.Empty);
                    }

                    break;
                case "addmigrationjob":
                    Insert(tables["MigrationJob"], new Dictionary<string, object> { ["Tag"] = arg("Tag") ?? string.Empty, ["InsertedAt"] = Now, ["ComputerIdList"] = arg("ComputerIdList") ?? string.Empty }, true);
                    foreach (var c in ComputersIn(arg("ComputerIdList"))) SetState(c, Pending);
                    break;
                case "deletemigrationjob":
                    tables["MigrationJob"].Rows.RemoveAll(r => Equals(r[0], arg("MigrationJobID")));
                    break;
                case "setstate":
                case "setstateincloud":
                case "setstatemigrating":
                case "setstateclouderror":
                    {
                        string n = name.ToLowerInvariant();
                        object state = n == "setstate" ? arg("Status") : n == "setstateincloud" ? Migrated : n == "setstatemigrating" ? Migrating : MigratedWithErrors;
                        if (state == null) throw new SqlError(50000, "Status must not be NULL.");
                        foreach (var c in ComputersIn(arg("ComputerIdList")))
                        {
                            SetState(c, Convert.ToInt32(state));
                            Computers.Set(c, "RuleID", arg("RuleID"));
                        }

                        break;
                    }

                case "refreshincloudstates":
                    foreach (var c in Computers.Rows.Where(c => State(c) == MigratedWithErrors && OlderThan(c, arg("CriticalTimeoutInMinutes"))).ToList()) SetState(c, CloudAvailableWithErrors);
                    break;
                case "refreshpendingtimeoutstates":
                    foreach (var c in Computers.Rows.Where(c => State(c) == Pending).ToList())
                    {
                        bool online = (DateTime)Computers.Get(c, "LastMessageTime") > (DateTime)Computers.Get(c, "MigrationStateTimestamp");
                        if (online && OlderThan(c, arg("PendingTimeoutInMinutes"))) SetState(c, PendingTimeout);
                        else if (!online && OlderThan(c, arg("PendingTimeoutInMinutes")) && OlderThan(c, arg("PendingTimeoutOfflineInMinutes"))) SetState(c, PendingTimeoutOffline);
                    }

                    break;
                case "refreshmigratingtimeoutstates":
                    foreach (var c in Computers.Rows.Where(c => State(c) == Migrating && OlderThan(c, arg("MigratingTimeoutInMinutes"))).ToList()) SetState(c, MigratingTimeout);
                    break;
                case "resetpendingstates":
                    foreach (var c in Computers.Rows.Where(c => State(c) == Pending || State(c) == PendingTimeout || State(c) == PendingTimeoutOffline).ToList()) SetState(c, 0);
                    break;
                case "resetrolledbackcomputers":
                    foreach (var c in Computers.Rows.Where(c => State(c) == RolledBack && OlderThan(c, arg("UnknownStateTimeoutInMinutes"))).ToList()) SetState(c, 0);
                    break;
                case "refreshendpointreportedstates":
                    foreach (var c in Computers.Rows.Where(c => Computers.Get(c, "ReportedState") != null).ToList())
                    {
                        SetState(c, (int)Computers.Get(c, "ReportedState"));
                        Computers.Set(c, "ReportedState", null);
                    }

                    break;
                case "refreshmigrationagentreportedstates":
                    {
                        var job = LatestJob();
                        if (job != null && tables["MigrationAgentStatus"].Rows.Any(r => Equals(r[2], job[0]) && (int)r[1] != 0 && (int)r[1] != 9999))
                        {
                            foreach (var c in ComputersIn(job[3]).Where(c => State(c) == Pending)) SetState(c, EndpointError);
                        }

                        break;
                    }

                case "updatemigrationagentstatus":
                    {
                        var t = tables["MigrationAgentStatus"];
                        var row = t.Rows.FirstOrDefault(r => Equals(r[0], arg("ComputerID"))) ?? Insert(t, new Dictionary<string, object> { ["ComputerID"] = arg("ComputerID"), ["Status"] = 0, ["Rollout"] = 0, ["LastUpdated"] = Now, ["InsertedAt"] = Now }, true);
                        t.Set(row, "Status", arg("Status"));
                        t.Set(row, "Rollout", arg("JobID"));
                        t.Set(row, "LastUpdated", Now);
                        break;
                    }

                case "savepersisteddata":
                    {
                        var t = tables["CloudMigrationDataStore"];
                        string type = (string)arg("Type") ?? string.Empty;
                        var row = t.Rows.FirstOrDefault(r => type.Equals((string)r[1], StringComparison.OrdinalIgnoreCase)) ?? Insert(t, new Dictionary<string, object> { ["Type"] = type, ["InsertedAt"] = Now }, false);
                        foreach (var col in new[] { "Checksum", "Version", "Content" }) t.Set(row, col, arg(col) ?? string.Empty);
                        t.Set(row, "LastUpdated", Now);
                        break;
                    }

                case "isuserallowedtomigrate":
                    {
                        var names = Names(arg("usersAndGroups"));
                        var rules = tables["MigrationAccess"].Rows.Where(r => (string)r[0] == "*" || names.Contains((string)r[0], StringComparer.OrdinalIgnoreCase)).ToList();
                        var t = Table.Of(name, "IsAllowed b");
                        t.Rows.Add(new object[] { rules.Any(r => (bool)r[1]) && !rules.Any(r => !(bool)r[1]) });
                        return t;
                    }

                default: throw new SqlError(2812, "Could not find stored procedure 'CloudMigration210." + name + "'.");
            }

            return null;
        }

        /// <summary>One statement's answer: a result set, or a row count (-1 for none).</summary>
        public sealed class Result
        {
            public Table Table;
            public long Count = -1;
        }

        /// <summary>A connection's access to the shared store, one statement at a time.</summary>
        public sealed class Context
        {
            private readonly Store store;

            public Context(Store store)
            {
                this.store = store;
            }

            public List<Result> Execute(string sql, IDictionary<string, object> variables)
            {
                // A single lock on the whole store makes statements from every connection run one
                // after another, unlike SQL Server, which runs sessions concurrently and locks
                // only the rows or pages they touch.
                lock (store)
                {
                    return new SqlParser(store, sql, variables).Run();
                }
            }

            public Table CallProcedure(string name, IDictionary<string, object> args, out int returnValue)
            {
                lock (store)
                {
                    // Only the last dot-separated part of the name, without brackets, picks the
                    // procedure, so "[dbo].[AddExclusion]" and "AddExclusion" reach the same case;
                    // SQL Server resolves the schema part too.
                    return store.CallProcedure(name.Split('.').Last().Trim('[', ']'), args, out returnValue);
                }
            }
        }
    }
}
