namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// The enumeration of existing database types that have code generation
/// </summary>
public enum DatabaseTypes
{
    /// <summary>
    /// Null is the default enum value. The scripter cannot generate a table script for it.
    /// </summary>
    Null,
    SqlServer2008Serge,
    SqlServer2008,
    SqlAzure
}
