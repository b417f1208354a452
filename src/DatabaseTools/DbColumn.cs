namespace jalneLin.Filing.CommonLayer.Core.DatabaseTools;

/// <summary>
/// The model used for database columns
/// </summary>
public class DbColumn
{
    /// <summary>
    /// The name of the table where the column belongs
    /// </summary>
    public string? TableName { get; set; }

    /// <summary>
    /// The name of the column
    /// </summary>
    public string? ColumnName { get; set; }

    /// <summary>
    /// Determines if the column is the table primary key
    /// </summary>
    public bool IsPK { get; set; }

    /// <summary>
    /// Determines if the column is an identity type
    /// </summary>
    public bool IsIdentity { get; set; }

    /// <summary>
    /// Determines if the column is nullable
    /// </summary>
    public bool IsNullable { get; set; }

    /// <summary>
    /// Gets the data type as defined by the database for this column
    /// </summary>
    public string? SqlDataType { get; set; }

    /// <summary>
    /// Gets the length (in bytes) of the data type (only for types max_lenght > 0) for this column
    /// </summary>
    public int Length { get; set; }

    /// <summary>
    /// Gets the precision (only for numeric and decimal types) for this column
    /// </summary>
    public int Precision { get; set; }

    /// <summary>
    /// Gets the scale (only for numeric and decimal types) for this column
    /// </summary>
    public int Scale { get; set; }

    /// <summary>
    /// Gets the name of the table that relates with this column (foreign key)
    /// </summary>
    public string? FKTableName { get; set; }

    /// <summary>
    /// Gets the name of the column of the table that relates with this column
    /// </summary>
    public string? FKTablePKName { get; set; }

    /// <summary>
    /// Gets the c# equivalent data type for the SQL database type
    /// </summary>
    public string? DataType
    {
        // Type names are matched exactly and are case-sensitive. Unknown types fall back to
        // "string".
        get
        {
            switch (this.SqlDataType)
            {
                case "bit": return "bool";
                case "smallint": return "short";
                case "int": return "int";
                case "bigint": return "long";
                case "float": return "double";
                case "decimal": return "decimal";
                case "datetime": return "DateTime";
                case "uniqueidentifier": return "Guid";
                case "varchar": return "string";
                case "text": return "string";
                case "timestamp": return "Binary";
            }

            return "string";
        }
    }

    /// <summary>
    /// Gets the SQL data type and size (ex.: varchar(20))
    /// </summary>
    public string? SqlDataTypeAndSize
    {
        get
        {
            // Throws if SqlDataType is null. Note that the other checks here ignore case, unlike
            // DataType.
            if (this.SqlDataType!.ToLower() == "varchar")
            {
                // Length is the value read from max_length, for example varchar(20).
                return string.Format("{0}({1})", this.SqlDataType, this.Length);
            }
            else if (this.SqlDataType.ToLower() == "decimal")
            {
                // Written as decimal(precision,scale), for example decimal(18,2).
                return string.Format("{0}({1},{2})", this.SqlDataType, this.Precision, this.Scale);
            }
            return this.SqlDataType;
        }
    }

    /// <summary>
    /// Gets the SQL data type, size, nullable identity (ex.: int, NOT NULL)
    /// </summary>
    public string? SqlDataTypeSizeAndNullable
    {
        get
        {
            return this.SqlDataTypeAndSize + (this.IsNullable ? " NULL" : " NOT NULL");
        }
    }

    /// <summary>
    /// Gets the SQL data type, size, nullable and identity (ex.: int, NOT NULL, IDENTITY)
    /// </summary>
    public string? SqlDataTypeSizeAndConstraints
    {
        get
        {
            // IDENTITY is added with no seed or increment, for example "int NOT NULL IDENTITY".
            return this.SqlDataTypeSizeAndNullable + (this.IsIdentity ? " IDENTITY" : string.Empty);
        }
    }

    /// <summary>
    /// Gets the SQL data type default value converted to string
    /// </summary>
    public string? SqlDataTypeDefaultValue
    {
        get
        {
            switch (this.SqlDataType)
            {
                case "bit": return "false";
                case "smallint": return "0";
                case "int": return "0";
                case "bigint": return "0";
                case "float": return "0";
                case "decimal": return "0";
                // Today's date, formatted with the current culture, so the text depends on the
                // machine's settings.
                case "datetime": return DateTime.Today.ToString();
                case "uniqueidentifier": return Guid.Empty.ToString();
                case "varchar": return string.Empty;
                case "text": return string.Empty;
            }
            // Types not listed here, timestamp among them, have no default and return null.
            return null;
        }
    }
}
