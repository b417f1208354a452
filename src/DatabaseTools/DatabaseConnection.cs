using System.Data.SqlClient;

namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// A connection string and the type of database it connects to
/// </summary>
public class DatabaseConnection
{
    private readonly string _connectionString;

    /// <summary>
    /// Gets the type of the database
    /// </summary>
    public DatabaseTypes DatabaseType { get; private set; }

    /// <summary>
    /// Gets the database name (the Initial Catalog of the connection string)
    /// </summary>
    public string DatabaseName
    {
        get { return new SqlConnectionStringBuilder(_connectionString).InitialCatalog; }
    }

    public DatabaseConnection(string connectionString, DatabaseTypes databaseType)
    {
        _connectionString = connectionString;
        DatabaseType = databaseType;
    }

    /// <summary>
    /// Gets the connection string on master when useMaster, else on the database named or on DatabaseName
    /// </summary>
    public string GetConnectionString(string? databaseName = null, bool useMaster = false)
    {
        var builder = new SqlConnectionStringBuilder(_connectionString)
        {
            InitialCatalog = useMaster ? "master" : databaseName ?? DatabaseName
        };
        return builder.ConnectionString;
    }
}
