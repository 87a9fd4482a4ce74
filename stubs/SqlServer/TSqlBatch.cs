// Stands in for SQL Server's T-SQL engine: runs one batch, statement by statement, on SQLite. It carries out itself
// what SQLite lacks (DECLARE/SET of variables, IF/ELSE with BEGIN/END blocks, RAISERROR, @@ROWCOUNT,
// OUTPUT ... INTO, stored procedures kept in its catalogue tables [INFORMATION_SCHEMA.ROUTINES] and
// [INFORMATION_SCHEMA.PARAMETERS]) and rewrites the rest into SQLite's forms: table variables become temp tables
// [@name], TOP (n) becomes LIMIT n, IDENTITY(1,1) an autoincrement key, INSERT @t becomes INSERT INTO [@t].
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class TSqlBatch
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Words that, outside parentheses, begin a statement.
        /// </summary>
        private static readonly HashSet<string> _starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BEGIN", "END", "ELSE", "IF", "DECLARE", "SET", "INSERT", "UPDATE", "DELETE", "SELECT", "RAISERROR", "CREATE", "DROP"
        };

        private readonly SqliteConnection _sqlite;
        private readonly IDataParameterCollection _parameters;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _tableVariables = new List<string>();
        private int _rowCount;

        public readonly List<DataTable> Results = new List<DataTable>();
        public int RowsAffected = -1;

        public TSqlBatch(SqliteConnection sqlite, IDataParameterCollection parameters)
        {
            _sqlite = sqlite;
            _parameters = parameters;
            foreach (IDataParameter p in parameters) _variables[Name(p)] = p.Value ?? DBNull.Value;
        }

        private static string Name(IDataParameter parameter)
        {
            return parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
        }

        #region Running

        public void Run(string sql)
        {
            var statements = Split(sql);
            try
            {
                for (var i = 0; i < statements.Count;) Step(statements, ref i, true);
            }
            finally
            {
                foreach (var table in _tableVariables) Command("DROP TABLE IF EXISTS temp.[" + table + "]", null).ExecuteNonQuery();
                _tableVariables.Clear();
                // A ReturnValue parameter gets back only the value it went in with, or null, as no
                // RETURN status is kept; SqlClient gives it the procedure's return status, 0 when
                // none is returned.
                foreach (IDataParameter p in _parameters)
                    if (p.Direction != ParameterDirection.Input) p.Value = _variables[Name(p)];
            }
        }

        public void RunProcedure(string name)
        {
            var catalogue = new Dictionary<string, object> {{"@name", name}};
            var body = Command("SELECT ROUTINE_DEFINITION FROM [INFORMATION_SCHEMA.ROUTINES] WHERE ROUTINE_NAME = @name", catalogue).ExecuteScalar();
            if (body == null) throw new SqlServerError(string.Format("Could not find stored procedure '{0}'.", name), 16, 62);
            // Every parameter not supplied becomes null, and declared defaults are never stored;
            // SQL Server uses a parameter's default and raises an error when one without a default
            // is not supplied.
            foreach (var parameter in Table(Command("SELECT PARAMETER_NAME FROM [INFORMATION_SCHEMA.PARAMETERS] WHERE SPECIFIC_NAME = @name", catalogue)).Rows.Cast<DataRow>())
                if (!_variables.ContainsKey((string) parameter[0])) _variables[(string) parameter[0]] = DBNull.Value;
            Run((string) body);
        }

        /// <summary>
        /// Runs the statement at i, with the block or IF/ELSE it opens; run false skips them.
        /// </summary>
        private void Step(List<string> statements, ref int i, bool run)
        {
            var statement = statements[i++];
            switch (FirstWord(statement))
            {
                case "BEGIN":
                    while (FirstWord(statements[i]) != "END") Step(statements, ref i, run);
                    i++;
                    break;
                case "IF":
                    var condition = run && Convert.ToInt32(Scalar("SELECT CASE WHEN " + statement.Substring(2) + " THEN 1 ELSE 0 END")) == 1;
                    Step(statements, ref i, run && condition);
                    if (i < statements.Count && FirstWord(statements[i]) == "ELSE")
                    {
                        i++;
                        Step(statements, ref i, run && !condition);
                    }
                    break;
                default:
                    if (run) Execute(statement);
                    break;
            }
        }

        private void Execute(string statement)
        {
            Match m;
            switch (FirstWord(statement))
            {
                case "DECLARE":
                    if ((m = Regex.Match(statement, @"^\s*DECLARE\s+(@\w+)\s+TABLE\s*\((.*)\)\s*$", Options)).Success)
                    {
                        _tableVariables.Add(m.Groups[1].Value);
                        Command("DROP TABLE IF EXISTS temp.[" + m.Groups[1].Value + "]", null).ExecuteNonQuery();
                        NonQuery(Ddl("CREATE TEMP TABLE " + m.Groups[1].Value + " (" + m.Groups[2].Value + ")"));
                    }
                    else
                        foreach (var declaration in SplitList(Regex.Replace(statement, @"^\s*DECLARE", "", Options)))
                        {
                            // The declared type is skipped, so a value keeps the type SQLite gives
                            // it: DECLARE @n int = '5' holds the string '5', which SQL Server
                            // would convert to 5.
                            m = Regex.Match(declaration, @"^\s*(@\w+)\s+[^=]+?(?:=(.+))?$", Options);
                            _variables[m.Groups[1].Value] = m.Groups[2].Success ? Scalar("SELECT " + m.Groups[2].Value) : DBNull.Value;
                        }
                    break;
                case "SET":
                    // Only variable assignments are handled; any other SET, e.g. SET NOCOUNT ON,
                    // is ignored, so rows are still counted, where under NOCOUNT
                    // SqlCommand.ExecuteNonQuery returns -1.
                    if ((m = Regex.Match(statement, @"^\s*SET\s+(@\w+)\s*=(.*)$", Options)).Success)
                    {
                        if (!_variables.ContainsKey(m.Groups[1].Value)) throw Undeclared(m.Groups[1].Value);
                        _variables[m.Groups[1].Value] = Scalar("SELECT " + m.Groups[2].Value);
                        _rowCount = 1;
                    }
                    break;
                case "RAISERROR":
                    var error = Table(Command(ToSqlite("SELECT " + Regex.Match(statement, @"^\s*RAISERROR\s*\((.*)\)", Options).Groups[1].Value), _variables)).Rows[0];
                    // Severity above 10 throws at once, ending the batch, and the message is taken
                    // as is, without printf-style substitution of the further arguments; SQL
                    // Server substitutes them and goes on with the next statement, and at 10 or
                    // below it sends an informational message, which is dropped here.
                    if (Convert.ToInt32(error[1]) > 10) throw new SqlServerError(Convert.ToString(error[0]), Convert.ToInt32(error[1]), Convert.ToInt32(error[2]));
                    break;
                case "SELECT":
                    // Each SELECT becomes a result set, including SELECT @v = expr, which SQLite
                    // reads as a comparison with the bound value; SQL Server assigns the variable
                    // and returns no rows.
                    var table = Table(Command(ToSqlite(statement), _variables));
                    Results.Add(table);
                    _rowCount = table.Rows.Count;
                    break;
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                    _rowCount = Modify(statement);
                    RowsAffected = Math.Max(RowsAffected, 0) + _rowCount;
                    break;
                case "CREATE":
                    if ((m = Regex.Match(statement, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", Options)).Success)
                        CreateProcedure(m.Groups[1].Value, m.Groups[2].Value.Trim(), m.Groups[3].Value);
                    else NonQuery(Ddl(statement));
                    break;
                case "DROP":
                    // Dropping a procedure that is not in the catalogue deletes nothing and raises
                    // no error, where SQL Server reports that it does not exist.
                    if ((m = Regex.Match(statement, @"^\s*DROP\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?", Options)).Success)
                    {
                        var catalogue = new Dictionary<string, object> {{"@name", m.Groups[1].Value}};
                        Command("DELETE FROM [INFORMATION_SCHEMA.ROUTINES] WHERE ROUTINE_NAME = @name", catalogue).ExecuteNonQuery();
                        Command("DELETE FROM [INFORMATION_SCHEMA.PARAMETERS] WHERE SPECIFIC_NAME = @name", catalogue).ExecuteNonQuery();
                    }
                    else NonQuery(statement);
                    break;
                default:
                    NonQuery(statement);
                    break;
            }
        }

        /// <summary>
        /// INSERT, UPDATE or DELETE; an OUTPUT [INSERTED|DELETED].[c], ... INTO @t clause copies the rows' columns
        /// into the table variable: deleted values before the change, inserted ones after it. An INSERT without a
        /// column list into a table with an IDENTITY key names the other columns, as SQL Server fills that key itself.
        /// </summary>
        private int Modify(string statement)
        {
            var into = Regex.Match(statement, @"^\s*INSERT\s+(?:INTO\s+)?\[?(\w+)\]?\s+(?=(?:VALUES|SELECT|OUTPUT)\b)", Options);
            var columns = into.Success ? Command("SELECT group_concat('[' || name || ']', ', ') FROM pragma_table_info(@table) WHERE pk = 0 AND " +
                "(SELECT sql FROM sqlite_master WHERE name = @table) LIKE '%AUTOINCREMENT%'", new Dictionary<string, object> {{"@table", into.Groups[1].Value}}).ExecuteScalar() : null;
            if (columns is string) statement = statement.Insert(into.Length, "(" + columns + ") ");
            var output = Regex.Match(statement, @"\bOUTPUT\s+(.+?)\s+INTO\s+(@\w+)", Options);
            if (!output.Success) return NonQuery(statement);

            var sql = statement.Remove(output.Index, output.Length);
            var tokens = Tokenize(sql);
            var table = tokens.First(t => t.Kind != 'w' || !Regex.IsMatch(t.Text, "^(INSERT|UPDATE|DELETE|INTO|FROM)$", RegexOptions.IgnoreCase)).Text;
            var where = tokens.Where(t => t.Depth == 0 && t.Text.Equals("WHERE", StringComparison.OrdinalIgnoreCase)).Select(t => sql.Substring(t.Start)).LastOrDefault() ?? "";
            var copy = string.Format("INSERT INTO {0} SELECT {1} FROM {2} WHERE rowid ", output.Groups[2].Value,
                Regex.Replace(output.Groups[1].Value, @"\[?\b(INSERTED|DELETED)\b\]?\.", "", Options), table);

            if (FirstWord(sql) == "INSERT")
            {
                var last = Scalar("SELECT IFNULL(MAX(rowid), 0) FROM " + table);
                var inserted = NonQuery(sql);
                NonQuery(copy + "> " + last);
                return inserted;
            }
            var rows = "SELECT rowid FROM " + table + " " + where;
            if (Regex.IsMatch(output.Groups[1].Value, @"\bDELETED\b", Options))
            {
                NonQuery(copy + "IN (" + rows + ")");
                return NonQuery(sql);
            }
            var ids = string.Join(",", Table(Command(ToSqlite(rows), _variables)).Rows.Cast<DataRow>().Select(r => r[0]));
            var updated = NonQuery(sql);
            NonQuery(copy + "IN (" + ids + ")");
            return updated;
        }

        /// <summary>
        /// Keeps the procedure's body and its parameters, "@name type [= default] [OUTPUT]", in the catalogue.
        /// </summary>
        private void CreateProcedure(string name, string parameters, string body)
        {
            Command("INSERT INTO [INFORMATION_SCHEMA.ROUTINES] VALUES (@name, @body)", new Dictionary<string, object> {{"@name", name}, {"@body", body}}).ExecuteNonQuery();
            if (parameters.StartsWith("(") && parameters.EndsWith(")")) parameters = parameters.Substring(1, parameters.Length - 2);
            var position = 0;
            foreach (var parameter in SplitList(parameters).Where(p => p.Trim() != ""))
            {
                var m = Regex.Match(parameter, @"^\s*(@\w+)\s+(\w+).*?(\bOUT(?:PUT)?)?\s*$", Options);
                Command("INSERT INTO [INFORMATION_SCHEMA.PARAMETERS] VALUES (@name, @position, @parameter, @type, @mode)", new Dictionary<string, object>
                {
                    {"@name", name}, {"@position", ++position}, {"@parameter", m.Groups[1].Value},
                    {"@type", m.Groups[2].Value.ToLowerInvariant()}, {"@mode", m.Groups[3].Success ? "INOUT" : "IN"}
                }).ExecuteNonQuery();
            }
        }

        #endregion

        #region SQLite

        private int NonQuery(string statement)
        {
            return Command(ToSqlite(statement), _variables).ExecuteNonQuery();
        }

        private object Scalar(string statement)
        {
            return Command(ToSqlite(statement), _variables).ExecuteScalar() ?? DBNull.Value;
        }

        /// <summary>
        /// A SQLite command whose @names are bound from values.
        /// </summary>
        private SqliteCommand Command(string sql, Dictionary<string, object> values)
        {
            var command = new SqliteCommand(sql, _sqlite);
            foreach (var name in Tokenize(sql).Where(t => t.Kind == 'v' && !t.Text.StartsWith("@@")).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!values.ContainsKey(name)) throw Undeclared(name);
                command.Parameters.Add(new SqliteParameter(name, values[name]));
            }
            return command;
        }

        private static SqlServerError Undeclared(string name)
        {
            return new SqlServerError(string.Format("Must declare the scalar variable \"{0}\".", name), 15, 1);
        }

        /// <summary>
        /// Reads the first result of the command; integers are int unless the column is declared bigint, as in T-SQL.
        /// </summary>
        private static DataTable Table(SqliteCommand command)
        {
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
            {
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // A repeated column name gets 1 appended, e.g. id, id1, id11, as DataTable
                    // needs unique names; SQL Server returns each column under its own name.
                    var name = reader.GetName(i);
                    while (table.Columns.Contains(name)) name += "1";
                    var type = reader.GetFieldType(i);
                    table.Columns.Add(name, type == typeof(long) && !reader.GetDataTypeName(i).Equals("bigint", StringComparison.OrdinalIgnoreCase) ? typeof(int) : type);
                }
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>
        /// Column definitions: IDENTITY(1,1) becomes SQLite's autoincrement key, (max) sizes are dropped.
        /// </summary>
        private static string Ddl(string statement)
        {
            // Only IDENTITY(1,1) is rewritten; other seeds or increments, which SQL Server
            // accepts, reach SQLite unchanged.
            statement = Regex.Replace(statement, @"\[?\w+\]?\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            return Regex.Replace(statement, @"\(\s*max\s*\)", "", Options);
        }

        /// <summary>
        /// Rewrites one statement: table variables, @@ROWCOUNT, TOP (n), INSERT @t, dbo. and INFORMATION_SCHEMA names.
        /// </summary>
        private string ToSqlite(string sql)
        {
            var tokens = Tokenize(sql);
            var edits = new List<Tuple<int, int, string>>();
            for (var i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                // TOP written without parentheses, such as TOP 5, which SQL Server accepts, gets
                // no LIMIT and reaches SQLite unchanged.
                if (t.Kind == 'v' && _tableVariables.Contains(t.Text, StringComparer.OrdinalIgnoreCase))
                    edits.Add(Tuple.Create(t.Start, t.End, "[" + t.Text + "]"));
                else if (t.Kind == 'v' && t.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                    edits.Add(Tuple.Create(t.Start, t.End, _rowCount.ToString()));
                else if (t.Is("INSERT") && next != null && !next.Is("INTO"))
                    edits.Add(Tuple.Create(t.Start, t.End, "INSERT INTO"));
                else if ((t.Is("dbo") || t.Is("[dbo]")) && next != null && next.Text == ".")
                    edits.Add(Tuple.Create(t.Start, next.End, ""));
                else if (t.Is("INFORMATION_SCHEMA") && next != null && next.Text == "." && i + 2 < tokens.Count)
                    edits.Add(Tuple.Create(t.Start, tokens[i + 2].End, "[INFORMATION_SCHEMA." + tokens[i + 2].Text + "]"));
                else if (t.Is("TOP") && next != null && next.Kind == '(')
                {
                    // LIMIT goes where the select that TOP belongs to ends: its closing parenthesis or the end.
                    var close = tokens.FindIndex(i + 2, c => c.Kind == ')' && c.Depth == t.Depth);
                    var end = tokens.FindIndex(close, c => c.Kind == ')' && c.Depth < t.Depth);
                    edits.Add(Tuple.Create(t.Start, tokens[close].End, ""));
                    edits.Add(Tuple.Create(end < 0 ? sql.Length : tokens[end].Start, end < 0 ? sql.Length : tokens[end].Start,
                        " LIMIT " + sql.Substring(next.End, tokens[close].Start - next.End) + " "));
                }
            }
            foreach (var edit in edits.OrderByDescending(e => e.Item1))
                sql = sql.Substring(0, edit.Item1) + edit.Item3 + sql.Substring(edit.Item2);
            return sql;
        }

        #endregion

        #region Scanning

        private class Token
        {
            public int Start, End, Depth;
            public char Kind; // w word, v @variable, s 'string', b [name], ( ) or p punctuation
            public string Text;

            public bool Is(string word)
            {
                return (Kind == 'w' || Kind == 'b') && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var depth = 0;
            for (var i = 0; i < sql.Length;)
            {
                char c = sql[i], kind;
                var start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '\'')
                {
                    do i = sql.IndexOf('\'', i + 1) + 1; while (i > 0 && i < sql.Length && sql[i] == '\'');
                    if (i == 0) i = sql.Length;
                    kind = 's';
                }
                else if (c == '[')
                {
                    i = sql.IndexOf(']', i) + 1;
                    if (i == 0) i = sql.Length;
                    kind = 'b';
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (++i < sql.Length && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0)) { }
                    kind = c == '@' ? 'v' : 'w';
                }
                else kind = sql[i++] == '(' ? '(' : c == ')' ? ')' : 'p';
                if (kind == ')') depth--;
                tokens.Add(new Token {Start = start, End = i, Depth = depth, Kind = kind, Text = sql.Substring(start, i - start)});
                if (kind == '(') depth++;
            }
            return tokens;
        }

        private static string FirstWord(string statement)
        {
            return Regex.Match(statement, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
        }

        /// <summary>
        /// Splits a batch into statements: a starter word outside parentheses begins one, except SELECT inside an
        /// INSERT, SET inside an UPDATE, and ELSE/END inside CASE. CREATE PROCEDURE takes the rest of the batch.
        /// </summary>
        private static List<string> Split(string sql)
        {
            var statements = new List<string>();
            int start = -1, cases = 0;
            bool insert = false, update = false, procedure = false;
            Token previous = null;
            foreach (var t in Tokenize(sql))
            {
                var word = t.Kind == 'w' && t.Depth == 0 ? t.Text.ToUpperInvariant() : null;
                if (word == "CASE") cases++;
                if (procedure || t.Depth > 0) { }
                else if (t.Text == ";")
                {
                    if (start >= 0) statements.Add(sql.Substring(start, t.Start - start));
                    start = -1;
                    continue;
                }
                else if (cases > 0 && (word == "ELSE" || word == "END"))
                {
                    if (word == "END") cases--;
                }
                else if (word == "VALUES") insert = false;
                else if (word == "SELECT" && insert) insert = false;
                else if (word == "SET" && update) update = false;
                else if (word != null && _starters.Contains(word) || start < 0)
                {
                    if (start >= 0) statements.Add(sql.Substring(start, t.Start - start));
                    start = t.Start;
                    insert = word == "INSERT";
                    update = word == "UPDATE";
                }
                procedure |= previous != null && previous.Is("CREATE") && (t.Is("PROC") || t.Is("PROCEDURE"));
                previous = t;
            }
            if (start >= 0) statements.Add(sql.Substring(start));
            return statements;
        }

        /// <summary>
        /// Splits a list on the commas outside parentheses.
        /// </summary>
        private static List<string> SplitList(string list)
        {
            var items = new List<string>();
            var start = 0;
            foreach (var t in Tokenize(list).Where(t => t.Depth == 0 && t.Text == ","))
            {
                items.Add(list.Substring(start, t.Start - start));
                start = t.End;
            }
            items.Add(list.Substring(start));
            return items;
        }

        #endregion
    }
}
