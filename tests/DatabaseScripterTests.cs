/*
 * Checks the SQL text that DatabaseScripter builds for a SQL Server 2008 connection to the catalog
 * Shop, and how DbColumn derives its type strings. No script is executed. Each test builds a
 * scripter from the fixed connection string and compares the Script property, or the text from
 * GetFullScript, with exact expected strings. Tests that expect exceptions pin down which inputs
 * the scripter refuses.
 */
using jalneLin.Filing.CommonLayer.Core.DatabaseTools;
using Xunit;

namespace CommonLayerTests;

public class DatabaseScripterTests
{
    /// <summary>
    /// The catalog Shop is the name that CREATE DATABASE, DROP DATABASE and DatabaseName are
    /// expected to use.
    /// </summary>
    private const string ConnectionString = "Data Source=localhost,14330;Initial Catalog=Shop;User ID=sa;Password=pw";

    private static DatabaseScripter Scripter(DatabaseTypes type = DatabaseTypes.SqlServer2008)
    {
        return new DatabaseScripter(new DatabaseConnection(ConnectionString, type));
    }

    /// <summary>
    /// Id is a non-nullable identity primary key and Name is a nullable varchar(50). The tests rely
    /// on this pair for the primary key constraint and for the NULL and NOT NULL text.
    /// </summary>
    private static readonly DbColumn[] Columns =
    {
        new DbColumn { ColumnName = "Id", SqlDataType = "int", IsPK = true, IsIdentity = true },
        new DbColumn { ColumnName = "Name", SqlDataType = "varchar", Length = 50, IsNullable = true },
    };

    [Fact]
    public void Scripts_JoinedWithGo_CreateTheDatabaseAndATable()
    {
        var scripter = Scripter();

        // GetFullScript puts Environment.NewLine, GO and Environment.NewLine between scripts. The
        // table script already ends with a newline, so the text ends after ") ON [PRIMARY]".
        var script = new[] { scripter.CreateDatabaseScript(), scripter.UseDatabaseScript("Other"), scripter.CreateTableScript("Item", Columns) }.GetFullScript();

        var nl = Environment.NewLine;
        // Column definitions are separated by a comma and a bare "\n\t", not Environment.NewLine.
        // The CONSTRAINT line follows the last column with no comma.
        Assert.Equal("CREATE DATABASE Shop" + nl + "GO" + nl + "USE Other" + nl + "GO" + nl +
            "CREATE TABLE [dbo].[Item]" + nl + "(" + nl + "\t[Id] int IDENTITY(1,1) NOT NULL,\n\t[Name] varchar(50) NULL" + nl +
            "\tCONSTRAINT [PK_Item] PRIMARY KEY CLUSTERED ([Id] ASC)" + nl +
            "\tWITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]" + nl +
            ") ON [PRIMARY]" + nl, script);
        // An empty list of scripts joins to an empty string.
        Assert.Equal(string.Empty, Array.Empty<DatabaseScript>().GetFullScript());
    }

    [Fact]
    public void CreateTableScript_DependsOnTheDatabaseType()
    {
        // On SqlAzure, the one nullable, non-key column gives a table with no CONSTRAINT and no ON
        // [PRIMARY] filegroup clause.
        var azure = Scripter(DatabaseTypes.SqlAzure).CreateTableScript("Item", Columns[1]).Script;

        Assert.DoesNotContain("CONSTRAINT", azure);
        Assert.DoesNotContain("PRIMARY]", azure);
        Assert.EndsWith(")" + Environment.NewLine, azure);
        // DatabaseTypes.Null cannot be scripted, and the same column given twice is refused. Both
        // throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Scripter(DatabaseTypes.Null).CreateTableScript("Item", Columns));
        Assert.Throws<InvalidOperationException>(() => Scripter().CreateTableScript("Item", Columns[0], Columns[0]));
    }

    [Fact]
    public void DatabaseConnection_SetsTheCatalog()
    {
        var connection = new DatabaseConnection(ConnectionString, DatabaseTypes.SqlServer2008);

        Assert.Equal("Shop", connection.DatabaseName);
        // With true as the second argument, the catalog becomes master, for statements that must
        // run outside the named database. Without it, the named catalog is used, and with no name
        // it stays Shop.
        Assert.Contains("Initial Catalog=master", connection.GetConnectionString("Other", true));
        Assert.Contains("Initial Catalog=Other", connection.GetConnectionString("Other"));
        Assert.Contains("Initial Catalog=Shop", connection.GetConnectionString());
    }

    [Fact]
    public void SetDatabaseOptionsScript_WritesOnlyTheGivenOptions()
    {
        // Only options that are passed are written, joined by a space; false becomes OFF. With
        // none given, the script is empty.
        Assert.Equal("SET ANSI_NULLS ON SET QUOTED_IDENTIFIER OFF", Scripter().SetDatabaseOptionsScript(ansiNulls: true, quotedIdentifier: false).Script);
        Assert.Equal(string.Empty, Scripter().SetDatabaseOptionsScript().Script);
    }

