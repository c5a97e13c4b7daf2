/*
 * Lists the print_options table's columns as name, type and default text. The id comes first and
 * PrinterName is STRING; every integer option after it defaults to 0 except WaterOpacity, which
 * defaults to 100, and TimeStamp is DATETIME with no default. Each call to the constructor yields
 * a new list in this same order.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities.Entities
{
    public class PrintOptionsField
    {
        public List<TableColumn> Fields = new List<TableColumn>();

        /// <summary>
        /// Defaults are stored as strings, so "0" and "100" are text, not numbers.
        /// </summary>
        public PrintOptionsField()
        {
            var id1 = new TableColumn
            {
                ColumnName = "id",
                ColumnType = "INTEGER"
            };
            Fields.Add(id1);

            // PrinterName has no default, so its ColumnDefault stays null.
            var printerName1 = new TableColumn
            {
                ColumnName = "PrinterName",
                ColumnType = "STRING"
            };
            Fields.Add(printerName1);

            // Integer options from OffsetLeft through ScalePercent all default to "0".
            var offsetLeft1 = new TableColumn
            {
                ColumnName = "OffsetLeft",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(offsetLeft1);

            var offsetTop1 = new TableColumn
            {
                ColumnName = "OffsetTop",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(offsetTop1);

            var rotateAngle1 = new TableColumn
            {
                ColumnName = "RotateAngle",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(rotateAngle1);

            // LogoTop is written on one line but has the same shape as the columns around it.
            var logoTop1 = new TableColumn { ColumnName = "LogoTop", ColumnType = "INTEGER", ColumnDefault = "0" };
            Fields.Add(logoTop1);

            var logoBottom1 = new TableColumn
            {
                ColumnName = "LogoBottom",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(logoBottom1);

            var logoGray1 = new TableColumn { ColumnName = "LogoGray", ColumnType = "INTEGER", ColumnDefault = "0" };
            Fields.Add(logoGray1);

            var disableAutoPaperSize1 = new TableColumn
            {
                ColumnName = "DisableAutoPaperSize",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(disableAutoPaperSize1);

            var isScale1 = new TableColumn { ColumnName = "IsScale", ColumnType = "INTEGER", ColumnDefault = "0" };
            Fields.Add(isScale1);

            var scalePercent1 = new TableColumn
            {
                ColumnName = "ScalePercent",
                ColumnType = "INTEGER",
                ColumnDefault = "0"
            };
            Fields.Add(scalePercent1);

            // WaterOpacity is the only column defaulting to "100" rather than "0".
            var waterOpacity1 = new TableColumn
            {
                ColumnName = "WaterOpacity",
                ColumnType = "INTEGER",
                ColumnDefault = "100"
            };
            Fields.Add(waterOpacity1);

            // TimeStamp, like id and PrinterName, has no default.
            var timeStamp1 = new TableColumn { ColumnName = "TimeStamp", ColumnType = "DATETIME" };
            Fields.Add(timeStamp1);
        }
    }
}
