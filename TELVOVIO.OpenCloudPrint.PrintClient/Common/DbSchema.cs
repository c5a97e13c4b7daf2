using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Creates the tables of the data file that are missing, from the column lists made for them.
    /// A new dict table gets the rows that Settings reads and updates, with the code's own initial
    /// values; an existing table keeps its rows.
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
            bool dictCreated;
            using (var connection = new SQLiteConnection(CommonFileds.DB_PATH))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", connection))
                {
                    command.Parameters.AddWithValue("@name", "dict");
                    dictCreated = (long)command.ExecuteScalar() == 0;
                }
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
            if (dictCreated)
            {
                // port: FleckWebSocketService's fallback; log, queueSize, pausePrint: the Settings
                // designer's values; isUseCatch: comboCatch's first item; autoStartup: nothing
                // registers auto-start at install.
                new DictManager().Insert(new List<DictEntity>
                {
                    new DictEntity("port", "9113", "服务端口"),
                    new DictEntity("log", "7", "日志保留天数"),
                    new DictEntity("isUseCatch", "1", "使用缓存"),
                    new DictEntity(GlobalConstants.QueueSize, "500", "队列大小"),
                    new DictEntity(GlobalConstants.PausePrint, "false", "打印失败时暂停"),
                    new DictEntity(GlobalConstants.AutoStartup, "false", "开机自动启动"),
                });
            }
        }
    }
}
