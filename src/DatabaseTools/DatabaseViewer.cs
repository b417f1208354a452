/*
 * Reads SQL Server catalog metadata through the held DatabaseConnection: database names, column
 * details mapped into DbColumn, stored procedures that depend on a table, and table row counts.
 * Each method opens its own SqlConnection and disposes it when done. The iterator methods yield
 * rows lazily, so no query runs until the caller starts enumerating, and the connection stays open
 * until the enumeration finishes or is disposed. HasData builds on GetRowCount.
 */
using System.Data.SqlClient;

namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

public class DatabaseViewer
{
    public DatabaseConnection DatabaseConnection { get; set; }

    public DatabaseViewer(DatabaseConnection databaseConnection)
    {
        DatabaseConnection = databaseConnection;
    }

    /// <summary>
    /// Lists every name in sys.databases. Unlike the other queries here, the connection string is
    /// built with a null database name and false as the second argument.
    /// </summary>
    public IEnumerable<string> GetDatabaseNames()
    {
        using (var connection = new SqlConnection(this.DatabaseConnection.GetConnectionString(null, false)))
        {
            connection.Open();

            var cmd = new SqlCommand("SELECT sys.databases.name AS name FROM sys.databases", connection);

            var dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                yield return dataReader["name"].ToString();
            }
        }
    }

    /// <summary>
    /// Yields one DbColumn per column of each user table, ordered by table name and then column id.
    /// The foreign key and primary key joins are outer joins, so a column without a foreign key
    /// still appears. isPK is 1 only when the column is part of the table's primary key index.
    /// </summary>
    public IEnumerable<DbColumn> GetDbColumnsFor(string? databaseName = null)
    {
        using (var connection = new SqlConnection(this.DatabaseConnection.GetConnectionString(databaseName)))
        {
            connection.Open();

            var cmd = new SqlCommand("SELECT sys.tables.name AS tableName, sys.columns.name AS columnName, sys.columns.is_identity, sys.columns.is_nullable, sys.types.name AS typeName, sys.columns.max_length, sys.columns.precision, sys.columns.scale, fkTable.name AS fkTableName, fkColumn.name AS fkColumnName, CASE WHEN sys.index_columns.column_id IS NULL THEN 0 ELSE 1 END AS isPK FROM sys.columns JOIN sys.tables ON sys.columns.object_id = sys.tables.object_id JOIN sys.types ON sys.columns.system_type_id = sys.types.system_type_id LEFT OUTER JOIN sys.foreign_key_columns ON sys.tables.object_id = sys.foreign_key_columns.parent_object_id AND sys.columns.column_id = sys.foreign_key_columns.parent_column_id LEFT OUTER JOIN sys.tables AS fkTable ON sys.foreign_key_columns.referenced_object_id = fkTable.object_id LEFT OUTER JOIN sys.columns AS fkColumn ON sys.foreign_key_columns.referenced_column_id = fkColumn.column_id AND sys.foreign_key_columns.referenced_object_id = fkColumn.object_id LEFT OUTER JOIN sys.key_constraints ON sys.tables.object_id = sys.key_constraints.parent_object_id AND sys.key_constraints.type = 'PK' LEFT OUTER JOIN sys.index_columns ON sys.key_constraints.parent_object_id = sys.index_columns.object_id AND sys.key_constraints.unique_index_id = sys.index_columns.index_id AND sys.columns.column_id = sys.index_columns.column_id ORDER BY sys.tables.name, sys.columns.column_id", connection);

            var dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                // Every value is parsed from its string form. The bit columns is_identity and
                // is_nullable print as "True" or "False", which bool.Parse accepts. max_length
                // counts bytes, not characters.
                yield return new DbColumn
                                 {
                                     TableName = dataReader["tableName"].ToString(),
                                     ColumnName = dataReader["columnName"].ToString(),
                                     IsPK = int.Parse(dataReader["isPK"].ToString()) == 1,
                                     IsIdentity = bool.Parse(dataReader["is_identity"].ToString()),
                                     IsNullable = bool.Parse(dataReader["is_nullable"].ToString()),
                                     SqlDataType = dataReader["typeName"].ToString(),
                                     Length = int.Parse(dataReader["max_length"].ToString()),
                                     Precision = int.Parse(dataReader["precision"].ToString()),
                                     Scale = int.Parse(dataReader["scale"].ToString()),
                                     FKTableName = dataReader["fkTableName"] != DBNull.Value ? dataReader["fkTableName"].ToString() : null,
                                     FKTablePKName = dataReader["fkColumnName"] != DBNull.Value ? dataReader["fkColumnName"].ToString() : null,
                                 };
            }
        }
    }

    public IEnumerable<string> GetStoredProceduresNamesFor(string tableName, string? databaseName = null)
    {
        // Because this is an iterator, this null check, like the query, runs only when enumeration
        // begins, not when the method is called.
        if (tableName == null) throw new ArgumentNullException("tableName");

        using (var connection = new SqlConnection(this.DatabaseConnection.GetConnectionString(databaseName)))
        {
            connection.Open();

            // Only procedures that depend on the named table, through sys.sql_expression_dependencies,
            // are returned.
            var cmd = new SqlCommand("SELECT DISTINCT sys.procedures.name FROM sys.procedures JOIN sys.sql_expression_dependencies ON sys.procedures.object_id = sys.sql_expression_dependencies.referencing_id JOIN sys.tables ON sys.sql_expression_dependencies.referenced_id = sys.tables.object_id WHERE sys.tables.name = @tableName", connection);
            // The table name is bound as a parameter rather than joined into the SQL text.
            cmd.Parameters.AddWithValue("@tableName", tableName);
            var dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                yield return dataReader["name"].ToString();
            }
        }
    }

    public int GetRowCount(string tableName, string? databaseName = null)
    {
        if (tableName == null) throw new ArgumentNullException("tableName");

        using (var connection = new SqlConnection(this.DatabaseConnection.GetConnectionString(databaseName)))
        {
            connection.Open();

            // A table name cannot be sent as a parameter, so it is bracket-quoted with each ]
            // doubled. For example, a]b becomes [a]]b].
            var cmd = new SqlCommand("SELECT COUNT(*) AS 'RowCount' FROM [" + tableName.Replace("]", "]]") + "]", connection);
            var dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                // Returns the count from the first row. COUNT(*) yields exactly one row, so the -1
                // below is reached only if the reader returns none.
                return int.Parse(dataReader["RowCount"].ToString());
            }
        }
        return -1;
    }

    public bool HasData(string tableName, string? databaseName = null)
    {
        // Both a count of 0 and the -1 fallback give false.
        return this.GetRowCount(tableName, databaseName) > 0;
    }
}
