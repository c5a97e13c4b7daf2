/*
 * A serializable table cell holding its text Value, its Colspan and Rowspan counts, and separate
 * dictionaries for style properties and other attributes.
 */
using System;
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity
{
    [Serializable]
    internal class Td
    {
        private int colspan;

        private int rowspan;

        private string value;

        private Dictionary<string, string> styles;

        private Dictionary<string, string> attributes;

        /// <summary>
        /// Spans default to 0 and both dictionaries to null until whoever builds the cell sets
        /// them.
        /// </summary>
        public int Colspan { get => colspan; set => colspan = value; }

        public int Rowspan { get => rowspan; set => rowspan = value; }

        public string Value { get => value; set => this.value = value; }

        public Dictionary<string, string> Styles { get => styles; set => styles = value; }

        public Dictionary<string, string> Attributes { get => attributes; set => attributes = value; }
    }
}
