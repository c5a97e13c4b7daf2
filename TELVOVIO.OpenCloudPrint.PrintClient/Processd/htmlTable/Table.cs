/*
 * Holds a table parsed from HTML as plain strings and style maps. For each of thead, tbody and
 * tfoot it keeps row style maps, cell style maps and rows of cell text.
 * TableToDraw.procssHtmlTable fills these; a section missing from the HTML leaves its three lists
 * null.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable
{

    class Table
    {
        private Dictionary<string, string> tableStyes;

        /// <summary>
        /// Read from the section's first row only: at most one map, holding the first "height"
        /// declaration found there, or an empty list when there is none.
        /// </summary>
        private List<Dictionary<string, string>> theadTrStyles;

        /// <summary>
        /// One map per cell of the section's first row, in cell order, with its style properties
        /// plus any colspan or rowspan values.
        /// </summary>
        private List<Dictionary<string, string>> theadStyles;

        /// <summary>
        /// Text of every cell in the section, as one inner list per row.
        /// </summary>
        private List<List<string>> theadRows;

        private List<Dictionary<string, string>> tbodyTrStyles;

        private List<Dictionary<string, string>> tbodyStyles;

        private List<List<string>> tbodyRows;

        private List<Dictionary<string, string>> tfootTrStyles;

        private List<Dictionary<string, string>> tfootStyles;

        private List<List<string>> tfootRows;



        public Dictionary<string, string> TableStyes
        {
            get => tableStyes;

            set => tableStyes = value;
        }

        public List<Dictionary<string, string>> TheadTrStyles
        {
            get => theadTrStyles;

            set => theadTrStyles = value;
        }

        public List<Dictionary<string, string>> TheadStyles
        {
            get => theadStyles;

            set => theadStyles = value;
        }

        public List<List<string>> TheadRows
        {
            get => theadRows;

            set => theadRows = value;
        }

        public List<Dictionary<string, string>> TbodyTrStyles
        {
            get => tbodyTrStyles;

            set => tbodyTrStyles = value;
        }

        public List<Dictionary<string, string>> TbodyStyles
        {
            get => tbodyStyles;

            set => tbodyStyles = value;
        }

        public List<List<string>> TbodyRows
        {
            get => tbodyRows;

            set => tbodyRows = value;
        }

        public List<Dictionary<string, string>> TfootTrStyles
        {
            get => tfootTrStyles;

            set => tfootTrStyles = value;
        }

        public List<Dictionary<string, string>> TfootStyles
        {
            get => tfootStyles;

            set => tfootStyles = value;
        }

        public List<List<string>> TfootRows
        {
            get => tfootRows;

            set => tfootRows = value;
        }
    }
}
