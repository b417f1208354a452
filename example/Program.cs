using jalneLin.Filing.CommonLayer.Core.DatabaseTools;
using jalneLin.Filing.CommonLayer.Core.Utility;

// Scripts the database named in the ConnectionString setting and one table, runs the scripts on
// that server, then prints them, any errors and the columns read back.
var connection = new DatabaseConnection(Config.Instance.GetAppSetting("ConnectionString"), DatabaseTypes.SqlServer2008);
var scripter = new DatabaseScripter(connection);

var scripts = new[]
{
    scripter.CreateDatabaseScript(),
    scripter.UseDatabaseScript(),
    scripter.CreateTableScript("Product",
        new DbColumn { ColumnName = "Id", SqlDataType = "int", IsPK = true, IsIdentity = true },
        new DbColumn { ColumnName = "Name", SqlDataType = "varchar", Length = 50 },
        new DbColumn { ColumnName = "Price", SqlDataType = "decimal", Precision = 18, Scale = 2, IsNullable = true })
};

Console.WriteLine(scripts.GetFullScript());
Console.WriteLine();

foreach (var error in scripts.Execute())
{
    Console.WriteLine("Error: " + error.Item2.Message);
}

foreach (var column in new DatabaseViewer(connection).GetDbColumnsFor())
{
    Console.WriteLine($"{column.TableName}.{column.ColumnName} {column.SqlDataTypeSizeAndConstraints}{(column.IsPK ? " PK" : string.Empty)}");
}