    [Fact]
    public void TableAndColumnScripts()
    {
        var scripter = Scripter();
        var fk = new DbColumn { TableName = "Line", ColumnName = "ItemId", FKTableName = "Item", FKTablePKName = "Id" };

        Assert.Equal("DROP DATABASE Shop", scripter.DropDatabaseScript().Script);
        Assert.Equal("DROP TABLE [dbo].[Item]", scripter.DropTableScript("Item").Script);
        Assert.Equal("SP_RENAME 'Item', 'Article'", scripter.RenameTableScript("Item", "Article").Script);
        // The constraint name is built as
        // FK_{FKTableName}_{FKTablePKName}__{TableName}_{ColumnName}. Here that gives
        // FK_Item_Id__Line_ItemId, and the drop script uses the same name.
        Assert.Equal("ALTER TABLE [dbo].[Line] WITH CHECK ADD CONSTRAINT [FK_Item_Id__Line_ItemId] FOREIGN KEY([ItemId])" + Environment.NewLine +
            "REFERENCES [dbo].[Item] ([Id])" + Environment.NewLine, scripter.CreateRelationshipScript(fk).Script);
        Assert.Equal("ALTER TABLE [dbo].[Line] DROP CONSTRAINT [FK_Item_Id__Line_ItemId]", scripter.DropRelationshipScript(fk).Script);
        // Column scripts name the table as [Item] without [dbo]. In AddColumnsScript, Id comes out
        // as NULL even though it is not nullable.
        Assert.Equal("ALTER TABLE [Item] ADD [Id] int IDENTITY(1,1) NULL, [Name] varchar(50) NULL", scripter.AddColumnsScript("Item", Columns).Script);
        Assert.Equal("ALTER TABLE [Item] DROP COLUMN [A], [B]", scripter.DropColumnsScript("Item", "A", "B").Script);
        Assert.Equal("ALTER TABLE [Item] ALTER COLUMN [Id] int IDENTITY(1,1) NOT NULL", scripter.AlterColumnScript("Item", Columns[0]).Script);
        Assert.Equal("SP_RENAME 'Item.Name', 'Title'", scripter.RenameColumnScript("Item", "Name", "Title").Script);
        // A quote in the default value is doubled, so O'Neil becomes 'O''Neil'. A null default
        // becomes ''.
        Assert.Equal("UPDATE [Item] SET [Name]='O''Neil' WHERE [Name] IS NULL", scripter.UpdateNullWithDefaultValueScript("Item", "Name", "O'Neil").Script);
        Assert.Equal("UPDATE [Item] SET [Name]='' WHERE [Name] IS NULL", scripter.UpdateNullWithDefaultValueScript("Item", "Name", null).Script);
    }

    [Fact]
    public void StoredProcedureScripts()
    {
        // A default is written as "=value", except on an OUTPUT parameter, where the default x
        // does not appear.
        var script = Scripter().CreateStoredProcedureScript("GetItem", "\tSELECT 1",
            new DbParameter { Name = "id", SqlDataTypeAndSize = "int", DefaultValue = "0" },
            new DbParameter { Name = "name", SqlDataTypeAndSize = "varchar(50)", IsOutput = true, DefaultValue = "x" },
            new DbParameter { Name = "flag", SqlDataTypeAndSize = "bit" }).Script;

        var nl = Environment.NewLine;
        // Parameters are joined by a comma and a bare "\n\t". The body goes unchanged between
        // BEGIN TRANSACTION and COMMIT TRANSACTION.
        Assert.Equal("CREATE PROCEDURE [dbo].[GetItem]" + nl + "\t@id int=0,\n\t@name varchar(50) OUTPUT,\n\t@flag bit" + nl +
            "AS" + nl + "\tBEGIN TRANSACTION" + nl + "\tSELECT 1" + nl + "\tCOMMIT TRANSACTION" + nl, script);
        Assert.Equal("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID (N'[dbo].[GetItem]') AND type in (N'P', N'PC')) DROP PROCEDURE [dbo].[GetItem]",
            Scripter().DropStoredProcedureScript("GetItem").Script);
    }

    [Fact]
    public void DbColumn_TypeProperties()
    {
        var varchar = new DbColumn { SqlDataType = "varchar", Length = 20, IsNullable = true };
        var number = new DbColumn { SqlDataType = "DECIMAL", Precision = 18, Scale = 2, IsIdentity = true };
        var stamp = new DbColumn { SqlDataType = "timestamp" };

        Assert.Equal("varchar(20) NULL", varchar.SqlDataTypeSizeAndConstraints);
        // The type keeps its given case. For a column that is not nullable, IDENTITY comes after
        // NOT NULL and has no seed or increment.
        Assert.Equal("DECIMAL(18,2) NOT NULL IDENTITY", number.SqlDataTypeSizeAndConstraints);
        // A varchar maps to string with default '' and a bigint to long with "0". DECIMAL maps to
        // string with no default, and timestamp to Binary with no default.
        Assert.Equal(("string", string.Empty), (varchar.DataType, varchar.SqlDataTypeDefaultValue));
        Assert.Equal(("string", null), (number.DataType, number.SqlDataTypeDefaultValue));
        Assert.Equal(("Binary", null), (stamp.DataType, stamp.SqlDataTypeDefaultValue));
        Assert.Equal(("long", "0"), (new DbColumn { SqlDataType = "bigint" }.DataType, new DbColumn { SqlDataType = "bigint" }.SqlDataTypeDefaultValue));
        // Reading SqlDataTypeAndSize throws when SqlDataType was never set.
        Assert.Throws<NullReferenceException>(() => new DbColumn().SqlDataTypeAndSize);
    }
}
