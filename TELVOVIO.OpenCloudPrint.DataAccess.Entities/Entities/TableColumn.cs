/*
 * Holds one column's name, SQL type text and optional default text.
 */
namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities
{
    public class TableColumn
    {
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }

        public string ColumnDefault { get; set; }
    }
}
