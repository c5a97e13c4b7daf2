/*
 * Splits a parsed table's body rows into pages and draws one page at a time onto a Graphics as a
 * ruled grid holding cell text or code images. getTablePages fits the first page below a title and
 * the header rows and fills later pages to the full height. pintTableData then draws header, page
 * rows and footer as the page flag selects, each section through drawVLine for column lines and
 * drawLineAndData for cells and row lines. Row height comes from a section's first row style, else
 * 25. The pen and StringFormat fields are shared by every drawing call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable
{
    class PrintTable
    {
        /// <summary>
        /// LineAlignment is set once to Center and setFmt changes only Alignment and FormatFlags,
        /// so an alignment set for one cell stays in force for later cells and later calls.
        /// </summary>
        StringFormat fmt;
        Pen pen;
        TableToDraw tableToDraw;
        public PrintTable()
        {
            tableToDraw = new TableToDraw();
            fmt = new StringFormat();
            fmt.LineAlignment = StringAlignment.Center;
            pen = new Pen(System.Drawing.Color.Black);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
        }

        /// <summary>
        /// Parses a style value: "30px" gives 30 and "40" gives 40, while "50%" gives the fraction
        /// 0.5 rather than a size; a missing key gives 0, and a non-numeric value throws.
        /// </summary>
        private float getTrHight(Dictionary<string, string> styles, string fieldName)
        {
            float height = 0;
            if (styles.ContainsKey(fieldName))
            {
                string trStyleTrHeight = styles[fieldName].Trim();
                if (trStyleTrHeight.Contains("px"))
                {
                    height = Convert.ToSingle(trStyleTrHeight.Replace("px", ""));
                }
                else if (trStyleTrHeight.Contains("%"))
                {
                    double bf = Convert.ToDouble(trStyleTrHeight.Replace("%", "")) * 0.01;
                    height = (float)bf;
                }
                else
                {
                    height = Convert.ToInt32(trStyleTrHeight);
                }
            }
            return height;
        }

        /// <summary>
        /// 获取表格每页的数据，进行分页
        /// </summary>
        /// <param name="table"></param>
        /// <param name="height"></param>
        /// <param name="titleHeight"></param>
        /// <returns></returns>
        public List<List<List<string>>> getTablePages(Table table, int height, int titleHeight)
        {
            // Returns pages as lists of body rows; only the first row style of thead and tbody
            // sets the row height used for fitting.
            List<Dictionary<string, string>> theadTrStyles = table.TheadTrStyles;
            // 25 is the row height whenever the first row style has no height, or a percentage
            // one, which has no size to be taken of.
            int theadTrHeight = 25;
            if (theadTrStyles != null && theadTrStyles.Count > 0 && theadTrStyles[0].ContainsKey("height") && !theadTrStyles[0]["height"].Contains("%"))
            {

                theadTrHeight = (int)getTrHight(theadTrStyles[0], "height");
            }

            List<Dictionary<string, string>> tbodyTrStyles = table.TbodyTrStyles;
            int tbodyTrHeight = 25;
            if (tbodyTrStyles != null && tbodyTrStyles.Count > 0 && tbodyTrStyles[0].ContainsKey("height") && !tbodyTrStyles[0]["height"].Contains("%"))
            {

                tbodyTrHeight = (int)getTrHight(tbodyTrStyles[0], "height");
            }
            // RemoveRange below takes the first-page rows out of the list returned by TbodyRows.
            List<List<string>> tbodyRows = table.TbodyRows;
            //分页时存储其余所有数据
            List<List<List<string>>> residue = new List<List<List<string>>>();
            // With no body rows, the single page holds the header rows instead, which is null if
            // the table has none.
            if (tbodyRows == null || tbodyRows.Count == 0)
            {
                List<List<string>> rows = table.TheadRows;
                residue.Add(rows);
                return residue;
            }
            else
            {
                //可分页总处的总行数
                int canPingNum = (height - titleHeight - theadTrHeight * (table.TheadRows == null ? 1 : table.TheadRows.Count)) / tbodyTrHeight;
                // Example: height 500, title 50, one header row of 25, row 25 gives
                // (500 - 50 - 25) / 25 = 17 rows on the first page.
                residue.Add(tbodyRows.Take(canPingNum).ToList());
                // When every row fits on the first page, the list is emptied and no later pages
                // are made.
                if (tbodyRows.Count > canPingNum)
                {
                    tbodyRows.RemoveRange(0, canPingNum);
                }
                else
                {
                    tbodyRows.RemoveRange(0, tbodyRows.Count);
                }

                // Later pages get the full height with no room kept for a title or header: height
                // 500 and rows of 25 give 20 rows each.
                int perPingNum = height / tbodyTrHeight;
                int step = perPingNum;
                // step always equals i + perPingNum, so Take then Skip selects rows i to i +
                // perPingNum - 1: 45 remaining rows give pages of 20, 20 and 5.
                for (int i = 0; i < tbodyRows.Count; i += perPingNum)
                {
                    List<List<string>> perRows = new List<List<string>>();
                    perRows = tbodyRows.Take(step).Skip(i).ToList();
                    step += perPingNum;
                    residue.Add(perRows);
                }
                Dictionary<string, string> styles = table.TableStyes;
                // A table whose style has a height is not split: only the first page is returned
                // and the other rows are dropped.
                if (styles != null && styles.ContainsKey("height"))
                {
                    string tableHeight = styles["height"];
                    return residue.Take(1).ToList();
                }
                return residue;
            }

        }


        /// <summary>
        /// Draws one page from (left, top) across width pixels. The header is drawn only for flags
        /// 0 and 2 and the footer only for flags 1 and 2, so any other flag draws the body alone.
        /// </summary>
        public void pintTableData(Graphics g, Table table, int left, int top,
           int width, List<List<string>> perRows, int flag)//flag,0为第一页 1为最后一页 2为中间页
        {

            List<Dictionary<string, string>> theadTrStyles = table.TheadTrStyles;
            int theadTrHeight = 25;
            if (theadTrStyles != null && theadTrStyles.Count > 0 && theadTrStyles[0].ContainsKey("height") && !theadTrStyles[0]["height"].Contains("%"))
            {

                theadTrHeight = (int)getTrHight(theadTrStyles[0], "height");
            }
            List<Dictionary<string, string>> theadStyles = table.TheadStyles;
            List<List<string>> theadRows = table.TheadRows;
            // top moves down by the header block only when the header is drawn, so on a last page
            // the body starts at the given top.
            if (theadRows != null && theadRows != null && theadRows.Count > 0)
            {
                if (flag == 0 || flag == 2)
                {
                    g.DrawLine(pen, left, top, left + width, top);
                    // Column lines are drawn before the cell text so they span the full header
                    // block; header colspan cells add up the body column widths they cover.
                    drawVLine(theadStyles, g, theadRows.Count, top, left, width, theadTrHeight, table.TbodyStyles);
                    drawLineAndData(theadRows, theadStyles, g, top, left, width, theadTrHeight, table.TbodyStyles);
                    top = top + theadTrHeight * theadRows.Count;
                }
            }

            List<Dictionary<string, string>> tbodyTrStyles = table.TbodyTrStyles;
            int tbodyTrHeight = 25;
            if (tbodyTrStyles != null && tbodyTrStyles.Count > 0 && tbodyTrStyles[0].ContainsKey("height") && !tbodyTrStyles[0]["height"].Contains("%"))
            {

                tbodyTrHeight = (int)getTrHight(tbodyTrStyles[0], "height");
            }
            List<Dictionary<string, string>> tbodyStyles = table.TbodyStyles;
            // The body, its top line included, is drawn only when body column styles exist; the
            // same styles give header and footer colspan cells their widths.
            if (tbodyStyles != null && tbodyStyles.Count != 0)
            {
                Dictionary<string, string> styles = table.TableStyes;
                if (styles != null && styles.ContainsKey("height"))
                {
                    string tableHeight = styles["height"];
                    // A fixed table height caps the rows shown: "100px" with rows of 25 gives 4
                    // rows.
                    int tbleHeightTotal = Convert.ToInt32(tableHeight.Replace("px", ""));
                    int tbleHeightTr = tbleHeightTotal / tbodyTrHeight;
                    perRows = perRows.Take(tbleHeightTr).ToList();
                }
                g.DrawLine(pen, left, top, left + width, top);
                drawVLine(tbodyStyles, g, perRows.Count, top, left, width, tbodyTrHeight, null);
                drawLineAndData(perRows, tbodyStyles, g, top, left, width, tbodyTrHeight, null);
            }

            List<Dictionary<string, string>> tfootTrStyles = table.TfootTrStyles;
            int tfootTrHeight = 25;
            if (tfootTrStyles != null && tfootTrStyles.Count > 0 && tfootTrStyles[0].ContainsKey("height") && !tfootTrStyles[0]["height"].Contains("%"))
            {
                tfootTrHeight = (int)getTrHight(tfootTrStyles[0], "height");
            }
            List<Dictionary<string, string>> tfootStyles = table.TfootStyles;
            List<List<string>> tfootRows = table.TfootRows;
            if (tfootRows != null && tfootRows.Count > 0)
            {
                if (flag == 1 || flag == 2)
                {
                    // The footer sits below this page's rows as counted after any height cap,
                    // using the body row height even when the body was not drawn.
                    top = top + tbodyTrHeight * perRows.Count();
                    g.DrawLine(pen, left, top, left + width, top);// 线
                    drawVLine(tfootStyles, g, tfootRows.Count, top, left, width, tfootTrHeight, tbodyStyles);
                    drawLineAndData(tfootRows, tfootStyles, g, top, left, width, tfootTrHeight, tbodyStyles);
                }
            }
        }
        private void drawLineAndData(List<List<string>> rows, List<Dictionary<string, string>> styles,
            Graphics g, int top, int left, int width, int lineHeight, List<Dictionary<string, string>> refer)
        {
            // Cells run left to right with margin advancing by each cell width, and cell j takes
            // its style from styles[j], so a row may not have more cells than there are styles.
            for (int i = 0; i < rows.Count; i++)
            {
                List<string> rs = rows[i];
                int margin = left;
                int num = 0;
                for (int j = 0; j < rs.Count; j++)
                {
                    Dictionary<string, string> dic = styles[j];
                    string str = rs[j];
                    // Font size defaults to 8 points; a value like "10pt" loses its unit and gives
                    // 10.
                    string fontSize = "8";
                    if (dic.ContainsKey("font-size"))
                    {
                        fontSize = dic["font-size"].Replace("pt", "");
                    }
                    // A cell with neither colspan nor width gets width 0, so the next cell starts
                    // at the same x.
                    double size = 0;

                    if (dic.ContainsKey("colspan"))
                    {
                        // The cell covers refer columns num - colspan to num - 1; refer must be
                        // non-null for any style with colspan (the body styles, for header and
                        // footer).
                        int colspan = Convert.ToInt16(dic["colspan"]);
                        // num counts only columns covered by colspan cells; with body widths
                        // 100px, 20% and 50px in a width of 500, colspans 2 then 1 give 200 and
                        // then 50.
                        num += colspan;
                        List<Dictionary<string, string>> ppp = refer.Take(num).Skip(num - colspan).ToList();
                        size = getTotalWidth(ppp, width);
                    }
                    else if (dic.ContainsKey("width"))
                    {
                        string perWidth = dic["width"];
                        if (perWidth.Contains("px"))
                        {
                            size = Convert.ToDouble(perWidth.Replace("px", ""));
                        }
                        else
                        {
                            // Any width without px is read as a percentage of the table width:
                            // "25%" of 400 gives 100.
                            double bl = Convert.ToDouble(perWidth.Replace("%", "")) * 0.01;
                            size = width * bl;
                        }
                    }
                    // Convert.ToInt16 rounds positions and sizes to the nearest whole pixel.
                    Rectangle r = new Rectangle(margin, (int)Convert.ToInt16(top + i * lineHeight), (int)Convert.ToInt16(size), (int)Convert.ToInt16(lineHeight));
                    Font font = new Font("Arial", Convert.ToSingle(fontSize), System.Drawing.FontStyle.Regular);
                    // A cell without text-align keeps the alignment set by an earlier cell,
                    // because setFmt changes the shared field.
                    if (dic.ContainsKey("text-align"))
                    {
                        string alignment = dic["text-align"];
                        setFmt(alignment);
                    }
                    // A cell read as "content,type,WxH" with type qrcode or barcode, for example
                    // "A1,qrcode,60*60", is drawn as a code image 5 px right and 2 px below the
                    // cell corner; other text, commas included, is drawn as text.
                    string[] arr = str.Split(',');
                    if (arr.Length == 3 && (arr[1] == "qrcode" || arr[1] == "barcode"))
                    {
                        string content = arr[0];
                        // An empty content part leaves the cell blank.
                        if (!string.IsNullOrEmpty(content))
                        {
                            string type = arr[1];
                            string size1 = arr[2];
                            switch (type)
                            {
                                case "qrcode":
                                    // The size part is split on '*' into width and height, both of
                                    // which must be integers.
                                    string[] size11 = size1.Split('*');
                                    Bitmap qrImg = BarCodeUtile.GetQRCodeByZXingNet(content, int.Parse(size11[0]), int.Parse(size11[1]));
                                    g.DrawImage(qrImg, margin + 5, System.Convert.ToInt16(top + i * lineHeight) + 2, int.Parse(size11[0]), int.Parse(size11[1]));
                                    break;
                                case "barcode":
                                    string[] barcodeSize = size1.Split('*');
                                    Bitmap barImg = BarCodeUtile.GetBarCodeByZXingNet(content, int.Parse(barcodeSize[0]), int.Parse(barcodeSize[1]));
                                    g.DrawImage(barImg, margin + 5, System.Convert.ToInt16(top + i * lineHeight) + 2, int.Parse(barcodeSize[0]), int.Parse(barcodeSize[1]));
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                    else
                    {
                        g.DrawString(str, font, new System.Drawing.SolidBrush(System.Drawing.Color.Black), r, fmt);
                    }
                    // The next cell starts after this cell's width rounded to the nearest integer.
                    margin += System.Convert.ToInt32(size);
                }
                //两行之间的线
                g.DrawLine(pen, left, (top + (i + 1) * lineHeight), (left + width), (top + (i + 1) * lineHeight));
            }
        }

        /// <summary>
        /// "center" sets only Alignment and keeps earlier FormatFlags, "right" lays text right to
        /// left from the near edge so it sits at the right, "left" replaces the flags with NoWrap,
        /// and any other value leaves fmt unchanged.
        /// </summary>
        private void setFmt(string alignment)
        {
            if ("center" == alignment)
            {
                fmt.Alignment = StringAlignment.Center;
            }
            else if ("right" == alignment)
            {
                fmt.FormatFlags = System.Drawing.StringFormatFlags.DirectionRightToLeft;
                fmt.Alignment = StringAlignment.Near;
            }
            else if ("left" == alignment)
            {
                fmt.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
                fmt.Alignment = StringAlignment.Near;
            }
        }
        /// <summary>
        /// Sums column widths, px values as pixels and others as percentages of width; every entry
        /// needs a width key: "100px" and "20%" of 500 give 200.
        /// </summary>
        private double getTotalWidth(List<Dictionary<string, string>> dics, int width)
        {
            double temp = 0;
            for (int i = 0; i < dics.Count; i++)
            {
                Dictionary<string, string> ss = dics[i];
                if (ss["width"].Contains("px"))
                {
                    temp += Convert.ToDouble(ss["width"].Replace("px", ""));
                }
                else
                {
                    double bl = Convert.ToDouble(ss["width"].Replace("%", "")) * 0.01;
                    temp += width*bl;
                }
            }
            return temp;
        }
        /// <summary>
        /// Draws a line at the left edge of each column spanning all rowTotalNum rows, then one at
        /// the right end. A column with border 0 loses its left line and also removes the closing
        /// right line: with three columns and the second at 0, only the first and third left edges
        /// are drawn.
        /// </summary>
        private void drawVLine(List<Dictionary<string, string>> styles, Graphics g, int rowTotalNum, int top, int left, int width, int lineHeight, List<Dictionary<string, string>> refer)
        {
            float margin = left;
            float vLineHeight = rowTotalNum * lineHeight;
            int num = 0;
            bool hh = true;
            for (int j = 0; j < styles.Count; j++)
            {
                Dictionary<string, string> dic2 = styles[j];
                float wid = 0;
                if (dic2.ContainsKey("colspan"))
                {
                    int colspan = Convert.ToInt16(dic2["colspan"]);
                    num += colspan;
                    List<Dictionary<string, string>> ppp = refer.Take(num).Skip(num - colspan).ToList();
                    wid = Convert.ToSingle(getTotalWidth(ppp, width));
                }
                else if (dic2.ContainsKey("width"))
                {
                    string perWidth = dic2["width"];
                    if (perWidth.Contains("px"))
                    {
                        wid = Convert.ToSingle(perWidth.Replace("px", ""));
                    }
                    else
                    {
                        double bl = Convert.ToDouble(perWidth.Replace("%", "")) * 0.01;
                         wid= width* Convert.ToSingle(bl);
                    }
                }
                // The border value is parsed like a row height, so "1px" or "1" draws a line while
                // "0" or "0px" does not.
                if (!dic2.ContainsKey("border"))
                {
                    g.DrawLine(pen, margin, Convert.ToSingle(top), (margin), (top + vLineHeight));
                }
                else if (dic2.ContainsKey("border") && ((int)getTrHight(dic2, "border") != 0))
                {
                    g.DrawLine(pen, margin, Convert.ToSingle(top), (margin), (top + vLineHeight));
                }
                else
                {
                    hh = false;
                }
                margin += wid;
            }
            if (hh)
            {
                g.DrawLine(pen, margin, top, (margin), (top + vLineHeight));
            }
        }
    }
}
