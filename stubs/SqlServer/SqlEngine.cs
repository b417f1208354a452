// Stand-in for SQL Server, serving this library's own calls: not part of the library.
// An in-memory catalog (databases with their tables, columns, keys, rows and procedures) that runs
// the statements DatabaseScripter writes, INSERT INTO ... VALUES, and the four queries that
// DatabaseViewer sends, in the forms they are written there; anything else fails as SQL Server would.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>
/// A failing statement, with SQL Server's error number and wording
/// </summary>
public class SqlFailure : Exception
{
    public int Number { get; }
    public byte Class { get; }

    public SqlFailure(int number, string message, byte errorClass = 16) : base(message)
    {
        Number = number;
        Class = errorClass;
    }
}

/// <summary>
/// The rows of a query: column names, their types ("nvarchar", "int", "smallint", "tinyint", "bit") and the values
/// </summary>
public class ResultSet
{
    public string[] Names;
    public string[] Types;
    public List<object[]> Rows = new List<object[]>();
}

/// <summary>
/// What a batch gives back: rows, a count of changed rows, or the database that USE switched to
/// </summary>
public class Outcome
{
    public ResultSet Result;
    public int? RowCount;
    public string NewDatabase;
}

/// <summary>
/// The in-memory catalog and the statements run on it
/// </summary>
public class SqlEngine
{
    private sealed class Database
    {
        public string Name;
        public List<Table> Tables = new List<Table>();
        // name and text after AS, in the order created
        public Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    private sealed class Table
    {
        public int Id, NextColumnId = 1;
        public long NextIdentity = 1;
        public string Name, PkName;
        public Column PkColumn;
        public List<Column> Columns = new List<Column>();
        public List<ForeignKey> ForeignKeys = new List<ForeignKey>();
        public List<Dictionary<Column, string>> Rows = new List<Dictionary<Column, string>>();
    }

    private sealed class Column
    {
        public int Id, TypeId, Length, Precision, Scale;
        public string Name, Type;
        public bool IsIdentity, IsNullable;
    }

    private sealed class ForeignKey
    {
        public string Name;
        public Column Column, ReferencedColumn;
        public Table Referenced;
    }

    // system_type_id, max_length, precision and scale of the fixed-size types
    private static readonly Dictionary<string, int[]> FixedTypes = new Dictionary<string, int[]>
    {
        ["bit"] = new[] { 104, 1, 1, 0 }, ["tinyint"] = new[] { 48, 1, 3, 0 }, ["smallint"] = new[] { 52, 2, 5, 0 },
        ["int"] = new[] { 56, 4, 10, 0 }, ["bigint"] = new[] { 127, 8, 19, 0 }, ["float"] = new[] { 62, 8, 53, 0 },
        ["real"] = new[] { 59, 4, 24, 0 }, ["money"] = new[] { 60, 8, 19, 4 }, ["datetime"] = new[] { 61, 8, 23, 3 },
        ["date"] = new[] { 40, 3, 10, 0 }, ["uniqueidentifier"] = new[] { 36, 16, 0, 0 }, ["text"] = new[] { 35, 16, 0, 0 },
        ["ntext"] = new[] { 99, 16, 0, 0 }, ["timestamp"] = new[] { 189, 8, 0, 0 },
    };

    // system_type_id of the types that take a size: (n) in bytes or characters, or (precision, scale)
    private static readonly Dictionary<string, int> SizedTypes = new Dictionary<string, int>
    {
        ["varchar"] = 167, ["char"] = 175, ["varbinary"] = 165, ["nvarchar"] = 231, ["nchar"] = 239, ["decimal"] = 106, ["numeric"] = 108,
    };

    // sys.types: the rows joined on system_type_id, where sysname shares nvarchar's id
    private static readonly (string Name, int Id)[] SysTypes = FixedTypes.Select(t => (t.Key, t.Value[0]))
        .Concat(SizedTypes.Select(t => (t.Key, t.Value))).Append(("sysname", SizedTypes["nvarchar"])).OrderBy(t => t.Item1).ToArray();

    private const string Bracketed = @"\[(?:[^\]]|\]\])+\]";
    private const string Literal = @"N?'(?:[^']|'')*'|-?\d+(?:\.\d+)?|NULL";
    /// <summary>
    /// A column definition takes only a name, a type, an optional size, IDENTITY(1,1) and NULL or
    /// NOT NULL. In this stub a DEFAULT, an inline constraint or any other identity seed or
    /// increment is a syntax error, unlike SQL Server, which accepts them.
    /// </summary>
    private static readonly string ColumnDefinition = $@"(?<col>{Bracketed}|\w+)\s+(?<type>\w+)(?:\s*\(\s*(?<a>\d+|max)\s*(?:,\s*(?<b>\d+)\s*)?\))?\s*(?<identity>IDENTITY\s*\(\s*1\s*,\s*1\s*\))?\s*(?<null>NOT\s+NULL|NULL)?";

