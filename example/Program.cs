using jalneLin.Filing.CommonLayer.Core.DatabaseTools;
using jalneLin.Filing.CommonLayer.Core.Utility;

// Scripts the database named in the ConnectionString setting and one table, then prints them.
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
