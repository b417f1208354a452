using System.Data.SqlClient;

namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// The helper class for the DatabaseScript enumerable
/// </summary>
public static class DatabaseScriptHelper
{
    /// <summary>
    /// Gets the scripts in a sinlge script separated by new line and GO
    /// </summary>
    /// <returns>The fullscript</returns>
    public static string GetFullScript(this IEnumerable<DatabaseScript> source)
    {
        // GO goes between scripts and not after the last one. An empty source gives an empty
        // string.
        return string.Join(Environment.NewLine + "GO" + Environment.NewLine, source.Select(s => s.Script));
    }

    /// <summary>
    /// Executes the enumerable of database scripts
    /// </summary>
    /// <param name="source">The database script enumerable</param>
    /// <returns>The list of exceptions</returns>
    public static IEnumerable<Tuple<string, Exception>> Execute(this IEnumerable<DatabaseScript> source)
    {
        var exceptions = new List<Tuple<string, Exception>>();
        // Scripts are grouped by connection string, so each group shares one open connection. The
        // scripts in a group run in source order.
        foreach (var connection in source.GroupBy(s => s.DatabaseConnection.GetConnectionString(null, true)))
        {
            using (var cnn = new SqlConnection(connection.Key))
            {
                cnn.Open();
            
                using (var cmd = new SqlCommand())
                {
                    foreach (var script in connection)
                    {
                        cmd.CommandText = script.Script;
                        cmd.Connection = cnn;
                        try
                        {
                            // A failing script does not stop the scripts after it. Its text and
                            // exception are collected instead.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            exceptions.Add(Tuple.Create(cmd.CommandText, ex));
                        }
                    }
                }
            }
        }
        // An empty list means every script ran without throwing. Opening a connection is not
        // inside the try, so a failure there is thrown to the caller.
        return exceptions;
    }
}
