/*
 * Draws one print page onto a GDI+ Graphics from a JSON layout. excutePrintData walks the "items"
 * array and draws each element by its "type" at its top/left position. Lines, rectangles, images,
 * ellipses, text, QR codes and barcodes are drawn directly, while "html" and "stable" table markup
 * is first rendered to bitmaps through the TableToBitImage field. An error while drawing one item
 * is logged and the loop moves on. Afterwards a cached "token" is checked against a cached
 * "allToken" value, loading the SQLite dict table into the cache when no token is cached, and a
 * centred watermark is drawn over the given page size when the token is not found.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Data;
using System.Data.SQLite;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd
{
    class ProcessReport
    {
        TableToBitImage tableToBitImage = new TableToBitImage();
        PrintTable printTable = new PrintTable();
        TableToDraw tableToDraw = new TableToDraw();
        /// <summary>
        /// One logger shared by all instances, configured from Config\log4net.config under the
        /// application base directory; it records empty-table notices and per-item drawing errors.
        /// </summary>
        private static ILogFactory log4NetFactory =
          new Log4NetFactory(
              Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
              "Config\\log4net.config"), AppDescriptor.AppName);
        private static  ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 绘制水印
        /// </summary>
        /// <param name="g"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void drawWater(Graphics g, float width, float height)
        {
            // Draws fixed text centred on the area given by width and height in translucent grey;
            // excutePrintData passes the page size it received.
            string va = "JWM水印";
            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            // Font size scales with the width and is rounded to a whole point: a width of 800
            // gives a bold 80-point font.
            Font font = new System.Drawing.Font("宋体", (float)Convert.ToInt16(width / 10), (System.Drawing.FontStyle.Bold));
            SizeF sizeF = g.MeasureString(va, font);
            float textWidth = sizeF.Width + 1;
            float textHeight = sizeF.Height + 1;
            float xPos = (width - textWidth) / 2;
            // The layout rectangle is the measured text plus one pixel each way, centred: width
            // 800 and text measured 399 wide give a box 400 wide starting at x = 200.
            Rectangle r = new Rectangle((int)Convert.ToInt16((width - textWidth) / 2), (int)Convert.ToInt16((height - textHeight) / 2), (int)Convert.ToInt16(textWidth), (int)Convert.ToInt16(textHeight));
            // Alpha 200 of 255 keeps the grey slightly see-through over what was drawn before.
            SolidBrush solidBrush = new SolidBrush(Color.FromArgb(200, 105, 105, 105));
            g.DrawString(va, font, solidBrush, r, strFormat);
        }

        /// <summary>
        /// 处理打印数据
        /// </summary>
        /// <param name="g"></param>
        /// <param name="jo"></param>
        /// <param name="y_width"></param>
        /// <param name="y_height"></param>
        public void excutePrintData(Graphics g, JObject jo, float y_width, float y_height)
        {
            #region all
            JArray items = (JArray)jo["items"];
            foreach (JObject item in items)
            {
                // Type, top, left and width are read before the try block, so if one is missing
                // the whole call ends instead of just this item.
                string type = item["type"].ToString();
                string top = item["top"].ToString();
                string left = item["left"].ToString();
                string width = item["width"].ToString();
                // Height and content are optional; a text item without height still gets a
                // rectangle as tall as its font.
                string height = item["height"] == null ? "0" : item["height"].ToString();
                string content = item["content"] == null ? "" : item["content"].ToString();
                // Any parse, decode or drawing error inside the switch is caught below, and the
                // next item is still drawn.
                try
                {
                    switch (type)
                    {
                        case "line":
                            string lineStyle = item["lineStyle"].ToString();
                            string lineWidth = item["lineWidth"].ToString();
                            string length = item["length"].ToString();
                            string orient = item["orient"].ToString();
                            // Line width must be an integer string; a value such as "1.5" makes
                            // int.Parse throw, and the line is skipped after logging.
                            Pen pen = new Pen(System.Drawing.Color.Black, (float)int.Parse(lineWidth));
                            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                            // Orient "v" draws downward from (left, top) by length; any other
                            // value draws rightward, so left 10, top 20, length 100 ends at (110,
                            // 20).
                            if ("v".Equals(orient))
                            {
                                g.DrawLine(pen, (float.Parse(left)), (float.Parse(top)), ((float.Parse(left))), ((float.Parse(top)) + int.Parse(length)));
                            }
                            else
                            {
                                g.DrawLine(pen, float.Parse(left), float.Parse(top), (float.Parse(left) + int.Parse(length)), float.Parse(top));
                            }
                            break;
                        case "rect":
                            Pen pen2 = new Pen(System.Drawing.Color.Black);
                            pen2.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                            // Left and top may be decimal strings and are truncated to whole
                            // pixels, but width and height must be integer strings.
                            Rectangle a = new Rectangle((int)Convert.ToSingle(left), (int)Convert.ToSingle(top), (int.Parse(width)), (int.Parse(height)));
                            g.DrawRectangle(pen2, a);
                            break;
                        case "image":
                            // The listed data-URI prefixes are removed so only the Base64 payload
                            // is decoded; a payload that is not valid Base64 or not an image
                            // throws and the item is skipped.
                            content = content.Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "");
                            byte[] bytes = Convert.FromBase64String(content);
                            MemoryStream ms = new MemoryStream(bytes);
                            Bitmap map = new Bitmap(ms);
                            // The image is stretched to the item's width and height rather than
                            // drawn at its own size.
                            g.DrawImage(map, (int)Convert.ToSingle(left), (int)Convert.ToSingle(top), (int.Parse(width)), (int.Parse(height)));
                            break;
                        case "ellipse":
                            Pen pen3 = new Pen(System.Drawing.Color.Black);
                            pen3.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                            g.DrawEllipse(pen3, Convert.ToSingle(left), Convert.ToSingle(top), Convert.ToSingle(width), Convert.ToSingle(height));
                            break;
                        case "html":
                            // Only the first bitmap returned is drawn, at its own size, with its
                            // corner at the item's left and top.
                            if (!string.IsNullOrEmpty(content))
                            {
                                List<Bitmap> bits = tableToBitImage.getBitmap(Convert.ToInt32(width), Convert.ToInt32(height), content);
                                g.DrawImage(bits[0], Convert.ToSingle(left), Convert.ToSingle(top));
                            }
                            else
                            {
                                logger.Info("表格内容为空");
                            }
                            break;
                        // Handled exactly like "html".
                        case "stable":
                            if (!string.IsNullOrEmpty(content))
                            {
                                List<Bitmap> bits = tableToBitImage.getBitmap(Convert.ToInt32(width), Convert.ToInt32(height), content);
                                g.DrawImage(bits[0], Convert.ToSingle(left), Convert.ToSingle(top));
                            }
                            else
                            {
                                logger.Info("表格内容为空");
                            }
                            break;
                        case "text":
                            string lineHeight = item["lineHeight"].ToString();
                            string fontSize = item["fontSize"].ToString();
                            StringFormat fmt = new StringFormat();
                            fmt.LineAlignment = StringAlignment.Near;

                            // LineLimit keeps only lines that fit whole inside the rectangle, and
                            // Near places the text at its top.
                            fmt.FormatFlags = System.Drawing.StringFormatFlags.LineLimit;
                            string fontName = "Arial";
                            if (item.ContainsKey("fontName"))
                            {
                                fontName = item["fontName"].ToString();
                            }
                            // The font size is parsed as a double and rounded to a whole point:
                            // "10.6" gives 11.
                            Font contentFont = new System.Drawing.Font(fontName, (float)Convert.ToInt16(double.Parse(fontSize)), System.Drawing.FontStyle.Regular);
                            int socreHeight = contentFont.Height;
                            int hh = Convert.ToInt16(float.Parse(height));
                            // The rectangle is at least one font line tall, so a zero or missing
                            // height still leaves room for one line: font height 16 and item
                            // height 0 give 16.
                            socreHeight = socreHeight > hh ? socreHeight : hh;
                            Rectangle r = new Rectangle((int)Convert.ToInt16(float.Parse(left)), (int)Convert.ToInt16(float.Parse(top)), (int)Convert.ToInt16(float.Parse(width)), socreHeight);
                            g.DrawString(content, contentFont, new System.Drawing.SolidBrush(System.Drawing.Color.Black), r, fmt);
                            break;
                        case "qrcode":
                            // The code image is generated at the item's size and drawn at that
                            // same size.
                            Bitmap qrImg = BarCodeUtile.GetQRCodeByZXingNet(content, int.Parse(width), int.Parse(height));
                            g.DrawImage(qrImg, float.Parse(left), float.Parse(top), int.Parse(width), int.Parse(height));
                            break;
                        case "barcode":
                            Bitmap barImg = BarCodeUtile.GetBarCodeByZXingNet(content, int.Parse(width), int.Parse(height));
                            g.DrawImage(barImg, float.Parse(left), float.Parse(top), int.Parse(width), int.Parse(height));
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Logs the full exception text, stack trace included, then continues with the
                    // next item.
                    logger.Error(e.ToString());
                }
            }
            #endregion

            //读取绘制水印
            string allToken = CachUtile.GetValue("allToken");
            // When nothing is cached under allToken, a fixed fallback string is used for the check
            // below.
            if (string.IsNullOrEmpty(allToken))
            {
                allToken = "ALL_TOKEN_PLACEHOLDER";
            }
            string token = CachUtile.GetValue("token");
            // With no cached token, every name/value row of the dict table in the local SQLite
            // database is copied into the cache, and token is read again afterwards.
            if (string.IsNullOrEmpty(token))
            {
                SqLiteHelper sqLiteHelper = new SqLiteHelper(CommonFileds.DB_PATH);
                string querySql = "select name,value from dict";
                SQLiteDataReader dr = sqLiteHelper.ExecuteQuery(querySql);
                while (dr.Read())
                {
                    string cacheKey = dr.GetString(dr.GetOrdinal("name"));
                    string cacheVlue = dr.GetString(dr.GetOrdinal("value"));
                    // Cache keys come from the name column, so a row named "token" supplies the
                    // value read next.
                    CachUtile.Add(cacheKey, cacheVlue);
                }
            }
            token = CachUtile.GetValue("token");
            // The check is a substring test, so the token counts as found if it occurs anywhere
            // inside allToken: with allToken "a1,b2", token "b2" draws no watermark and token "c3"
            // draws one.
            if (allToken.IndexOf(token) < 0)
            {
                drawWater(g, y_width, y_height);
            }
        }


    }
}
