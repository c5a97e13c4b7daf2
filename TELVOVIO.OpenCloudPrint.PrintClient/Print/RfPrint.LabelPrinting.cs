/*
 * Builds one label from a JSON description and sends it to a label printer through the PrintLab
 * calls. doPrintRF opens the port, clears the buffer and sets a fixed label height and width, then
 * walks the "items" array. For each item it scales left, top, width and height with changeUint,
 * rotates them into the printer's axes and issues the draw, image, barcode or RFID-write command
 * named by "type". The parsed "pageSize" then goes to PTK_PrintLabel, and the port is closed in a
 * finally block, so it is released even when an item throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.PrintClient.Processd.htmlTable;
using System.Drawing.Imaging;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    partial class RfPrint
    {
        //像素转换
        public static uint changeUint(uint value) {
            // Divides by 3.78 and then by 0.085, rounding up; for example, 10 gives 10 / 3.78 =
            // 2.6455, then / 0.085 = 31.12, which becomes 32.
            double dots = (value / 3.78 / 0.085);
            return Convert.ToUInt32(Math.Ceiling(dots));
        }

        public static void doPrintRF(JObject jo)
        {
            PrintLab.OpenPort(255);
            try
            {
                PrintLab.PTK_ClearBuffer();

                PrintLab.PTK_SetLabelHeight(2353, 8, 0, true);
                PrintLab.PTK_SetLabelWidth( 1176);

                //纸张尺寸
                string pageSize = jo["pageSize"].ToString();
                //循环里面的内容
                JArray items = (JArray)jo["items"];
                int indexcode = 0;
                foreach (JObject content in items)
                {
                    string pageCode = content["type"].ToString();
                    // A missing height becomes "0", so Convert.ToSingle below still parses.
                    string height = content["height"] == null ? "0" : content["height"] + "";
                    string indexValue = content["content"] == null ? "" : content["content"] + "";
                    // Counted before any drawing, so the first item is 1; the image and text
                    // branches use it to build a distinct object name per item.
                    indexcode++;
                    //长度基于宽度轴方向
                    uint x = Convert.ToUInt32(content["left"]);
                    x = changeUint(x);
                    uint y = Convert.ToUInt32(content["top"]);
                    y = changeUint(y);
                    uint wv = Convert.ToUInt32(content["width"]);
                    wv = changeUint(wv);
                    // Heights of 1 or less are kept as 1 unscaled, so lines and rectangles still
                    // get a nonzero extent.
                    uint hv = 1;
                    float heightFloat = Convert.ToSingle(height);
                    if (heightFloat >1)
                    {
                        hv = Convert.ToUInt32(Math.Ceiling(heightFloat));
                        hv = changeUint(hv);
                    }
                    // Rotates the item: its top, measured from the far edge of the 1176-wide
                    // label, becomes the printer x, and its left becomes the printer y. For
                    // example, y = 32 and hv = 32 give 1176 - 32 - 32 + 60 = 1172. The arithmetic
                    // is unsigned, so hv + y must stay within 1236.
                    uint xVertical = 1176 - hv - y+60;//基于高度方向
                    uint yVertical = x;//基于高度方向

                    switch (pageCode)
                    {
                        //画线条：
                        case "line":
                            string orient = content["orient"].ToString();
                            // Any orient value other than "v" draws a horizontal line.
                            if ("v".Equals(orient))
                            {
                                //垂直
                                PrintLab.PTK_DrawLineOr(xVertical, yVertical, 3, hv);
                            }
                            else
                            {
                                //水平
                                PrintLab.PTK_DrawLineOr(xVertical, yVertical, wv, 3);
                            }

                            break;

                        //画矩形
                        case "rect":
                            // The last two arguments are the opposite corner, offset from the
                            // start by width and height.
                            PrintLab.PTK_DrawRectangle(xVertical,yVertical, 3, xVertical+wv, yVertical+hv);
                            break;
                        //tupian 
                        case "image":
                            // Drops a data-URL prefix up to the first comma; with no comma,
                            // IndexOf returns -1 and Substring(0) keeps the whole string.
                            int commaIndex = indexValue.IndexOf(",");
                            indexValue = indexValue.Substring(commaIndex+1);
                            string imageName = "base64png"+ indexcode;
                            byte[] arr = Convert.FromBase64String(indexValue);
                            int imageResult = PrintLab.PTK_AnyGraphicsPrintFromMemory(xVertical,yVertical, imageName, 3, Convert.ToUInt32(arr.Length), 0, wv, hv, 1, arr);
                            logger.Info("打印图片==>>" + imageResult);

                            break;
                        //Html,
                        case "html":
                            if (!string.IsNullOrEmpty(indexValue))
                            {
                                TableToBitImage tablebit = new TableToBitImage();
                                List<Bitmap> imgBits = tablebit.getBitmap(Convert.ToInt32(wv), Convert.ToInt32(hv), indexValue);
                                // Only the first bitmap returned for the table is printed.
                                Bitmap img = imgBits[0];//将表格截为一张图片
                                MemoryStream ms = new MemoryStream();
                                img.Save(ms, ImageFormat.Jpeg);

                                Byte[] imgs = new byte[ms.Length];
                                // Save leaves the stream at its end, so it is rewound before
                                // copying the JPEG bytes out.
                                ms.Position = 0;
                                ms.Read(imgs, 0, Convert.ToInt32(imgs.Length));
                                int rs = PrintLab.PTK_AnyGraphicsPrintFromMemory(xVertical, yVertical, "base64png", 4, Convert.ToUInt32(imgs.Length), 1, 0,0,0, imgs);

                            }
                            else
                            {
                                logger.Info( "表格内容为空");
                            }
                            break;
                        //文本,
                        case "text":
                            string fontName = content["fontName"] + "";
                            // An empty or missing fontName falls back to the default font.
                            fontName = string.IsNullOrEmpty(fontName) ? "宋体" : fontName;
                            string fontPixelSize = content["fontSize"].ToString();
                            float fontSize = Convert.ToSingle(fontPixelSize);
                            //转为像素，无力度
                            double fontDouble = fontSize * 4.2;
                            uint fontSizeWidth = Convert.ToUInt32(Math.Ceiling(fontDouble));
                            string fName = "A" + indexcode;
                            // Text gets a further 60 added to its x on top of the rotated
                            // position.
                            PrintLab.PTK_DrawTextTrueTypeW(xVertical+60, yVertical, fontSizeWidth, 0, fontName, 2, 400, false, false, false, fName, indexValue);
                            break;
                        //二维码
                        case "qrcode":
                            PrintLab.PTK_DrawBar2D_QR(xVertical, yVertical, wv, hv, 0, 3, 2, 0,0, indexValue);
                            break;
                        //code128条码
                        case "barcode":
                            PrintLab.PTK_DrawBarcode(xVertical, yVertical, 0, "1", 2, 2, hv, 'B', indexValue);

                            break;
                        //rfid写入
                        case "rfid":
                            string rfparam = content["rfparams"].ToString();
                            // rfparams must hold at least three comma-separated fields: bank,
                            // start block and block count. Fewer fields throw here.
                            string[] rfIDS = rfparam.Split(',');
                            // Any bank other than "USER" or "EPC" keeps type 1.
                            uint IDType = 1;
                            if (rfIDS[0]=="USER")
                            {
                                IDType = 3;
                            }
                            else if (rfIDS[0] == "EPC")
                            {
                                IDType = 1;
                            }
                            uint startblk = Convert.ToUInt32(rfIDS[1]);
                            uint blk = Convert.ToUInt32(rfIDS[2]);

                            logger.Info("写入RFID明文内容==>>" + indexValue);
                            // Converts the content using the block count from rfparams.
                            string asciiStr = AsciiChangerUtile.StrToAsciiByLength(indexValue, blk);

                            logger.Info("写入RFID密文内容==>>【" + asciiStr + "】参数：【" + rfparam + "】");
                            int returnValue = PrintLab.PTK_RWRFIDLabel(1,1, startblk, blk, IDType, asciiStr);
                            logger.Info("写入RFID返回==>>" + returnValue);
                        
                            break;
                    }
                }
                // Parsed only after every item is buffered, so a non-numeric pageSize throws at
                // this point. The finally block still closes the port.
                uint page = Convert.ToUInt32(pageSize);
                PrintLab.PTK_PrintLabel(page, 1);
            }
            finally
            {
                PrintLab.ClosePort();
            }

        }

    }
}
