/*
 * One table section: a style dictionary for the section and its list of Tr rows, both null until
 * assigned.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity
{
    internal class Thbf
    {
        private Dictionary<string, string> styles;

        private List<Tr> rows;

        public Dictionary<string, string> Styles { get => styles; set => styles = value; }

        internal List<Tr> Rows { get => rows; set => rows = value; }
    }
}
