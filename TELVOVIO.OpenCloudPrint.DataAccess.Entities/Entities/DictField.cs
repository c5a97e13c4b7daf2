/*
 * Lists the dict table's columns as name and type text in a fixed order: id, name, value, note,
 * with no defaults set.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities
{
    public class DictField
    {
        /// <summary>
        /// Each instance builds its own list, so changes to one do not affect another.
        /// </summary>
        public List<TableColumn> Fields = new List<TableColumn>();

        public DictField()
        {
            var id1 = new TableColumn
            {
                ColumnName = "id",
                ColumnType = "INTEGER"
            };
            Fields.Add(id1);

            var name1 = new TableColumn
            {
                ColumnName = "name",
                ColumnType = "VARCHAR (100)"
            };
            Fields.Add(name1);
            var value = new TableColumn
            {
                ColumnName = "value",
                ColumnType = "VARCHAR (100)"
            };
            Fields.Add(value);
            // The note column is declared much wider than name and value, which take VARCHAR
            // (100).
            var note = new TableColumn
            {
                ColumnName = "note",
                ColumnType = "VARCHAR (100000)"
            };
            Fields.Add(note);
        }
    }
}
