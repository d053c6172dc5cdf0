// Parses and runs one batch of the statement shapes LINQ to SQL generates (not general SQL) over
// the stand-in's tables; see Store.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Only SELECT, EXEC and SET statements are accepted, with no JOIN or GROUP BY; SQL Server runs
    /// these and other statements, while here they give error 102.
    /// </summary>
    internal sealed class SqlParser
    {
        private static readonly string[] StatementWords = { "SELECT", "EXEC", "EXECUTE", "SET" };
        private readonly Store store;
        private readonly string sql;
        private readonly IDictionary<string, object> vars;
        private readonly List<Tok> toks = new List<Tok>();
        private int pos;

        public SqlParser(Store store, string sql, IDictionary<string, object> vars)
        {
            this.store = store;
            this.sql = sql;
            this.vars = vars;
            Tokenize();
        }

        public List<Store.Result> Run()
        {
            var results = new List<Store.Result>();
            while (pos < toks.Count)
            {
                if (Sym(";")) continue;
                string w = toks[pos].Kind == 'w' ? toks[pos].Text.ToUpperInvariant() : null;
                if (w == "SELECT") results.Add(new Store.Result { Table = Select() });
                else if (w == "EXEC" || w == "EXECUTE") results.Add(Exec());
                else if (w == "SET")
                {
                    // SET statements are skipped without effect, whereas SQL Server applies the
                    // option they set.
                    pos++;
                    while (pos < toks.Count && !Peek(";") && !AtStatement()) pos++;
                }
                else throw Syntax();
            }

            return results;
        }

        private SqlError Syntax() => new SqlError(102, "Incorrect syntax near '" + (pos < toks.Count ? toks[pos].Text : "end") + "' in: " + sql);

        private void Tokenize()
        {
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
                int start = i;
                if (c == '[')
                {
                    var sb = new StringBuilder();
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == ']' && (i + 1 >= sql.Length || sql[i + 1] != ']')) break;
                        if (sql[i] == ']') i++;
                        sb.Append(sql[i]);
                    }

                    i++;
                    toks.Add(new Tok('q', sb.ToString()));
                }
                else if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' || c == '\'')
                {
                    var sb = new StringBuilder();
                    for (i = sql.IndexOf('\'', i) + 1; i < sql.Length; i++)
                    {
                        if (sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')) break;
                        if (sql[i] == '\'') i++;
                        sb.Append(sql[i]);
                    }

                    i++;
                    toks.Add(new Tok('s', sb.ToString()));
                }
                else if (c == '@' || char.IsLetter(c) || c == '_')
                {
                    for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '$' || sql[i] == '#'); i++) { }
                    toks.Add(new Tok(c == '@' ? 'p' : 'w', sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    for (i++; i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'); i++) { }
                    toks.Add(new Tok('n', sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    bool pair = two == "<=" || two == ">=" || two == "<>" || two == "!=";
                    toks.Add(new Tok('o', pair ? two : c.ToString()));
                    i += pair ? 2 : 1;
                }
            }
        }

        private bool Peek(string sym, int ahead = 0) => pos + ahead < toks.Count && toks[pos + ahead].Kind == 'o' && toks[pos + ahead].Text == sym;

        private bool AtStatement() => pos < toks.Count && toks[pos].Kind == 'w' && StatementWords.Contains(toks[pos].Text.ToUpperInvariant());

        private bool Sym(string sym)
        {
            if (!Peek(sym)) return false;
            pos++;
            return true;
        }

        private bool Word(string word)
        {
            if (pos >= toks.Count || toks[pos].Kind != 'w' || !toks[pos].Text.Equals(word, StringComparison.OrdinalIgnoreCase)) return false;
            pos++;
            return true;
        }

        private void Expect(string text)
        {
            if (!(Word(text) || Sym(text))) throw Syntax();
        }

        private Tok Next()
        {
            if (pos >= toks.Count) throw Syntax();
            return toks[pos++];
        }

        private string Ident()
        {
            var t = Next();
            if (t.Kind != 'w' && t.Kind != 'q') { pos--; throw Syntax(); }
            return t.Text;
        }

        private string QualifiedName()
        {
            string name = Ident();
            while (Sym(".")) name = Ident();
            return name;
        }

        private Table Select()
        {
            Expect("SELECT");
            // DISTINCT is accepted but duplicate rows are kept, unlike SQL Server, which removes
            // them.
            Word("DISTINCT");
            int top = -1;
            if (Word("TOP"))
            {
                bool paren = Sym("(");
                top = Convert.ToInt32(Operand().F(null));
                if (paren) Expect(")");
            }

            var items = new List<KeyValuePair<Ex, string>>();
            do
            {
                var x = Operand();
                items.Add(new KeyValuePair<Ex, string>(x, Word("AS") ? Ident() : x.Column ?? "Column" + items.Count));
            }
            while (Sym(","));

            Source source = Word("FROM") ? From() : null;
            Func<Row, bool> where = Word("WHERE") ? Condition() : r => true;
            var order = new List<KeyValuePair<Ex, bool>>();
            if (Word("ORDER"))
            {
                Expect("BY");
                do
                {
                    var x = Operand();
                    bool desc = Word("DESC");
                    if (!desc) Word("ASC");
                    order.Add(new KeyValuePair<Ex, bool>(x, desc));
                }
                while (Sym(","));
            }

            var rows = source == null ? new[] { new Row(null, null) } : source.Table.Rows.Select(v => new Row(source, v));
            var list = rows.Where(where).ToList();
            if (order.Count > 0)
            {
                var sorted = list.OrderBy(r => 0);
                foreach (var o in order)
                {
                    var x = o.Key;
                    var cmp = Comparer<object>.Create((a, b) => Compare(a, b) ?? (a == null ? (b == null ? 0 : -1) : 1));
                    sorted = o.Value ? sorted.ThenByDescending(r => x.F(r), cmp) : sorted.ThenBy(r => x.F(r), cmp);
                }

                list = sorted.ToList();
            }

            if (top >= 0) list = list.Take(top).ToList();
            // COUNT gives the number of all filtered rows, counting NULLs even for COUNT(column),
            // which SQL Server skips; other items beside a COUNT take the first row's values,
            // where SQL Server raises an error without GROUP BY.
            var values = items.Any(i => i.Key.Count)
                ? new List<object[]> { items.Select(i => i.Key.Count ? list.Count : (list.Count > 0 ? i.Key.F(list[0]) : null)).ToArray() }
                : list.Select(r => items.Select(i => i.Key.F(r)).ToArray()).ToList();
            var cols = items.Select((i, n) => new Col(i.Value, i.Key.Column != null ? source.Table.Cols[ColumnIndex(source, i.Key.Alias, i.Key.Column)].Type
                : Col.TypeOf(values.Select(v => v[n]).FirstOrDefault(v => v != null), 'i'))).ToList();
            var table = new Table("result", cols);
            table.Rows.AddRange(values);
            return table;
        }

        private Source From()
        {
            Table table;
            if (Sym("("))
            {
                table = Select();
                Expect(")");
            }
            else
            {
                string name = QualifiedName();
                table = Sym("(") ? store.CallTableFunction(name, Args().Select(x => x.F(null)).ToList()) : store.Resolve(name);
            }

            // A table alias is taken only after AS or as a bracketed name; SQL Server also accepts
            // a bare word alias.
            string alias = Word("AS") || (pos < toks.Count && toks[pos].Kind == 'q') ? Ident() : null;
            return new Source { Alias = alias, Table = table };
        }

        private List<Ex> Args()
        {
            var args = new List<Ex>();
            if (Sym(")")) return args;
            do args.Add(Operand());
            while (Sym(","));
            Expect(")");
            return args;
        }

        private static int ColumnIndex(Source source, string alias, string column)
        {
            bool named = source != null && (alias == null || alias.Equals(source.Alias, StringComparison.OrdinalIgnoreCase));
            int i = named ? source.Table.Index(column) : -1;
            if (i < 0) throw new SqlError(207, "Invalid column name '" + column + "'.");
            return i;
        }

        private Store.Result Exec()
        {
            pos++;
            string returnVariable = null;
            if (pos < toks.Count && toks[pos].Kind == 'p' && Peek("=", 1))
            {
                returnVariable = Next().Text;
                pos++;
            }

            string name = QualifiedName();
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (pos < toks.Count && !Peek(";") && !AtStatement())
            {
                if (Sym(",")) continue;
                var p = Next();
                if (p.Kind != 'p') throw Syntax();
                Expect("=");
                args[p.Text.TrimStart('@')] = Operand().F(null);
                // OUTPUT is accepted, but the parameter's value is not written back to the
                // variable as SQL Server does; only the return value reaches vars.
                if (!Word("OUTPUT")) Word("OUT");
            }

            var table = store.CallProcedure(name, args, out int returnValue);
            if (returnVariable != null) vars[returnVariable] = returnValue;
            return new Store.Result { Table = table };
        }

        private Func<Row, bool> Condition()
        {
            var left = AndCondition();
            while (Word("OR"))
            {
                var a = left;
                var b = AndCondition();
                left = r => a(r) || b(r);
            }

            return left;
        }

        private Func<Row, bool> AndCondition()
        {
            var left = NotCondition();
            while (Word("AND"))
            {
                var a = left;
                var b = NotCondition();
                left = r => a(r) && b(r);
            }

            return left;
        }

        private Func<Row, bool> NotCondition()
        {
            if (Word("NOT"))
            {
                var c = NotCondition();
                return r => !c(r);
            }

            if (Peek("("))
            {
                int save = pos;
                try
                {
                    pos++;
                    var c = Condition();
                    Expect(")");
                    return c;
                }
                catch (SqlError)
                {
                    pos = save;
                }
            }

            var a = Operand();
            if (Word("IS"))
            {
                bool not = Word("NOT");
                Expect("NULL");
                return r => (a.F(r) == null) != not;
            }

            bool negate = Word("NOT");
            if (Word("IN"))
            {
                Expect("(");
                var list = Args();
                return r => list.Any(x => Compare(a.F(r), x.F(r)) == 0) != negate;
            }

            var op = Next();
            if (op.Kind != 'o') throw Syntax();
            var b = Operand();
            Func<int, bool> test;
            switch (op.Text)
            {
                case "=": test = c => c == 0; break;
                case "<>": case "!=": test = c => c != 0; break;
                case "<": test = c => c < 0; break;
                case ">": test = c => c > 0; break;
                case "<=": test = c => c <= 0; break;
                case ">=": test = c => c >= 0; break;
                default: pos--; throw Syntax();
            }

            return r =>
            {
                int? c = Compare(a.F(r), b.F(r));
                return c.HasValue && test(c.Value);
            };
        }

        private Ex Operand()
        {
            var t = Next();
            if (t.Kind == 'o' && t.Text == "(")
            {
                var inner = Operand();
                Expect(")");
                return inner;
            }

            if (t.Kind == 'o' && t.Text == "-")
            {
                var inner = Operand();
                return Const(-Convert.ToDecimal(inner.F(null)));
            }

            if (t.Kind == 'n') return Const(t.Text.Contains(".") ? (object)decimal.Parse(t.Text, CultureInfo.InvariantCulture) : int.Parse(t.Text, CultureInfo.InvariantCulture));
            if (t.Kind == 's') return Const(t.Text);
            if (t.Kind == 'p')
            {
                switch (t.Text.ToUpperInvariant())
                {
                    // These give fixed values here, while SQL Server reports its real version,
                    // session id and open transaction count.
                    case "@@VERSION": return Const("Microsoft SQL Server 2016 (stand-in) 13.0.4000.0");
                    case "@@SPID": return Const(51);
                    case "@@TRANCOUNT": return Const(0);
                }

                string name = t.Text;
                if (!vars.ContainsKey(name)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                return new Ex { F = r => vars[name] };
            }

            if (t.Kind == 'o' && t.Text == "*") return Const(null);
            if (t.Kind != 'w' && t.Kind != 'q') { pos--; throw Syntax(); }
            if (t.Kind == 'w' && t.Text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return Const(null);
            if (t.Kind == 'w' && Peek("(")) return Builtin(t.Text.ToUpperInvariant());
            string alias = null, column = t.Text;
            while (Sym("."))
            {
                alias = column;
                column = Ident();
            }

            if (Sym("("))
            {
                var args = Args();
                string function = column;
                return new Ex { F = r => store.CallScalar(function, args.Select(x => x.F(r)).ToList()) };
            }

            return new Ex { Alias = alias, Column = column, F = r => r.Get(alias, column) };
        }

        private Ex Builtin(string name)
        {
            Expect("(");
            switch (name)
            {
                case "COUNT":
                case "COUNT_BIG":
                    Args();
                    return new Ex { Count = true, F = r => null };
                case "CONVERT":
                    {
                        string type = TypeName();
                        Expect(",");
                        var args = Args();
                        return new Ex { F = r => Cast(type, args[0].F(r)) };
                    }

                // Only COUNT, COUNT_BIG and CONVERT are built in here; other SQL Server built-in
                // functions give error 195.
                default: throw new SqlError(195, "'" + name + "' is not a recognized built-in function name.");
            }
        }

        private string TypeName()
        {
            string type = Ident().ToUpperInvariant();
            // Length, precision and scale are skipped, so CONVERT here neither truncates strings
            // nor rounds decimals as SQL Server does.
            if (Sym("("))
            {
                while (!Sym(")")) pos++;
            }

            return type;
        }

        private static object Cast(string type, object v)
        {
            if (v == null) return null;
            switch (type)
            {
                // BIGINT is converted to a 32-bit int here, so values beyond the int range throw,
                // unlike SQL Server's 64-bit bigint.
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT": return Convert.ToInt32(v is bool b ? (b ? 1 : 0) : v, CultureInfo.InvariantCulture);
                case "BIT": return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                case "DATETIME": case "DATETIME2": case "DATE": return v is DateTime ? v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
                case "DECIMAL": case "NUMERIC": case "FLOAT": case "REAL": return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        private static Ex Const(object v) => new Ex { F = r => v };

        /// <summary>SQL comparison: null when either side is NULL; strings compare case-insensitively.</summary>
        internal static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            a = Normalize(a);
            b = Normalize(b);
            if (a is decimal && b is string s && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d)) b = d;
            if (b is decimal && a is string s2 && decimal.TryParse(s2, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d2)) a = d2;
            if (a is string x && b is string y) return string.Compare(x.TrimEnd(), y.TrimEnd(), StringComparison.OrdinalIgnoreCase);
            // Values of different types raise error 245 here, such as a DateTime compared with a
            // string, which SQL Server converts by data type precedence before comparing.
            if (a.GetType() != b.GetType()) throw new SqlError(245, "Conversion failed when comparing " + a.GetType().Name + " with " + b.GetType().Name + ".");
            return ((IComparable)a).CompareTo(b);
        }

        private static object Normalize(object v)
        {
            if (v is bool b) return b ? 1m : 0m;
            if (v is Guid g) return g.ToString();
            if (v is DateTime) return v;
            return v is string ? v : (object)Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        private struct Tok
        {
            public Tok(char kind, string text)
            {
                Kind = kind;
                Text = text;
            }

            public char Kind { get; }

            public string Text { get; }
        }

        private sealed class Ex
        {
            public Func<Row, object> F;
            public string Alias;
            public string Column;
            public bool Count;
        }

        private sealed class Source
        {
            public string Alias;
            public Table Table;
        }

        /// <summary>A result row: the value array of its source (none for a SELECT without FROM).</summary>
        private sealed class Row
        {
            private readonly Source source;
            private readonly object[] values;

            public Row(Source source, object[] values)
            {
                this.source = source;
                this.values = values;
            }

            public object Get(string alias, string column) => values[ColumnIndex(source, alias, column)];
        }
    }
}
