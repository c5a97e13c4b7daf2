/*
 * Holds one printable table: its HTML with Border, FixFlag, Type and page settings, its thead,
 * tbody and tfoot as Thbf sections of Tr rows, a separate BaseTr, overall Height and Width, a
 * style map and a per-page list of printed strings. It only stores values; it does no paging or
 * rendering itself.
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.Entity
{
    internal class TablePlus
    {
        public string Border { get; set; } = "1";

        public int FixFlag { get; set; } = 1;
        //表格数据是拼装的html,需要客户端进行渲染
        public string Html { get; set; } = "";

        public string Type { get; set; } = "";


        public int PageCount { get; set; } = 1;//固定行

        /// <summary>
        /// The section, row and style fields and PrintedData start null, so they must be assigned
        /// before use; none is created here.
        /// </summary>
        private Thbf thead;

        private Thbf tbody;

        private Thbf tfoot;

        private float height;

        private float width;

        private Dictionary<string, string> styles;

        private Tr baseTr;

        private bool isNext;

        //记录每页的打印内容
        public List<List<string>> PrintedData;


        public Dictionary<string, string> Styles { get => styles; set => styles = value; }

        internal Thbf Thead { get => thead; set => thead = value; }

        internal Thbf Tbody { get => tbody; set => tbody = value; }

        internal Thbf Tfoot { get => tfoot; set => tfoot = value; }

        internal Tr BaseTr { get => baseTr; set => baseTr = value; }

        public bool IsNext { get; set; } = false;

        public float Height { get => height; set => height = value; }

        public float Width { get => width; set => width = value; }

        public int PageFilter { get => pageFilter; set => pageFilter = value; }
        private int pageFilter = 1;//分页过滤，需要忽略的行数
    };
}
