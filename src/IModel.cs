namespace jalneLin.Filing.CommonLayer.Core;

/// <summary>
/// The interface for a base model
/// </summary>
public interface IModel
{
    /// <summary>
    /// Gets the value of a property
    /// </summary>
    object GetValue(string fieldName);

    /// <summary>
    /// Gets a string with the properties formatted for a card
    /// </summary>
    string ToCardString();

    /// <summary>
    /// Gets a string with the properties formatted for a row
    /// </summary>
    string ToRowString();
}
