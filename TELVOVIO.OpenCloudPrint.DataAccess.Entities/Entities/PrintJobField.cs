/*
 * Lists the print_job table's nine columns as name and type text, in the same order as the
 * properties of PrintJobEntity, from id through note. None of them carries a default, so
 * ColumnDefault stays null for each one.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities
{
    public class PrintJobField
    {
        public List<TableColumn> Fields = new List<TableColumn>();

        public PrintJobField()
        {
            var id1 = new TableColumn
            {
                ColumnName = "id",
                ColumnType = "INTEGER"
            };
            Fields.Add(id1);

            // job_id and print_name are declared VARCHAR with no length, unlike note.
            var job_id1 = new TableColumn
            {
                ColumnName = "job_id",
                ColumnType = "VARCHAR"
            };
            Fields.Add(job_id1);

            // status, num and version use INT, while id alone uses INTEGER.
            var status1 = new TableColumn
            {
                ColumnName = "status",
                ColumnType = "INT"
            };
            Fields.Add(status1);

            var print_name1 = new TableColumn
            {
                ColumnName = "print_name",
                ColumnType = "VARCHAR"
            };
            Fields.Add(print_name1);

            var num1 = new TableColumn
            {
                ColumnName = "num",
                ColumnType = "INT"
            };
            Fields.Add(num1);

            // Both timestamps use DATETIME, in line with the nullable DateTime properties on
            // PrintJobEntity.
            var create_time1 = new TableColumn
            {
                ColumnName = "create_time",
                ColumnType = "DATETIME"
            };
            Fields.Add(create_time1);

            var update_time1 = new TableColumn
            {
                ColumnName = "update_time",
                ColumnType = "DATETIME"
            };
            Fields.Add(update_time1);

            var version1 = new TableColumn
            {
                ColumnName = "version",
                ColumnType = "INT"
            };
            Fields.Add(version1);

            // note is the only text column here given a length, at 100.
            var note1 = new TableColumn
            {
                ColumnName = "note",
                ColumnType = "VARCHAR (100)"
            };
            Fields.Add(note1);
        }
    }
}
