/*
 * One table row: a style dictionary, the list of Td cells it holds and an integer LineH; the style
 * map and cell list stay null until assigned.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity
{
    internal class Tr
    {
        private Dictionary<string, string> styles;

        private List<Td> cols;

        private int lineH;

        public Dictionary<string, string> Styles { get => styles; set => styles = value; }

        public int LineH { get => lineH; set => lineH = value; }

        internal List<Td> Cols { get => cols; set => cols = value; }
    }
}
