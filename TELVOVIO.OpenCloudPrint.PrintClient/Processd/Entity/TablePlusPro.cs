/*
 * Pairs a TablePlus with Top, Left, Height and Width values, a ShowHeader string, a CellMode
 * defaulting to "compress-wrap", and an initially empty list of JSON tokens for items below the
 * table.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity
{
    internal class TablePlusPro
    {
        public TablePlus Table { get; set; }

        public string ShowHeader { get; set; }

        public float Top { get; set; }
        public float Left { get; set; }

        public float Height { get; set; }
        public float Width { get; set; }

        public string CellMode { get; set; }="compress-wrap";

        public List<JToken> ItemBelowTable { get; set; } = new List<JToken>();

    }
}
