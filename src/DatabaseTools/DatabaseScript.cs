namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// A script and the database connection it runs on
/// </summary>
public class DatabaseScript
{
    /// <summary>
    /// Gets the script text
    /// </summary>
    public string Script { get; private set; }

    /// <summary>
    /// Gets the database connection the script runs on
    /// </summary>
    public DatabaseConnection DatabaseConnection { get; private set; }

    public DatabaseScript(string script, DatabaseConnection databaseConnection)
    {
        Script = script;
        DatabaseConnection = databaseConnection;
    }
}