    private static string ObjectName(string group) => $@"(?:\[dbo\]\.|dbo\.)?(?<{group}>{Bracketed}|\w+)";

    private static Regex Anchored(string pattern) => new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private static readonly Regex CreateDatabase = Anchored($@"CREATE\s+DATABASE\s+{ObjectName("db")}");
    private static readonly Regex DropDatabase = Anchored($@"DROP\s+DATABASE\s+{ObjectName("db")}");
    private static readonly Regex Use = Anchored($@"USE\s+{ObjectName("db")}");
    /// <summary>
    /// SET options are accepted and then ignored, unlike SQL Server, which applies them to the
    /// session.
    /// </summary>
    private static readonly Regex SetOptions = Anchored(@"(?:SET\s+\w+\s+(?:ON|OFF)\s*)+");
    private static readonly Regex CreateTable = Anchored($@"CREATE\s+TABLE\s+{ObjectName("t")}\s*\((?<body>.*)\)(?:\s*ON\s+\[PRIMARY\])?");
    private static readonly Regex DropTable = Anchored($@"DROP\s+TABLE\s+{ObjectName("t")}");
    private static readonly Regex Rename = Anchored(@"(?:EXEC(?:UTE)?\s+)?SP_RENAME\s+N?'(?<from>(?:[^']|'')+)'\s*,\s*N?'(?<to>(?:[^']|'')+)'");
    private static readonly Regex AddForeignKey = Anchored($@"ALTER\s+TABLE\s+{ObjectName("t")}\s+(?:WITH\s+CHECK\s+)?ADD\s+CONSTRAINT\s+{ObjectName("k")}\s+FOREIGN\s+KEY\s*\(\s*{ObjectName("c")}\s*\)\s*REFERENCES\s+{ObjectName("rt")}\s*\(\s*{ObjectName("rc")}\s*\)");
    private static readonly Regex DropConstraint = Anchored($@"ALTER\s+TABLE\s+{ObjectName("t")}\s+DROP\s+CONSTRAINT\s+{ObjectName("k")}");
    private static readonly Regex DropColumns = Anchored($@"ALTER\s+TABLE\s+{ObjectName("t")}\s+DROP\s+COLUMN\s+(?<body>.+)");
    private static readonly Regex AlterColumn = Anchored($@"ALTER\s+TABLE\s+{ObjectName("t")}\s+ALTER\s+COLUMN\s+(?<body>.+)");
    private static readonly Regex AddColumns = Anchored($@"ALTER\s+TABLE\s+{ObjectName("t")}\s+ADD\s+(?<body>.+)");
    private static readonly Regex Update = Anchored($@"UPDATE\s+{ObjectName("t")}\s+SET\s+{ObjectName("c")}\s*=\s*(?<v>{Literal})\s+WHERE\s+{ObjectName("w")}\s+IS\s+NULL");
    private static readonly Regex Insert = Anchored($@"INSERT\s+INTO\s+{ObjectName("t")}\s*\((?<cols>[^)]*)\)\s*VALUES\s*(?<rows>.+)");
    /// <summary>
    /// The text after AS is stored without being parsed, so a procedure with a syntax error is
    /// created here, unlike SQL Server, which rejects it.
    /// </summary>
    private static readonly Regex CreateProcedure = Anchored($@"CREATE\s+PROC(?:EDURE)?\s+{ObjectName("p")}\s.*?\bAS\b(?<body>.*)");
    private static readonly Regex DropProcedure = Anchored($@"IF\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+sys\.objects\s+WHERE\s+object_id\s*=\s*OBJECT_ID\s*\(\s*N'(?<p>(?:[^']|'')+)'\s*\)\s+AND\s+type\s+in\s*\(\s*N'P'\s*,\s*N'PC'\s*\)\s*\)\s*DROP\s+PROCEDURE\s+{ObjectName("d")}");
    private static readonly Regex RowCount = Anchored($@"SELECT\s+COUNT\(\*\)\s+AS\s+'RowCount'\s+FROM\s+{ObjectName("t")}");
    private static readonly Regex ColumnPattern = Anchored(ColumnDefinition);
    private static readonly Regex NamePattern = Anchored(ObjectName("c"));
    private static readonly Regex References = new Regex($@"(?<![@\w]){ObjectName("c")}", RegexOptions.IgnoreCase);
    private static readonly Regex Tuple = new Regex($@"\(\s*(?<v>{Literal})(?:\s*,\s*(?<v>{Literal}))*\s*\)", RegexOptions.IgnoreCase);

