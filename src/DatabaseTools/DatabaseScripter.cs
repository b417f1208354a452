using System.Text;
using jalneLin.Filing.CommonLayer.Core.Extensions;

namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// The class used to create database scripts used to create and refactor the database
/// </summary>
public class DatabaseScripter
{
    /// <summary>
    /// Gets the database connection used by the scripter
    /// </summary>
    public DatabaseConnection DatabaseConnection { get; private set; }

    /// <summary>
    /// Creates a new instance of the class
    /// </summary>
    /// <param name="databaseConnection">The database connection used by the scripter</param>
    public DatabaseScripter(DatabaseConnection databaseConnection)
    {
        DatabaseConnection = databaseConnection;
    }

    /// <summary>
    /// Creates a database script to create the database
    /// </summary>
    /// <param name="databaseName">The database name or null to get it from the configuration file</param>
    /// <returns>The script to create the database</returns>
    public DatabaseScript CreateDatabaseScript(string? databaseName = null)
    {
        return new DatabaseScript($"CREATE DATABASE {databaseName ?? DatabaseConnection.DatabaseName}", DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to set the database in use
    /// </summary>
    /// <param name="databaseName">The database name or null to get it from the configuration file</param>
    /// <returns>The script to set the database in use</returns>
    public DatabaseScript UseDatabaseScript(string? databaseName = null)
    {
        return new DatabaseScript($"USE {databaseName ?? DatabaseConnection.DatabaseName}", DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to drop the database
    /// </summary>
    /// <param name="databaseName">The database name or null to get it from the configuration file</param>
    /// <returns>The script to drop the database</returns>
    public DatabaseScript DropDatabaseScript(string? databaseName = null)
    {
        return new DatabaseScript($"DROP DATABASE {databaseName ?? DatabaseConnection.DatabaseName}", DatabaseConnection);
    }

    /// <summary>
    /// Each option that has a value adds one SET statement, in this fixed order, and null options
    /// are left out. With no options at all, the script is an empty string.
    /// </summary>
    public DatabaseScript SetDatabaseOptionsScript(bool? ansiNullDefault = null,
        bool? ansiNulls = null, bool? ansiPadding = null, bool? ansiWarnings = null,
        bool? arithabort = null, bool? concatNullYieldsNull = null, bool? numericRoundabort = null,
        bool? quotedIdentifier = null, bool? recursiveTriggers = null)
    {
        var options = new List<string>();
        if (ansiNullDefault.HasValue)
        {
            options.Add($"SET ANSI_NULL_DEFAULT " + (ansiNullDefault.IsTrue() ? "ON" : "OFF"));
        }
        if (ansiNulls.HasValue)
        {
            options.Add($"SET ANSI_NULLS " + (ansiNulls.IsTrue() ? "ON" : "OFF"));
        }
        if (ansiPadding.HasValue)
        {
            options.Add($"SET ANSI_PADDING " + (ansiPadding.IsTrue() ? "ON" : "OFF"));
        }
        if (ansiWarnings.HasValue)
        {
            options.Add($"SET ANSI_WARNINGS " + (ansiWarnings.IsTrue() ? "ON" : "OFF"));
        }
        if (arithabort.HasValue)
        {
            options.Add($"SET ARITHABORT " + (arithabort.IsTrue() ? "ON" : "OFF"));
        }
        if (concatNullYieldsNull.HasValue)
        {
            options.Add($"SET CONCAT_NULL_YIELDS_NULL " + (concatNullYieldsNull.IsTrue() ? "ON" : "OFF"));
        }
        if (numericRoundabort.HasValue)
        {
            options.Add($"SET NUMERIC_ROUNDABORT " + (numericRoundabort.IsTrue() ? "ON" : "OFF"));
        }
        if (quotedIdentifier.HasValue)
        {
            options.Add($"SET QUOTED_IDENTIFIER " + (quotedIdentifier.IsTrue() ? "ON" : "OFF"));
        }
        if (recursiveTriggers.HasValue)
        {
            options.Add($"SET RECURSIVE_TRIGGERS " + (recursiveTriggers.IsTrue() ? "ON" : "OFF"));
        }

        // The statements are joined with spaces on a single line, for example "SET ANSI_NULLS ON
        // SET QUOTED_IDENTIFIER OFF".
        string script = string.Join(" ", options);
        return new DatabaseScript(script, this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to create a table
    /// </summary>
    /// <param name="tableName">The name of the table to create</param>
    /// <param name="columns">The columns to create with the table</param>
    /// <returns>The script to create the table</returns>
    public DatabaseScript CreateTableScript(string tableName, params DbColumn[] columns)
    {
        // SingleOrDefault throws if more than one column is marked IsPK, so only a single-column
        // primary key can be scripted. If no column is marked, no constraint is written.
        var pk = columns.SingleOrDefault(c => c.IsPK);
        var sb = new StringBuilder();

        switch (this.DatabaseConnection.DatabaseType)
        {
            // Both SQL Server 2008 types produce the same script, with the ON [PRIMARY] filegroup,
            // and the key's WITH options when there is a primary key.
            case DatabaseTypes.SqlServer2008Serge:
            case DatabaseTypes.SqlServer2008:
                sb.AppendFormat("CREATE TABLE [dbo].[{0}]", tableName).AppendLine();
                sb.AppendLine("(");
                // Column lines are joined with ",\n" and the last one gets no trailing comma, so
                // the CONSTRAINT line after it follows a column with no comma between them.
                sb.AppendLine(string.Join(",\n", columns.Select(c => string.Format("\t[{0}] {1} {2}{3}", c.ColumnName, c.SqlDataTypeAndSize, c.IsIdentity ? "IDENTITY(1,1) " : string.Empty, c.IsNullable ? "NULL" : "NOT NULL")).ToArray()));
                if (pk != null)
                {
                    sb.AppendFormat("\tCONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([{1}] ASC)", tableName, pk.ColumnName).AppendLine();
                    sb.AppendLine("\tWITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
                }
                sb.AppendLine(") ON [PRIMARY]");
                break;
            // The Azure script leaves out the WITH options and the filegroup clauses, which the
            // 2008 branch adds.
            case DatabaseTypes.SqlAzure:
                sb.AppendFormat("CREATE TABLE [dbo].[{0}]", tableName).AppendLine();
                sb.AppendLine("(");
                sb.AppendLine(string.Join(",\n", columns.Select(c => string.Format("\t[{0}] {1} {2}{3}", c.ColumnName, c.SqlDataTypeAndSize, c.IsIdentity ? "IDENTITY(1,1) " : string.Empty, c.IsNullable ? "NULL" : "NOT NULL")).ToArray()));
                if (pk != null)
                {
                    sb.AppendFormat("\tCONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([{1}] ASC)", tableName, pk.ColumnName).AppendLine();
                }
                sb.AppendLine(")");
                break;
            // A Null type, or any value not listed above, cannot be scripted.
            default:
                throw new InvalidOperationException("Cannot generate script for DatabaseType: " + this.DatabaseConnection.DatabaseType.ToString());
        }

        return new DatabaseScript(sb.ToString(), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to drop a table
    /// </summary>
    /// <param name="tableName">The table name to drop</param>
    /// <returns>The script to drop the table</returns>
    public DatabaseScript DropTableScript(string tableName)
    {
        return new DatabaseScript("DROP TABLE [dbo].[" + tableName + "]", this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a script to rename a table
    /// </summary>
    /// <param name="tableName">The name of the table to rename</param>
    /// <param name="newTableName">The new table name</param>
    /// <returns>The script to rename the table</returns>
    public DatabaseScript RenameTableScript(string tableName, string newTableName)
    {
        // SP_RENAME takes quoted string arguments, so the names are written inside quotes rather
        // than in brackets.
        return new DatabaseScript(string.Format("SP_RENAME '{0}', '{1}'", tableName, newTableName), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to add a new FK relationship
    /// </summary>
    /// <param name="fkColumn">The column to get the FK information from</param>
    /// <returns>The script to add the new FK relationship</returns>
    public DatabaseScript CreateRelationshipScript(DbColumn fkColumn)
    {
        var sb = new StringBuilder();
        // The constraint name is built as FK_{FK table}_{FK column}__{table}_{column}.
        // DropRelationshipScript rebuilds the same name, so the two formats must stay the same.
        sb.AppendFormat("ALTER TABLE [dbo].[{0}] WITH CHECK ADD CONSTRAINT [FK_{1}_{2}__{0}_{3}] FOREIGN KEY([{3}])", fkColumn.TableName, fkColumn.FKTableName, fkColumn.FKTablePKName, fkColumn.ColumnName).AppendLine();
        sb.AppendFormat("REFERENCES [dbo].[{0}] ([{1}])", fkColumn.FKTableName, fkColumn.FKTablePKName).AppendLine();
        return new DatabaseScript(sb.ToString(), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to remove an existing FK relationship
    /// </summary>
    /// <param name="fkColumn">The column to get the FK information from</param>
    /// <returns>The script to remove the FK relationship</returns>
    public DatabaseScript DropRelationshipScript(DbColumn fkColumn)
    {
        return new DatabaseScript(string.Format("ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [FK_{1}_{2}__{0}_{3}]", fkColumn.TableName, fkColumn.FKTableName, fkColumn.FKTablePKName, fkColumn.ColumnName), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to add columns to a table
    /// </summary>
    /// <param name="tableName">The table name to add the columns to</param>
    /// <param name="columns">The columns to add</param>
    /// <returns>The script to add the columns</returns>
    public DatabaseScript AddColumnsScript(string tableName, params DbColumn[] columns)
    {
        // Added columns are always written as NULL, whatever IsNullable says. To add a NOT NULL
        // column, fill the rows with UpdateNullWithDefaultValueScript and then use
        // AlterColumnScript.
        return new DatabaseScript(string.Format("ALTER TABLE [{0}] ADD {1}", tableName, string.Join(", ", columns.Select(c => string.Format("[{0}] {1} {2}{3}", c.ColumnName, c.SqlDataTypeAndSize, c.IsIdentity ? "IDENTITY(1,1) " : string.Empty, "NULL")).ToArray())), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to drop columns from a test
    /// </summary>
    /// <param name="tableName">The table name to drop the columns from</param>
    /// <param name="columnNames">The columns to drop</param>
    /// <returns>The script to drop the columns</returns>
    public DatabaseScript DropColumnsScript(string tableName, params string[] columnNames)
    {
        return new DatabaseScript(string.Format("ALTER TABLE [{0}] DROP COLUMN {1}", tableName, string.Join(", ", columnNames.Select(c => string.Format("[{0}]", c)).ToArray())), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to alter a column
    /// </summary>
    /// <param name="tableName">The table name to alter the column</param>
    /// <param name="column">The column to alter</param>
    /// <returns>The script to alter the column</returns>
    public DatabaseScript AlterColumnScript(string tableName, DbColumn column)
    {
        return new DatabaseScript(string.Format("ALTER TABLE [{0}] ALTER COLUMN [{1}] {2} {3}{4}", tableName, column.ColumnName, column.SqlDataTypeAndSize, column.IsIdentity ? "IDENTITY(1,1) " : string.Empty, column.IsNullable ? "NULL" : "NOT NULL"), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to renmae a column of a table
    /// </summary>
    /// <param name="tableName">The table name to rename the column</param>
    /// <param name="columnName">The column name to rename</param>
    /// <param name="newColumnName">The new name of the column</param>
    /// <returns>The script to rename the table column</returns>
    public DatabaseScript RenameColumnScript(string tableName, string columnName, string newColumnName)
    {
        return new DatabaseScript(string.Format("SP_RENAME '{0}.{1}', '{2}'", tableName, columnName, newColumnName), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to update rows null with a default value
    /// </summary>
    /// <param name="tableName">The table name where the column is</param>
    /// <param name="columnName">The column name to updat to have the defa</param>
    /// <param name="defaultValue">The default value to use</param>
    /// <returns>The script to update the rows with null with a default value</returns>
    public DatabaseScript UpdateNullWithDefaultValueScript(string tableName, string columnName, string defaultValue)
    {
        // Single quotes are doubled to escape them inside the literal. For example, O'Neil becomes
        // 'O''Neil'. A null defaultValue gives an empty literal ''.
        return new DatabaseScript(string.Format("UPDATE [{0}] SET [{1}]='{2}' WHERE [{1}] IS NULL", tableName, columnName, defaultValue?.Replace("'", "''")), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to create a stored procedure in the provider's language (TSQL for SqlServer)
    /// </summary>
    /// <param name="storedProcedureName">The stored procedure name</param>
    /// <param name="codeBlock">The code block that will be included in the stored procedure</param>
    /// <param name="parameters"> The stored procedure parameters</param>
    /// <returns>The script to create the stored procedure</returns>
    public DatabaseScript CreateStoredProcedureScript(string storedProcedureName, string codeBlock, params DbParameter[] parameters)
    {
        var sb = new StringBuilder();
        sb.AppendFormat("CREATE PROCEDURE [dbo].[{0}]", storedProcedureName).AppendLine();
        // OUTPUT takes priority, so an output parameter never gets a default. Otherwise "=default"
        // is added only when a default is set, for example "\t@id int=0".
        sb.AppendLine(string.Join(",\n", parameters.Select(p => string.Format("\t@{0} {1}{2}", p.Name, p.SqlDataTypeAndSize, p.IsOutput ? " OUTPUT" : !p.DefaultValue.IsNullOrEmpty() ? "=" + p.DefaultValue : string.Empty))));
        sb.AppendLine("AS");
        // The code block runs inside a single transaction that the procedure opens and commits.
        sb.AppendLine("\tBEGIN TRANSACTION");
        sb.AppendLine(codeBlock);
        sb.AppendLine("\tCOMMIT TRANSACTION");
        return new DatabaseScript(sb.ToString(), this.DatabaseConnection);
    }

    /// <summary>
    /// Creates a database script to drop a stored procedure in the provider's language (TSQL for SqlServer)
    /// </summary>
    /// <param name="storedProcedureName">The stored procedure name to drop</param>
    /// <returns>The script to drop the stored procedure</returns>
    public DatabaseScript DropStoredProcedureScript(string storedProcedureName)
    {
        // The procedure is only dropped if it exists as a type P or PC object, so running this
        // script again does not fail.
        return new DatabaseScript(string.Format("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID (N'[dbo].[{0}]') AND type in (N'P', N'PC')) DROP PROCEDURE [dbo].[{0}]", storedProcedureName), this.DatabaseConnection);
    }
}
