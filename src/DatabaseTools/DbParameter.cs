namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// The model of a database parameter
/// </summary>
public class DbParameter
{
    /// <summary>
    /// Name is written after "@" in the procedure header, and SqlDataTypeAndSize is written as it
    /// stands.
    /// </summary>
    public string? Name { get; set; }
    public string? SqlDataTypeAndSize { get; set; }
    public bool IsOutput { get; set; }
    public string? DefaultValue { get; set; }
}
