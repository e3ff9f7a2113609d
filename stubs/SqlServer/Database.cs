// Part of the SQL Server stand-in (see Program.cs): the in-memory SQLite database, and the
// translation of the T-SQL that DAL sends: "top n" / "top(n)" becomes a LIMIT, "+" next to a
// string literal joins strings, "int IDENTITY(1,1) PRIMARY KEY" numbers rows, "create procedure" is
// kept for RPC calls, and SqlBulkCopy's statements are answered. Text compares without regard to
// case, as under SQL Server's usual CI collation, except that LIKE heeds case in a statement that
// names a _CS_ collation.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class Database
    {
        /// <summary>
        /// Dates, whether sent as datetime or as text in this form, are kept as sortable text in one
        /// form, so that they compare as dates.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFF";
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex BulkMetadata = new Regex(@"^select @@trancount; SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", Options);
        private static readonly Regex InsertBulk = new Regex(@"^\s*insert\s+bulk\s+(\S+)", Options);
        private static readonly Regex CreateProcedure = new Regex(@"^\s*create\s+proc(?:edure)?\s+(\S+)\s.*?\bas\s+(.*)$", Options);
        private static readonly Regex Top = new Regex(@"\btop\s*\(?\s*(\d+)\s*\)?", Options);
        private static readonly Regex Collate = new Regex(@"\bCOLLATE\s+\w+", Options);
        private static readonly Regex CaseSensitive = new Regex(@"\bCOLLATE\s+\w*_CS_", Options);
        private static readonly Regex TextColumn = new Regex(@"\bn?(?:var)?char\s*\(\s*(?:\d+|max)\s*\)", Options);
        private static readonly Regex Identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s*PRIMARY\s+KEY", Options);
        private readonly SQLiteConnection conn = new SQLiteConnection("Data Source=:memory:");
        private readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Database(string schema)
        {
            conn.Open();
            using (SQLiteCommand cmd = new SQLiteCommand(TextColumn.Replace(Translate(schema), "$0 COLLATE NOCASE"), conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>A SQL batch; returns the rows affected, or -1.</summary>
        public long Batch(string sql, Session session, TdsWriter reply)
        {
            Match m;
            if ((m = BulkMetadata.Match(sql)).Success)
            {
                DescribeForBulkCopy(Name(m.Groups[1].Value), reply);
                return -1;
            }
            if ((m = InsertBulk.Match(sql)).Success)
            {
                session.BulkTable = Name(m.Groups[1].Value);
                return -1;
            }
            if ((m = CreateProcedure.Match(sql)).Success)
            {
                // Only the body text is kept, unchecked. A later create of the same name replaces
                // it here, where SQL Server refuses the create with an error while the first
                // procedure exists.
                procedures[Name(m.Groups[1].Value)] = m.Groups[2].Value;
                return -1;
            }
            return Run(sql, new List<string>(), new List<object>(), reply);
        }

        public long Call(string procedure, List<string> names, List<object> values, TdsWriter reply)
        {
            string body;
            if (!procedures.TryGetValue(Name(procedure), out body))
                throw new TdsException(2812, "Could not find stored procedure '" + procedure + "'.");
            return Run(body, names, values, reply);
        }

        /// <summary>Runs the statements, sending each result set; returns the rows changed, or -1.</summary>
        public long Run(string sql, List<string> names, List<object> values, TdsWriter reply)
        {
            using (SQLiteCommand like = new SQLiteCommand("PRAGMA case_sensitive_like = " + (CaseSensitive.IsMatch(sql) ? 1 : 0), conn))
                like.ExecuteNonQuery();
            using (SQLiteCommand cmd = new SQLiteCommand(Translate(sql), conn))
            {
                for (int i = 0; i < names.Count; i++)
                    cmd.Parameters.AddWithValue(names[i], Bindable(values[i]));
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount > 0)
                            Result(r, reply);
                    } while (r.NextResult());
                    return r.RecordsAffected;
                }
            }
        }

        /// <summary>The rows of a bulk load (COLMETADATA, ROW tokens, DONE) into the table.</summary>
        public long BulkLoad(string table, TdsReader r)
        {
            if (table == null || r.Byte() != 0x81)
                throw new TdsException(4804, "The bulk load has no table or no column metadata.");
            Column[] columns = new Column[r.UShort()];
            for (int i = 0; i < columns.Length; i++)
            {
                r.Int();   // user type
                r.UShort(); // flags
                columns[i] = r.TypeInfo();
                columns[i].Name = r.Ucs2(r.Byte());
            }
            string sql = "insert into [" + table + "] (" + string.Join(",", columns.Select(c => "[" + c.Name + "]"))
                + ") values (" + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            long count = 0;
            using (SQLiteTransaction tran = conn.BeginTransaction())
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
            {
                while (r.Byte() == 0xD1)
                {
                    cmd.Parameters.Clear();
                    for (int i = 0; i < columns.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, Bindable(r.Value(columns[i])));
                    count += cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            return count;
        }

        /// <summary>
        /// SqlBulkCopy's first batch: @@trancount, the table's columns (the identity flagged, so the
        /// client leaves it out) and one collation row per column, with no collation name.
        /// </summary>
        private void DescribeForBulkCopy(string table, TdsWriter reply)
        {
            List<Column> columns = new List<Column>();
            using (SQLiteCommand cmd = new SQLiteCommand("select name, type, pk from pragma_table_info(@table)", conn))
            {
                cmd.Parameters.AddWithValue("@table", table);
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        Column c = Describe(r.GetString(0), TypeOf(r.GetString(1)), new object[0]);
                        c.Identity = r.GetInt64(2) == 1 && r.GetString(1).Equals("INTEGER", StringComparison.OrdinalIgnoreCase);
                        columns.Add(c);
                    }
                }
            }
            if (columns.Count == 0)
                throw new TdsException(208, "Invalid object name '" + table + "'.");
            reply.Result(new[] { new Column { Type = Column.IntN, Size = 4 } }, new List<object[]> { new object[] { 0 } });
            reply.Result(columns, new List<object[]>());
            Column[] collations = { new Column { Name = "colid", Type = Column.IntN, Size = 4 }, new Column { Name = "name" }, new Column { Name = "tds_collation" }, new Column { Name = "collation_name" } };
            reply.Result(collations, columns.Select((c, i) => new object[] { i + 1, c.Name, null, null }).ToList());
        }

        private static void Result(SQLiteDataReader r, TdsWriter reply)
        {
            Type[] types = Enumerable.Range(0, r.FieldCount).Select(r.GetFieldType).ToArray();
            List<object[]> rows = new List<object[]>();
            while (r.Read())
            {
                object[] row = new object[r.FieldCount];
                r.GetValues(row);
                rows.Add(row);
            }
            Column[] columns = new Column[r.FieldCount];
            for (int i = 0; i < columns.Length; i++)
            {
                object[] values = rows.Select(row => row[i]).Where(v => !(v is DBNull)).ToArray();
                // Each result column's type and integer width come from the values in this result
                // (the first non-null one), not from the declared column type as in SQL Server.
                // Integers are sent as 4 bytes when every value fits in int, else 8.
                columns[i] = Describe(r.GetName(i), values.Length > 0 ? values[0].GetType() : types[i], values);
            }
            reply.Result(columns, rows);
        }

        private static Column Describe(string name, Type type, object[] values)
        {
            Column c = new Column { Name = name };
            if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(bool))
            {
                c.Type = Column.IntN;
                c.Size = (byte)(values.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? 4 : 8);
            }
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                c.Type = Column.FltN;
                c.Size = 8;
            }
            else if (type == typeof(DateTime))
            {
                c.Type = Column.DateTimeN;
                c.Size = 8;
            }
            else if (values.Any(v => Convert.ToString(v).Length > 4000))
                c.MaxLength = 0xFFFF;
            return c;
        }

        private static Type TypeOf(string declared)
        {
            declared = declared.ToUpperInvariant();
            if (declared.Contains("INT"))
                return typeof(long);
            if (declared.Contains("FLOAT") || declared.Contains("REAL") || declared.Contains("DOUBLE"))
                return typeof(double);
            if (declared.Contains("DATE") || declared.Contains("TIME"))
                return typeof(DateTime);
            return typeof(string);
        }

        private static object Bindable(object value)
        {
            // A string parameter in this date form is stored as a date even for a text column,
            // whereas SQL Server binds an nvarchar parameter as text.
            if (value is string && DateText.IsMatch((string)value))
                value = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            return value is DateTime ? ((DateTime)value).ToString(DateFormat) : value;
        }

        /// <summary>"[dbo].[T]" and "T" both name T.</summary>
        private static string Name(string name)
        {
            return name.Split('.').Last().Trim('[', ']');
        }

        private static string Translate(string sql)
        {
            // odd parts are string literals, which stay as they are
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            string limit = "";
            for (int i = 0; i < parts.Length; i += 2)
            {
                string s = Identity.Replace(Collate.Replace(parts[i], ""), "INTEGER PRIMARY KEY AUTOINCREMENT");
                Match top = Top.Match(s);
                if (top.Success)
                {
                    // The LIMIT goes after the whole text, not after the SELECT that held the TOP
                    // as SQL Server applies it. When several TOPs are found, the number of the
                    // last one is used.
                    limit = " LIMIT " + top.Groups[1].Value;
                    s = s.Remove(top.Index, top.Length);
                }
                if (i > 0)
                    s = Regex.Replace(s, @"^\s*\+", " ||");
                if (i < parts.Length - 1)
                    s = Regex.Replace(s, @"\+\s*$", "|| ");
                parts[i] = s;
            }
            string result = string.Concat(parts);
            return limit == "" ? result : result.TrimEnd(' ', ';', '\r', '\n', '\t') + limit;
        }
    }
}
