using System.Data.SqlClient;
using jalneLin.Filing.CommonLayer.Core.DatabaseTools;
using SqlServerStandIn;
using Xunit;

namespace CommonLayerTests;

/// <summary>
/// Runs scripts and reads the database back through the SQL Server stand-in, started here.
/// </summary>
public class DatabaseTests : IClassFixture<DatabaseTests.Server>
{
    /// <summary>
    /// xUnit creates this fixture once for the class. Port 0 lets the listener pick a free port,
    /// and disposing the fixture stops the listener.
    /// </summary>
    public class Server : IDisposable
    {
        public TdsServer TdsServer { get; } = new TdsServer(0);
        public void Dispose() => TdsServer.Dispose();
    }

    private readonly Server _server;

    public DatabaseTests(Server server)
    {
        _server = server;
    }

    private DatabaseConnection Connection(string database)
    {
        return new DatabaseConnection($"Data Source=127.0.0.1,{_server.TdsServer.Port};Initial Catalog={database};User ID=sa;Password=pw;Encrypt=false;Packet Size=512;ConnectRetryCount=0", DatabaseTypes.SqlServer2008);
    }

    /// <summary>
    /// Creates a database with Item and Line (Line.ItemId referencing Item.Id), adds Item.Note, inserts
    /// rows, fills the NULL notes and makes the column NOT NULL; returns the errors of Execute
    /// </summary>
    private List<Tuple<string, Exception>> CreateShop(DatabaseConnection connection)
    {
        var scripter = new DatabaseScripter(connection);
        var id = new DbColumn { ColumnName = "Id", SqlDataType = "int", IsPK = true, IsIdentity = true };
        var note = new DbColumn { ColumnName = "Note", SqlDataType = "varchar", Length = 10 };
        // The scripts build on one another: USE before the tables, and the tables before the key,
        // column and row changes. Notes are filled before AlterColumnScript makes Note NOT NULL,
        // and dropping the procedure Missing is expected to report no error.
        return new[]
        {
            scripter.CreateDatabaseScript(),
            scripter.UseDatabaseScript(),
            scripter.SetDatabaseOptionsScript(ansiNulls: true, quotedIdentifier: true),
            scripter.CreateTableScript("Item", id, new DbColumn { ColumnName = "Price", SqlDataType = "decimal", Precision = 18, Scale = 2 }),
            scripter.CreateTableScript("Line", id, new DbColumn { ColumnName = "ItemId", SqlDataType = "int", IsNullable = true }),
            scripter.CreateRelationshipScript(new DbColumn { TableName = "Line", ColumnName = "ItemId", FKTableName = "Item", FKTablePKName = "Id" }),
            scripter.AddColumnsScript("Item", note),
            new DatabaseScript("INSERT INTO [Item] ([Price], [Note]) VALUES (1.50, NULL), (2, 'x')", connection),
            new DatabaseScript("INSERT INTO [Line] ([ItemId]) VALUES (1)", connection),
            scripter.UpdateNullWithDefaultValueScript("Item", "Note", "none"),
            scripter.AlterColumnScript("Item", note),
            scripter.CreateStoredProcedureScript("GetItems", "\tSELECT * FROM [Item]"),
            scripter.DropStoredProcedureScript("Missing"),
        }.Execute().ToList();
    }

    [Fact]
    public void Execute_RunsTheScriptsInOrderOnOneConnection()
    {
        var connection = Connection("Shop1");

        Assert.Empty(CreateShop(connection));

        var viewer = new DatabaseViewer(connection);
        // Two rows went into Item, in one INSERT with two value lists.
        Assert.Equal(2, viewer.GetRowCount("Item"));
    }

    [Fact]
    public void DatabaseViewer_ReadsNamesColumnsKeysAndRowCounts()
    {
        var connection = Connection("Shop2");
        CreateShop(connection);
        var viewer = new DatabaseViewer(connection);

        var columns = viewer.GetDbColumnsFor().ToList();

        Assert.Contains("Shop2", viewer.GetDatabaseNames());
        Assert.Contains("master", viewer.GetDatabaseNames());
        // Columns come table by table, in the order they were created, with Note after Price
        // because it was added later.
        Assert.Equal(new[] { "Item.Id", "Item.Price", "Item.Note", "Line.Id", "Line.ItemId" }, columns.Select(c => c.TableName + "." + c.ColumnName));
        Assert.Equal("int NOT NULL IDENTITY", columns[0].SqlDataTypeSizeAndConstraints);
        Assert.True(columns[0].IsPK);
        // Price was declared without IsNullable, so it is NOT NULL. The viewer gives 9 as its
        // Length.
        Assert.Equal(("decimal(18,2) NOT NULL", 9), (columns[1].SqlDataTypeSizeAndConstraints, columns[1].Length));
        Assert.Equal("varchar(10) NOT NULL", columns[2].SqlDataTypeSizeAndConstraints);
        Assert.False(columns[2].IsPK);
        // Only Line.ItemId carries the relationship, and it stays nullable.
        Assert.Equal(("Item", "Id", true), (columns[4].FKTableName, columns[4].FKTablePKName, columns[4].IsNullable));
        Assert.Null(columns[3].FKTableName);
        Assert.True(viewer.HasData("Line"));
        Assert.Equal(new[] { "GetItems" }, viewer.GetStoredProceduresNamesFor("Item"));
        Assert.Empty(viewer.GetStoredProceduresNamesFor("Line"));
        // The master catalog has no user tables.
        Assert.Empty(viewer.GetDbColumnsFor("master"));
    }

    [Fact]
    public void Execute_ReturnsEachFailingScriptWithItsException_AndRunsTheRest()
    {
        var connection = Connection("Shop3");
        var scripter = new DatabaseScripter(connection);
        var column = new DbColumn { ColumnName = "Name", SqlDataType = "varchar", Length = 5, IsNullable = true };
        var scripts = new[]
        {
            scripter.CreateDatabaseScript(),
            scripter.UseDatabaseScript(),
            scripter.CreateTableScript("T", column),
            scripter.CreateTableScript("T", column),
            new DatabaseScript("INSERT INTO [T] ([Name]) VALUES (NULL)", connection),
            scripter.AlterColumnScript("T", new DbColumn { ColumnName = "Name", SqlDataType = "varchar", Length = 5 }),
            scripter.DropColumnsScript("T", "Missing"),
            scripter.RenameColumnScript("T", "Name", "Title"),
        };

        var errors = scripts.Execute().ToList();

        // The failures are the duplicate table T (2714), making Name NOT NULL while a NULL row
        // exists (515) and dropping an absent column (4924). The rename still runs after them.
        Assert.Equal(new[] { scripts[3].Script, scripts[5].Script, scripts[6].Script }, errors.Select(e => e.Item1));
        Assert.Equal(new[] { 2714, 515, 4924 }, errors.Select(e => ((SqlException)e.Item2).Number));
        var viewer = new DatabaseViewer(connection);
        Assert.Equal(("Title", true), (viewer.GetDbColumnsFor().Single().ColumnName, viewer.HasData("T")));
        // Error 208 comes from counting rows of a missing table. Error 4060 comes from the login
        // itself, because Nowhere does not exist.
        Assert.Equal(208, Assert.Throws<SqlException>(() => viewer.GetRowCount("Missing")).Number);
        Assert.Equal(4060, Assert.Throws<SqlException>(() => viewer.GetDbColumnsFor("Nowhere").ToList()).Number);
    }
}