    private readonly object _lock = new object();
    /// <summary>
    /// The catalog starts with master alone, so sys.databases lists only master and the databases
    /// created since, unlike SQL Server, which also has tempdb, model and msdb.
    /// </summary>
    private readonly List<Database> _databases = new List<Database> { new Database { Name = "master" } };
    /// <summary>
    /// Table ids are counted up from 1000 within this process and are not the object_id values SQL
    /// Server would assign.
    /// </summary>
    private int _nextObjectId = 1000;

    public bool HasDatabase(string name)
    {
        lock (_lock) return FindDatabase(name) != null;
    }

    /// <summary>
    /// Runs a batch on the session's database, with the values of its parameters (named with their @)
    /// </summary>
    public Outcome Execute(string database, string sql, IReadOnlyDictionary<string, string> parameters)
    {
        lock (_lock)
        {
            var db = FindDatabase(database) ?? throw new SqlFailure(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
            var text = sql.Trim();
            // The whole batch must match a single statement pattern, so a batch holding two
            // statements fails with a syntax error here, unlike SQL Server, which runs each
            // statement in turn.
            var flat = Regex.Replace(text, @"\s+", " ");
            Match m;
            if ((m = CreateDatabase.Match(text)).Success)
            {
                var name = Name(m, "db");
                if (FindDatabase(name) != null) throw new SqlFailure(1801, $"Database '{name}' already exists. Choose a different database name.");
                _databases.Add(new Database { Name = name });
            }
            else if ((m = DropDatabase.Match(text)).Success)
            {
                var target = FindDatabase(Name(m, "db"));
                if (target == _databases[0]) throw new SqlFailure(3708, "Cannot drop the database 'master' because it is a system database.");
                if (target == null) throw new SqlFailure(3701, $"Cannot drop the database '{Name(m, "db")}', because it does not exist or you do not have permission.");
                if (target == db) throw new SqlFailure(3702, $"Cannot drop database \"{target.Name}\" because it is currently in use.");
                _databases.Remove(target);
            }
            else if ((m = Use.Match(text)).Success)
            {
                var target = FindDatabase(Name(m, "db")) ?? throw new SqlFailure(911, $"Database '{Name(m, "db")}' does not exist. Make sure that the name is entered correctly.");
                return new Outcome { NewDatabase = target.Name };
            }
            else if (SetOptions.IsMatch(text))
            {
            }
            else if ((m = CreateTable.Match(text)).Success)
            {
                CreateTableIn(db, Name(m, "t"), m.Groups["body"].Value);
            }
            else if ((m = DropTable.Match(text)).Success)
            {
                var table = FindTable(db, Name(m, "t")) ?? throw new SqlFailure(3701, $"Cannot drop the table '{Name(m, "t")}', because it does not exist or you do not have permission.");
                if (db.Tables.Any(t => t != table && t.ForeignKeys.Any(k => k.Referenced == table)))
                    throw new SqlFailure(3726, $"Could not drop object '{table.Name}' because it is referenced by a FOREIGN KEY constraint.");
                db.Tables.Remove(table);
            }
            else if ((m = Rename.Match(text)).Success)
            {
                RenameIn(db, m.Groups["from"].Value.Replace("''", "'"), m.Groups["to"].Value.Replace("''", "'"));
            }
            else if ((m = AddForeignKey.Match(text)).Success)
            {
                AddForeignKeyIn(db, m);
            }
            else if ((m = DropConstraint.Match(text)).Success)
            {
                var table = AlteredTable(db, m);
                var name = Name(m, "k");
                var key = table.ForeignKeys.FirstOrDefault(k => Same(k.Name, name));
                if (key != null) table.ForeignKeys.Remove(key);
                else if (!Same(table.PkName, name)) throw new SqlFailure(3728, $"'{name}' is not a constraint.");
                else
                {
                    var reference = db.Tables.SelectMany(t => t.ForeignKeys.Select(k => (t, k))).FirstOrDefault(r => r.k.ReferencedColumn == table.PkColumn);
                    if (reference.k != null) throw new SqlFailure(3725, $"The constraint '{name}' is being referenced by table '{reference.t.Name}', foreign key constraint '{reference.k.Name}'.");
                    table.PkName = null;
                    table.PkColumn = null;
                }
            }
            else if ((m = DropColumns.Match(text)).Success)
            {
                DropColumnsIn(db, AlteredTable(db, m), m.Groups["body"].Value);
            }
            else if ((m = AlterColumn.Match(text)).Success)
            {
                AlterColumnIn(db, AlteredTable(db, m), m.Groups["body"].Value);
            }
            else if ((m = AddColumns.Match(text)).Success)
            {
                var table = AlteredTable(db, m);
                var added = new List<Column>();
                foreach (var definition in SplitTopLevel(m.Groups["body"].Value)) added.Add(ParseColumn(definition, table, table.Columns.Concat(added)));
                var required = added.FirstOrDefault(c => !c.IsNullable && !c.IsIdentity && c.Type != "timestamp");
                if (required != null && table.Rows.Count > 0)
                    throw new SqlFailure(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{required.Name}' cannot be added to non-empty table '{table.Name}' because it does not satisfy these conditions.");
                foreach (var column in added)
                {
                    table.Columns.Add(column);
                    foreach (var row in table.Rows) row[column] = column.IsIdentity ? (table.NextIdentity++).ToString() : null;
                }
            }
            else if ((m = Update.Match(text)).Success)
            {
                var table = FindTable(db, Name(m, "t")) ?? throw InvalidObject(Name(m, "t"));
                var column = ReadColumn(table, Name(m, "c"));
                var where = ReadColumn(table, Name(m, "w"));
                if (column.IsIdentity) throw new SqlFailure(8102, $"Cannot update identity column '{column.Name}'.");
                var value = Convert(column, LiteralValue(m.Groups["v"].Value));
                if (value == null && !column.IsNullable) throw NullNotAllowed(db, table, column, "UPDATE");
                // Only UPDATE ... SET column = literal WHERE column IS NULL is understood. Any
                // other WHERE clause, or an UPDATE with no WHERE at all, is a syntax error here,
                // unlike SQL Server.
                var rows = table.Rows.Where(r => r[where] == null).ToList();
                foreach (var row in rows) row[column] = value;
                return new Outcome { RowCount = rows.Count };
            }
            else if ((m = Insert.Match(text)).Success)
            {
                return new Outcome { RowCount = InsertIn(db, m) };
            }
            else if ((m = CreateProcedure.Match(text)).Success)
            {
                var name = Name(m, "p");
                if (ObjectExists(db, name)) throw AlreadyExists(name);
                db.Procedures.Add(name, m.Groups["body"].Value);
            }
            else if ((m = DropProcedure.Match(text)).Success)
            {
                var tested = NamePattern.Match(m.Groups["p"].Value.Replace("''", "'"));
                var name = tested.Success ? Name(tested, "c") : null;
                if (name != null && db.Procedures.ContainsKey(name))
                {
                    if (!Same(name, Name(m, "d"))) throw new SqlFailure(3701, $"Cannot drop the procedure '{Name(m, "d")}', because it does not exist or you do not have permission.");
                    db.Procedures.Remove(name);
                }
            }
            else if (flat == "SELECT sys.databases.name AS name FROM sys.databases")
            {
                var result = new ResultSet { Names = new[] { "name" }, Types = new[] { "nvarchar" } };
                result.Rows.AddRange(_databases.Select(d => new object[] { d.Name }));
                return new Outcome { Result = result };
            }
            else if (flat.StartsWith("SELECT sys.tables.name AS tableName, sys.columns.name AS columnName,") && flat.EndsWith("ORDER BY sys.tables.name, sys.columns.column_id"))
            {
                return new Outcome { Result = Columns(db) };
            }
            else if (flat == "SELECT DISTINCT sys.procedures.name FROM sys.procedures JOIN sys.sql_expression_dependencies ON sys.procedures.object_id = sys.sql_expression_dependencies.referencing_id JOIN sys.tables ON sys.sql_expression_dependencies.referenced_id = sys.tables.object_id WHERE sys.tables.name = @tableName")
            {
                if (!parameters.ContainsKey("@tableName")) throw new SqlFailure(137, "Must declare the scalar variable \"@tableName\".", 15);
                // A procedure depends on each existing table that its text names
                var table = FindTable(db, parameters["@tableName"]);
                var result = new ResultSet { Names = new[] { "name" }, Types = new[] { "nvarchar" } };
                // Dependencies are found by matching names in the stored text, so a table name
                // inside a string literal or a comment counts here, unlike SQL Server, which
                // records only the references it parses.
                result.Rows.AddRange(db.Procedures.Where(p => table != null && References.Matches(p.Value).Any(r => Same(Name(r, "c"), table.Name))).Select(p => new object[] { p.Key }));
                return new Outcome { Result = result };
            }
            else if ((m = RowCount.Match(text)).Success)
            {
                var table = FindTable(db, Name(m, "t")) ?? throw InvalidObject(Name(m, "t"));
                var result = new ResultSet { Names = new[] { "RowCount" }, Types = new[] { "int" } };
                result.Rows.Add(new object[] { table.Rows.Count });
                return new Outcome { Result = result };
            }
            else
            {
                throw Syntax(text);
            }
            return new Outcome();
        }
    }

    private void CreateTableIn(Database db, string name, string body)
    {
        if (ObjectExists(db, name)) throw AlreadyExists(name);
        var table = new Table { Name = name };
        // Only one single-column PRIMARY KEY constraint, written last in the body, is recognised.
        // A composite key or an inline PRIMARY KEY does not parse here, unlike SQL Server, which
        // accepts both.
        var pk = new Regex($@",?\s*CONSTRAINT\s+{ObjectName("k")}\s+PRIMARY\s+KEY(?:\s+(?:NON)?CLUSTERED)?\s*\(\s*{ObjectName("c")}(?:\s+(?:ASC|DESC))?\s*\)(?:\s*WITH\s*\([^)]*\)\s*ON\s+\[PRIMARY\])?\s*$", RegexOptions.IgnoreCase).Match(body);
        if (pk.Success) body = body.Substring(0, pk.Index);
        foreach (var definition in SplitTopLevel(body)) table.Columns.Add(ParseColumn(definition, table, table.Columns));
        if (pk.Success)
        {
            var column = table.Columns.FirstOrDefault(c => Same(c.Name, Name(pk, "c")))
                ?? throw new SqlFailure(1911, $"Column name '{Name(pk, "c")}' does not exist in the target table or view.");
            if (column.IsNullable) throw new SqlFailure(8111, $"Cannot define PRIMARY KEY constraint on nullable column in table '{name}'.");
            if (ObjectExists(db, Name(pk, "k"))) throw AlreadyExists(Name(pk, "k"));
            table.PkName = Name(pk, "k");
            table.PkColumn = column;
        }
        table.Id = _nextObjectId++;
        db.Tables.Add(table);
    }

    private static void RenameIn(Database db, string from, string to)
    {
        // The name is split on every dot with no bracket handling. For example, '[Product].[Name]'
        // finds no table, and 'dbo.Product' is read as column Product of a table named dbo, unlike
        // SQL Server's sp_rename, which accepts both forms.
        var parts = from.Split('.');
        var table = FindTable(db, parts[0]);
        if (parts.Length == 1 && table != null)
        {
            if (ObjectExists(db, to)) throw new SqlFailure(15335, $"Error: The new name '{to}' is already in use as a OBJECT name and would cause a duplicate that is not permitted.");
            table.Name = to;
            return;
        }
        var column = parts.Length == 2 ? table?.Columns.FirstOrDefault(c => Same(c.Name, parts[1])) : null;
        if (column == null) throw new SqlFailure(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (OBJECT) is wrong.", 11);
        if (table.Columns.Any(c => c != column && Same(c.Name, to)))
            throw new SqlFailure(15335, $"Error: The new name '{to}' is already in use as a COLUMN name and would cause a duplicate that is not permitted.", 11);
        column.Name = to;
    }

    private static void AddForeignKeyIn(Database db, Match m)
    {
        var table = AlteredTable(db, m);
        var name = Name(m, "k");
        if (ObjectExists(db, name)) throw AlreadyExists(name);
        var column = table.Columns.FirstOrDefault(c => Same(c.Name, Name(m, "c")))
            ?? throw new SqlFailure(1769, $"Foreign key '{name}' references invalid column '{Name(m, "c")}' in referencing table '{table.Name}'.");
        var referenced = FindTable(db, Name(m, "rt")) ?? throw new SqlFailure(1767, $"Foreign key '{name}' references invalid table '{Name(m, "rt")}'.");
        var referencedColumn = referenced.Columns.FirstOrDefault(c => Same(c.Name, Name(m, "rc")));
        // Only the primary key column can be referenced. This stub parses no unique constraints,
        // which SQL Server also accepts as a referenced key.
        if (referencedColumn == null || referencedColumn != referenced.PkColumn)
            throw new SqlFailure(1776, $"There are no primary or candidate keys in the referenced table '{referenced.Name}' that match the referencing column list in the foreign key '{name}'.");
        var key = new ForeignKey { Name = name, Column = column, Referenced = referenced, ReferencedColumn = referencedColumn };
        if (table.Rows.Any(r => !Satisfies(key, r)))
            throw new SqlFailure(547, $"The ALTER TABLE statement conflicted with the FOREIGN KEY constraint \"{name}\". The conflict occurred in database \"{db.Name}\", table \"dbo.{referenced.Name}\", column '{referencedColumn.Name}'.");
        table.ForeignKeys.Add(key);
    }

    private static void DropColumnsIn(Database db, Table table, string body)
    {
        var columns = SplitTopLevel(body).Select(n => NamePattern.Match(n.Trim())).Select(c => c.Success ? Name(c, "c") : throw Syntax(body))
            .Select(n => table.Columns.FirstOrDefault(c => Same(c.Name, n)) ?? throw new SqlFailure(4924, $"ALTER TABLE DROP COLUMN failed because column '{n}' does not exist in table '{table.Name}'.")).ToList();
        foreach (var column in columns)
        {
            var dependent = column == table.PkColumn ? table.PkName
                : db.Tables.SelectMany(t => t.ForeignKeys).FirstOrDefault(k => k.Column == column || k.ReferencedColumn == column)?.Name;
            if (dependent != null) throw new SqlFailure(5074, $"The object '{dependent}' is dependent on column '{column.Name}'.");
        }
        foreach (var column in columns)
        {
            table.Columns.Remove(column);
            foreach (var row in table.Rows) row.Remove(column);
        }
    }

    private static void AlterColumnIn(Database db, Table table, string body)
    {
        if (Regex.IsMatch(body, @"\bIDENTITY\b", RegexOptions.IgnoreCase)) throw new SqlFailure(156, "Incorrect syntax near the keyword 'IDENTITY'.", 15);
        var altered = ParseColumn(body, table, Enumerable.Empty<Column>());
        var column = table.Columns.FirstOrDefault(c => Same(c.Name, altered.Name))
            ?? throw new SqlFailure(4924, $"ALTER TABLE ALTER COLUMN failed because column '{altered.Name}' does not exist in table '{table.Name}'.");
        if (!altered.IsNullable && table.Rows.Any(r => r[column] == null)) throw NullNotAllowed(db, table, column, "UPDATE");
        foreach (var row in table.Rows) Convert(altered, row[column]);
        column.Type = altered.Type;
        column.TypeId = altered.TypeId;
        column.Length = altered.Length;
        column.Precision = altered.Precision;
        column.Scale = altered.Scale;
        column.IsNullable = altered.IsNullable;
    }

    private static int InsertIn(Database db, Match m)
    {
        var table = FindTable(db, Name(m, "t")) ?? throw InvalidObject(Name(m, "t"));
        var columns = SplitTopLevel(m.Groups["cols"].Value).Select(n => NamePattern.Match(n.Trim()))
            .Select(c => c.Success ? ReadColumn(table, Name(c, "c")) : throw Syntax(m.Groups["cols"].Value)).ToList();
        var identity = columns.FirstOrDefault(c => c.IsIdentity);
        if (identity != null) throw new SqlFailure(544, $"Cannot insert explicit value for identity column in table '{table.Name}' when IDENTITY_INSERT is set to OFF.");
        var tuples = Tuple.Matches(m.Groups["rows"].Value);
        if (tuples.Count == 0 || Regex.Replace(Tuple.Replace(m.Groups["rows"].Value, string.Empty), @"[\s,]", string.Empty).Length > 0)
            throw Syntax(m.Groups["rows"].Value);
        var rows = new List<Dictionary<Column, string>>();
        foreach (Match tuple in tuples)
        {
            var values = tuple.Groups["v"].Captures.Select(c => LiteralValue(c.Value)).ToList();
            if (values.Count > columns.Count) throw new SqlFailure(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", 15);
            if (values.Count < columns.Count) throw new SqlFailure(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", 15);
            var row = table.Columns.ToDictionary(c => c, c => (string)null);
            for (var i = 0; i < columns.Count; i++) row[columns[i]] = Convert(columns[i], values[i]);
            var missing = table.Columns.FirstOrDefault(c => row[c] == null && !c.IsNullable && !c.IsIdentity);
            if (missing != null) throw NullNotAllowed(db, table, missing, "INSERT");
            rows.Add(row);
        }
        foreach (var row in rows)
        {
            foreach (var column in table.Columns.Where(c => c.IsIdentity)) row[column] = (table.NextIdentity++).ToString();
            // Values are compared as the stored strings. For example, inserting 1 and then 01 into
            // an int key stores two rows, unlike SQL Server, which compares the numbers and
            // rejects the second row as a duplicate.
            if (table.PkColumn != null && table.Rows.Concat(rows.TakeWhile(r => r != row)).Any(r => r[table.PkColumn] == row[table.PkColumn]))
                throw new SqlFailure(2627, $"Violation of PRIMARY KEY constraint '{table.PkName}'. Cannot insert duplicate key in object 'dbo.{table.Name}'. The duplicate key value is ({row[table.PkColumn]}).", 14);
            var broken = table.ForeignKeys.FirstOrDefault(k => !Satisfies(k, row));
            if (broken != null)
                throw new SqlFailure(547, $"The INSERT statement conflicted with the FOREIGN KEY constraint \"{broken.Name}\". The conflict occurred in database \"{db.Name}\", table \"dbo.{broken.Referenced.Name}\", column '{broken.ReferencedColumn.Name}'.");
        }
        table.Rows.AddRange(rows);
        return rows.Count;
    }

    /// <summary>
    /// The rows of DatabaseViewer's column query: a row per column and per sys.types row of its
    /// system_type_id and per foreign key on it, ordered by table name and column position
    /// </summary>
    private static ResultSet Columns(Database db)
    {
        var result = new ResultSet
        {
            Names = new[] { "tableName", "columnName", "is_identity", "is_nullable", "typeName", "max_length", "precision", "scale", "fkTableName", "fkColumnName", "isPK" },
            Types = new[] { "nvarchar", "nvarchar", "bit", "bit", "nvarchar", "smallint", "tinyint", "tinyint", "nvarchar", "nvarchar", "int" },
        };
        foreach (var table in db.Tables.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase))
        {
            foreach (var column in table.Columns.OrderBy(c => c.Id))
            {
                var keys = table.ForeignKeys.Where(k => k.Column == column).Select(k => new object[] { k.Referenced.Name, k.ReferencedColumn.Name }).DefaultIfEmpty(new object[] { null, null }).ToList();
                foreach (var type in SysTypes.Where(t => t.Id == column.TypeId))
                {
                    foreach (var key in keys)
                    {
                        result.Rows.Add(new object[] { table.Name, column.Name, column.IsIdentity, column.IsNullable, type.Name, column.Length, column.Precision, column.Scale, key[0], key[1], column == table.PkColumn ? 1 : 0 });
                    }
                }
            }
        }
        return result;
    }

    private static Column ParseColumn(string definition, Table table, IEnumerable<Column> existing)
    {
        var m = ColumnPattern.Match(definition.Trim());
        if (!m.Success) throw Syntax(definition);
        var name = Name(m, "col");
        if (existing.Any(c => Same(c.Name, name)))
            throw new SqlFailure(2705, $"Column names in each table must be unique. Column name '{name}' in table '{table.Name}' is specified more than once.");
        var type = m.Groups["type"].Value.ToLowerInvariant();
        var a = m.Groups["a"].Success ? m.Groups["a"].Value.ToLowerInvariant() : null;
        var b = m.Groups["b"].Success ? int.Parse(m.Groups["b"].Value) : (int?)null;
        var column = new Column { Name = name, Type = type, IsIdentity = m.Groups["identity"].Success };
        column.IsNullable = m.Groups["null"].Success ? !m.Groups["null"].Value.StartsWith("NOT", StringComparison.OrdinalIgnoreCase) : !column.IsIdentity;
        if (FixedTypes.TryGetValue(type, out var info))
        {
            if (a != null) throw new SqlFailure(2716, $"Column, parameter, or variable #{table.Columns.Count + 1}: Cannot specify a column width on data type {type}.");
            (column.TypeId, column.Length, column.Precision, column.Scale) = (info[0], info[1], info[2], info[3]);
        }
        else if (SizedTypes.TryGetValue(type, out var id))
        {
            column.TypeId = id;
            if (type == "decimal" || type == "numeric")
            {
                column.Precision = a == null ? 18 : int.Parse(a);
                column.Scale = b ?? 0;
                column.Length = column.Precision <= 9 ? 5 : column.Precision <= 19 ? 9 : column.Precision <= 28 ? 13 : 17;
            }
            else
            {
                var unit = type.StartsWith("n") ? 2 : 1;
                column.Length = a == "max" ? -1 : unit * (a == null ? 1 : int.Parse(a));
            }
        }
        else
        {
            // Types missing from both tables, such as datetime2, time, smalldatetime, binary,
            // image or xml, fail here, unlike SQL Server, which defines them.
            throw new SqlFailure(2715, $"Column, parameter, or variable #{table.Columns.Count + 1}: Cannot find data type {m.Groups["type"].Value}.");
        }
        if (column.IsIdentity && column.IsNullable) throw new SqlFailure(8147, $"Could not create IDENTITY attribute on nullable column '{name}', table '{table.Name}'.");
        column.Id = table.NextColumnId++;
        return column;
    }

    /// <summary>
    /// Checks that a value suits the column's type; returns it as it is stored
    /// </summary>
    private static string Convert(Column column, string value)
    {
        if (value == null) return null;
        if (new[] { "bit", "tinyint", "smallint", "int", "bigint" }.Contains(column.Type) && !long.TryParse(value, out _))
            throw new SqlFailure(245, $"Conversion failed when converting the varchar value '{value}' to data type {column.Type}.");
        if (new[] { "decimal", "numeric", "float", "real", "money" }.Contains(column.Type) && !decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            throw new SqlFailure(8114, $"Error converting data type varchar to {column.Type}.");
        // Only numeric parsing is checked. A string longer than the column's length, or a number
        // outside the type's range (300 into tinyint), is stored as given. SQL Server instead
        // fails with a truncation error under its default settings, or with an arithmetic
        // overflow.
        return value;
    }

    private static bool Satisfies(ForeignKey key, Dictionary<Column, string> row)
    {
        // A foreign key value matches a referenced row only if the two strings are exactly equal,
        // so 01 does not match 1. SQL Server compares the typed values instead.
        return row[key.Column] == null || key.Referenced.Rows.Any(r => r[key.ReferencedColumn] == row[key.Column]);
    }

    private static string LiteralValue(string literal)
    {
        if (literal.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
        if (!literal.EndsWith("'")) return literal;
        return literal.Substring(literal.IndexOf('\'') + 1, literal.Length - literal.IndexOf('\'') - 2).Replace("''", "'");
    }

    /// <summary>
    /// Splits on the commas that are not inside parentheses
    /// </summary>
    private static List<string> SplitTopLevel(string text)
    {
        var parts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')') depth--;
            else if (text[i] == ',' && depth == 0)
            {
                parts.Add(text.Substring(start, i - start));
                start = i + 1;
            }
        }
        parts.Add(text.Substring(start));
        return parts;
    }

    private Database FindDatabase(string name)
    {
        return _databases.FirstOrDefault(d => Same(d.Name, name));
    }

    private static Table FindTable(Database db, string name)
    {
        return db.Tables.FirstOrDefault(t => Same(t.Name, name));
    }

    private static Table AlteredTable(Database db, Match m)
    {
        return FindTable(db, Name(m, "t")) ?? throw new SqlFailure(4902, $"Cannot find the object \"{Name(m, "t")}\" because it does not exist or you do not have permissions.");
    }

    private static Column ReadColumn(Table table, string name)
    {
        return table.Columns.FirstOrDefault(c => Same(c.Name, name)) ?? throw new SqlFailure(207, $"Invalid column name '{name}'.");
    }

    private static bool ObjectExists(Database db, string name)
    {
        return db.Tables.Any(t => Same(t.Name, name) || Same(t.PkName, name) || t.ForeignKeys.Any(k => Same(k.Name, name))) || db.Procedures.ContainsKey(name);
    }

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static string Name(Match m, string group)
    {
        var value = m.Groups[group].Value;
        return value.StartsWith("[") ? value.Substring(1, value.Length - 2).Replace("]]", "]") : value;
    }

    private static SqlFailure AlreadyExists(string name) => new SqlFailure(2714, $"There is already an object named '{name}' in the database.");

    private static SqlFailure InvalidObject(string name) => new SqlFailure(208, $"Invalid object name '{name}'.");

    private static SqlFailure NullNotAllowed(Database db, Table table, Column column, string statement) =>
        new SqlFailure(515, $"Cannot insert the value NULL into column '{column.Name}', table '{db.Name}.dbo.{table.Name}'; column does not allow nulls. {statement} fails.");

    private static SqlFailure Syntax(string text) =>
        new SqlFailure(102, $"Incorrect syntax near '{Regex.Match(text.Trim(), @"^\S+").Value}'.", 15);
}
