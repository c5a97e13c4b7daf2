using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Creates the tables of the data file that are missing, from the column lists made for them.
    /// </summary>
    public static class DbSchema
    {
        public static void CreateMissingTables()
        {
            var tables = new Dictionary<string, List<TableColumn>>
            {
                ["dict"] = new DictField().Fields,
                ["print_job"] = new PrintJobField().Fields,
                ["print_options"] = new PrintOptionsField().Fields,
            };
            using (var connection = new SQLiteConnection(CommonFileds.DB_PATH))
            {
                connection.Open();
                foreach (var table in tables)
                {
                    // id is the identity key that the entities mark.
                    var columns = table.Value.Select(c => c.ColumnName + " " + c.ColumnType
                        + (c.ColumnName == "id" ? " PRIMARY KEY AUTOINCREMENT" : "")
                        + (c.ColumnDefault != null ? " DEFAULT " + c.ColumnDefault : ""));
                    using (var command = new SQLiteCommand($"CREATE TABLE IF NOT EXISTS {table.Key} ({string.Join(", ", columns)})", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
