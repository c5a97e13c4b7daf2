/*
 * Drives a test window for the cloud print service: it fills the printer combo from the local
 * machine, opens one websocket connection and lets the user build or paste a JSON request in
 * txtText, then send it. Demo requests come from ccbDemo, which assembles them with
 * CreateTelegramV1 or CreateTelegramV2; both stamp in the order type from the radio buttons and
 * the printer shown in cbbPriners. Later changes to the radio buttons or the printer rewrite
 * orderType and parameters.printName in whatever JSON is already in txtText, so that box is the
 * one shared copy of the request being edited. Replies arrive through RequestMessage on the
 * client's thread and are posted to the UI thread before any control is touched. The wsc field is
 * created in the Load handler, so every send, close and status handler depends on Load having run
 * first.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebSocket4Net;
using TELVOVIO.OpenCloudPrint.SuperSocketWebSocket;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using System.Resources;
using System.Runtime.InteropServices;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    public partial class TextViewerWin : Form
    {
        /// <summary>
        /// The single websocket client shared by every handler. It is assigned in WebSocketConnect
        /// during Load and closed by btnClose_Click, and it stays null if its constructor throws.
        /// </summary>
        private WebSocket4NetClient wsc;
        public TextViewerWin()
        {
            // Only builds the controls and wires their events. Printer lookup and the connection
            // wait for the Load event, by which time the window handle exists, which the
            // BeginInvoke calls on txtMsg need.
            InitializeComponent();
        }

    

        private void TextViewerWin_Load(object sender, EventArgs e)
        {
            //加载语言包
            LanguageHelper.SetLang(this, typeof(TextViewerWin));
            // Fills cbbPriners before anything else reads it. Selecting index 0 there raises
            // cbbPriners_TextChanged, which edits txtText only if it already holds JSON with a
            // parameters key.
            GetPrinterList();
            // Must come before ShowServiceStatus, which reads wsc.IsAlive; in the reverse order
            // wsc would still be null when the status task reads it.
            WebSocketConnect();
            // The returned Task is not awaited, so Load finishes at once. The status shown is the
            // socket state at the moment the posted delegate runs, which can be before
            // ConnectAsync has finished; it is refreshed only by btnServiceStatus_Click.
            ShowServiceStatus();
        }
        /// <summary>
        /// 展示服务状态
        /// </summary>
        private Task ShowServiceStatus()
        {
            // The work goes to the thread pool and is then handed back to the UI thread, because
            // WinForms controls may only be changed on the thread that created them.
            return Task.Factory.StartNew(() =>
            {
               // BeginInvoke posts the update to the message loop without waiting, so the pool
               // task completes right after queuing it.
               txtMsg.BeginInvoke(new Action(()=> {
                   // IsAlive is a WebSocketState value (it is compared with WebSocketState.Open
                   // elsewhere), so ToString prints the member name, for example Open or
                   // Connecting, inside the brackets.
                   txtMsg.Text = "websocket service status:【"+ wsc.IsAlive.ToString()+"】";
               }));
            });
        }
        /// <summary>
        /// 连接websocket服务器
        /// </summary>
        private void WebSocketConnect()
        {
            try
            {
                // A new client is created on each call; only this instance gets the DataReceived
                // subscription below.
                wsc = new WebSocket4NetClient();
                // Subscribing before ConnectAsync means a message that arrives right after the
                // handshake still reaches RequestMessage, which receives each message as a string.
                wsc.DataReceived += RequestMessage;
                // Not awaited: the method returns while the connection is still being made, so
                // every sender checks IsAlive before calling Send.
                wsc.ConnectAsync();              
              
            }
            catch (Exception ex)
            {
                // Only exceptions thrown synchronously, by construction or by starting the
                // connect, land here. The full exception text, stack trace included, replaces
                // txtMsg; Load runs on the UI thread, so direct assignment is allowed.
                txtMsg.Text= ex.ToString();
            }
        }
        /// <summary>
        /// 检索本地打印机
        /// </summary>
        private void GetPrinterList()
        {
            try
            {
                // PrintNames.GetLocalPrinter supplies the names as a list, and the loop copies
                // them in the order given, without removing duplicates, so a repeated name shows
                // twice.
                List<string> pNames= PrintNames.GetLocalPrinter();
                foreach (string name in pNames)
                {
                    cbbPriners.Items.Add(name);
                }
                // Preselects the first printer so generated requests carry a printName. With zero
                // printers the list is empty, and setting index 0 throws
                // ArgumentOutOfRangeException; the catch below writes that to txtMsg and the combo
                // stays blank.
                cbbPriners.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Same reporting as WebSocketConnect: the exception string replaces whatever
                // txtMsg held.
                txtMsg.Text = ex.ToString();
            }
        }




        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // CloseAsync starts the close handshake without waiting for it to finish.
            wsc.CloseAsync();            
            // Close follows CloseAsync so the close request has already been issued while wsc is
            // still reachable from the form.
            this.Close();
        }
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Sends only when the socket reports Open. Any other state, such as Connecting,
            // Closing or Closed, goes to the else branch and nothing is sent.
            if(wsc.IsAlive ==  WebSocketState.Open)
            {
                // The status is set before sending; replies handled by RequestMessage overwrite it
                // later.
                txtMsg.Text = "报文已发送，请稍等...";

                // The loop count comes from nudTimes, whose designer minimum is 1, so at least one
                // send happens. Value is a decimal and the int counter is promoted for the
                // comparison: a Value of 3 sends at indexes 0, 1 and 2, three identical frames.
                for (int i = 0; i < this.nudTimes.Value; i++)
                {
                    // The box text is sent exactly as it stands, without parsing, so malformed
                    // JSON reaches the server unchanged, and any key field inside is repeated in
                    // every copy.
                    wsc.Send(txtText.Text);
                }
            }
            else
            {
               // Shown whenever IsAlive is not Open; no reconnect is attempted here.
               MessageBox.Show("连接关闭");
            }
        }

       
        /// <summary>
        /// Called by the client for each incoming text message, on the client's own thread. All the
        /// work, parsing included, is posted to the UI thread so txtMsg and the image dialog are
        /// touched only there. The try sits inside the posted delegate, so a parse error is
        /// reported in txtMsg rather than escaping on the UI thread.
        /// </summary>
        private void RequestMessage(string message)
        {
            txtMsg.BeginInvoke(new Action(() => {
                try
                {
                  
                    // Text that is not JSON, or a top-level array, makes Parse throw a
                    // JsonReaderException, and the catch shows the exception text.
                    JObject jsonMsg = JObject.Parse(message);
                    // When code is absent the indexer gives null, the cast keeps null and ?.
                    // produces a null string, which matches neither "8" nor "9", so the reply is
                    // printed unchanged. A code that is an object or array fails the cast to
                    // JValue and goes to the catch.
                    string code = ((JValue)jsonMsg["code"])?.ToString();
                    //截取文本
                    if(code =="8" || code == "9")
                    {
                        // Codes 8 and 9 are handled as replies that carry an image. The image
                        // location is read before any truncation, so the viewer below gets the
                        // full value. If detailinfo itself is missing, indexing the null token
                        // throws NullReferenceException and the catch reports it.
                        string path = ((JValue)jsonMsg["detailinfo"]["imgpath"])?.ToString();

                        if (string.IsNullOrEmpty(path))
                        {
                            // Fallback when imgpath is absent or empty: the imgdata value goes
                            // into the same variable, so PictureViewerWin receives either a path
                            // or inline data.
                            path= ((JValue)jsonMsg["detailinfo"]["imgdata"])?.ToString();
                        }

                        // When content is missing, text is null and text.Length below throws; the
                        // catch then shows the exception instead of the reply.
                        string text = ((JValue)jsonMsg["content"])?.ToString();
                        // Reads imgdata again, apart from path, so it can be shortened for display
                        // without changing what the viewer gets.
                        string printText = ((JValue)jsonMsg["detailinfo"]["imgdata"])?.ToString();
                        // Example: a 120-character content keeps its first 50 characters plus the
                        // two-character ellipsis, 52 characters in all; a content of exactly 50
                        // characters is left as it is.
                        if (text.Length > 50)
                        {
                            text = text.Substring(0, 50)+"……";
                            // Writes the shortened text back into the parsed object, so only the
                            // display copy changes and the received string is untouched.
                            jsonMsg["content"] = text;
                        }
                        //截取打印文本
                        if (!string.IsNullOrEmpty(printText) && printText.Length > 50)
                        {
                            // Same 50-character cut for imgdata, guarded against null or empty
                            // because a reply may carry imgpath instead.
                            printText= printText.Substring(0, 50) + "……";
                            jsonMsg["detailinfo"]["imgdata"] = printText;
                        }
                      
                        // Shows the shortened JSON, indented by ToString, before the viewer opens,
                        // so it is visible behind the modal dialog.
                        txtMsg.Text = jsonMsg.ToString();

                        //预览结果
                        if (!string.IsNullOrEmpty(path))
                        {
                            // path is the untruncated imgpath or imgdata captured before the cuts.
                            PictureViewerWin pictureViewer = new PictureViewerWin(path);
                            // ShowDialog keeps this callback waiting until the viewer is closed.
                            // The modal loop still pumps messages, so further replies can update
                            // txtMsg meanwhile and open dialogs of their own.
                            pictureViewer.ShowDialog();
                        }else
                        {
                            // Reached when both imgpath and imgdata are missing or empty in a code
                            // 8 or 9 reply; the shortened JSON is already in txtMsg.
                            MessageBox.Show("图片数据错误");
                        }
                    }
                    else
                    {
                        // Any other code, a missing one included, is shown in full without the
                        // 50-character cuts.
                        txtMsg.Text = jsonMsg.ToString();
                    }

                }
                catch (Exception e)
                {
                    // The exception text replaces txtMsg content, so the raw reply is not shown in
                    // this case.
                    txtMsg.Text = e.ToString();
                }
            }));
            
        }

        /// <summary>
        /// 预览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                // Trim removes surrounding whitespace before parsing; text that is not a JSON
                // object throws and ends in the message box below.
                JObject jsonMsg = JObject.Parse(txtText.Text.Trim());
                // Forces the preview order type, the same string getOrderType returns when Print
                // is not checked, whatever the radio buttons say.
                jsonMsg["orderType"] = "PRE_View:multi";
                // Unlike btnPrint_Click, the JSON is validated and rewritten before the state
                // check, and it is sent once rather than nudTimes times.
                if (wsc.IsAlive == WebSocketState.Open)
                {
                    wsc.Send(jsonMsg.ToString());
                    // The status is written only after Send has been called.
                    txtMsg.Text = "已发送【预览】请求，请稍等...";
                }

                else
                {
                    MessageBox.Show("连接关闭,请关闭窗口重新打开。");
                }

            }
            catch (Exception err)
            {
                // Shows only the exception message, not the full text with stack trace that the
                // other handlers write.
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// 获取打印机列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetPrinters_Click(object sender, EventArgs e)
        {
            try
            {
                // The only key is orderType; the radio handlers leave this value alone and
                // cbbPriners_TextChanged skips it for lack of parameters.
                string reqMsg = "{\"orderType\":\"GET_Printers\"}";
                // Parsing and printing the literal again gives the same indented layout as the
                // other generated requests.
                txtText.Text = JObject.Parse(reqMsg).ToString();
            }
            catch (Exception ex)
            {
                txtMsg.Text = ex.ToString();
            }
        }
        /// <summary>
        /// JD标准版v2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnJDStandard_Click(object sender, EventArgs e)
        {
          
        }
        /// <summary>
        /// 发送报文v2
        /// </summary>
        /// <param name="tempUrl"></param>
        /// <param name="customUrl"></param>
        /// <param name="printData"></param>
        /// <param name="customData"></param>
        /// <returns></returns>
        private JObject CreateTelegramV2(List<string> tempUrl,List<string> customUrl, JArray printData,JArray customData)
        {
            // Builds a batch request: key, orderType and version "2" at the top, and parameters
            // holding printName plus a contents array with one object per print job. Entry i pairs
            // tempUrl[i] with printData[i] and, when present, customUrl[i] with customData[i].
            JObject contents = new JObject();
            // A fresh Guid on every call gives each generated request a distinct key; resending
            // the same text keeps its key.
            contents.Add("key", Guid.NewGuid());
            // Reads the radio buttons at build time; a later radio change reaches the request only
            // through the CheckedChanged handlers rewriting txtText.
            contents.Add("orderType", getOrderType());
            contents.Add("version", "2");

            //parameters
            JObject parameters = new JObject();
            // cbbPriners.Text is whatever the combo shows, an empty string when no printer was
            // found.
            parameters.Add("printName", cbbPriners.Text);

            JArray arr = new JArray();
           
            // Both pairs must match in length, or the loop is skipped and contents stays an empty
            // array with no error reported. Case 6 passes two of each and gets two entries; two
            // template URLs with one print data item would give a request with no jobs.
            if(tempUrl.Count==printData.Count && customUrl.Count == customData.Count)
            {
                // Iterates over tempUrl, so its count, equal to printData's, decides the number of
                // jobs.
                for (int i = 0; i < tempUrl.Count; i++)
                {
                    JObject json = new JObject();
                    json["tempUrl"] = tempUrl[i];
                    // ToString on a string JValue gives the bare string, so each job's printData
                    // is written as a plain string.
                    json["printData"] = printData[i].ToString();
                    // Custom fields are added only for indexes that exist in customUrl; with empty
                    // custom lists every entry has only tempUrl and printData.
                    if (customUrl.Count > i)
                    {
                        json["customTempUrl"] = customUrl[i];
                        // Each custom object is turned into JSON text here, so an entry's
                        // customData is a string holding the object, not a nested object as in
                        // CreateTelegramV1.
                        json["customData"] = customData[i].ToString();
                    }
                    arr.Add(json);
                }
            }

            parameters.Add("contents", arr);
            contents.Add("parameters", parameters);

            return contents;
        }

        /// <summary>
        /// 组装请求报文
        /// </summary>
        /// <param name="tempUrl"></param>
        /// <param name="printData"></param>
        /// <param name="customTempUrl"></param>
        /// <param name="customData"></param>
        /// <param name="addData"></param>
        /// <param name="encrypt">是否数据加密</param>
        /// <returns></returns>
        private JObject CreateTelegramV1(string tempUrl,JArray printData,string customTempUrl,JArray customData,string addData="",bool encrypt=true)
        {
            // Builds a single-template request: key, orderType, an optional dataType, and
            // parameters with printName, tempUrl and the whole printData array, plus the custom
            // template fields only when supplied. Unlike CreateTelegramV2 it writes no version
            // field.
            JObject contents = new JObject();
            contents.Add("key", Guid.NewGuid());
            contents.Add("orderType", getOrderType());
            // encrypt defaults to true and every call in this file keeps the default, so dataType
            // "app" is written only when a caller passes false explicitly.
            if (!encrypt)
            {
                contents.Add("dataType", "app");
            }

            JObject parameters = new JObject();
            parameters.Add("printName", cbbPriners.Text);
            parameters.Add("tempUrl", tempUrl);
            // printData goes in as one array, so all its strings share the single template URL;
            // case 5 passes two strings and gets a two-element array.
            parameters.Add("printData", printData);
           
            //自定义模板
            if (!string.IsNullOrEmpty(customTempUrl))
            {
                // Added only for a non-empty URL, so case 2, which passes an empty one, carries no
                // customTempUrl.
                parameters.Add("customTempUrl", customTempUrl);
            }
            //自定义模板数据
            if (customData.Count > 0)
            {
                // Count is read directly, so callers must pass a JArray, empty when there is no
                // custom data; an empty array writes no customData key.
                parameters.Add("customData", customData);
                // Empty addData skips the loop, which is the default for every demo except case 4.
                if (!string.IsNullOrEmpty(addData))
                {
                    // The foreach cast requires every custom item to be a JObject; any other token
                    // throws and ends in the caller's catch.
                    foreach (JObject item in customData)
                    {
                        // addData is parsed once per item and stored under the addData key; Add
                        // throws if an item already has that key. In case 4 the single custom
                        // object gains the sender object this way.
                        item.Add("addData", JObject.Parse(addData));
                    }
                }
            }
            // parameters is attached after all its fields are set.
            contents.Add("parameters", parameters);

            return contents;
        }

        /// <summary>
        /// 获取订单类型
        /// </summary>
        /// <returns></returns>
        private string getOrderType()
        {
            // Preview is the fallback: whenever Print is not checked, this string is returned. The
            // radio handlers write the same two strings, so a change here must be mirrored there.
            string orderType = "PRE_View:multi";
            if (rbtnPrint.Checked)
            {
                orderType = "Print";
            }
            return orderType;
        }

        private void button4_Click(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// Builds a demo request for the chosen entry and shows it in txtText, replacing what was
        /// there. Index 0, or any index with no case, leaves jDemo null and so empties the box.
        /// Each case gathers template URLs and data and hands them to CreateTelegramV1, or to
        /// CreateTelegramV2 for the batch demo, which also stamp in the current order type and
        /// printer.
        /// </summary>
        private void ccbDemo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clears the last reply so old output does not sit beside a new demo request.
            txtMsg.Text = "";
            try
            {
                JObject jDemo = null;
                string templateUrl = string.Empty;
                string customTemplateUrl = string.Empty;
                // Fresh empty arrays on every selection; cases that add nothing still pass an
                // empty customData array, which CreateTelegramV1 needs.
                JArray arrPrintData = new JArray();
                JArray arrCustomData = new JArray();
               
               
                switch (ccbDemo.SelectedIndex)
                {
                    //获取打印机列表
                    case 1:
                        // This request holds only orderType, so it ignores the radio buttons and
                        // printer choice, and the change handlers leave it as it is.
                        jDemo = JObject.Parse("{\"orderType\":\"GET_Printers\"}");
                        break;
                    //JD标准版
                    case 2:
                        templateUrl = "https://template-content.example/template-oss?tempCode=jdkd76x130";
                        // The single opaque print data string, passed through unchanged as the
                        // only printData item.
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        // templateUrl goes in as the tempUrl argument and customTemplateUrl as
                        // customTempUrl. Here customTemplateUrl is empty and arrCustomData has no
                        // items, so neither custom key is written.
                        jDemo = CreateTelegramV1(templateUrl, arrPrintData, customTemplateUrl, arrCustomData);
                        break;

                    //自定义模板
                    case 3:
                        templateUrl = "https://template-content.example/template-oss?tempCode=jdkd76x130";
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        // A custom template plus one custom object, so this request carries
                        // customTempUrl and a one-element customData array.
                        customTemplateUrl = "https://template-content.example/template-open?templateCode=test76130";
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        jDemo = CreateTelegramV1(templateUrl, arrPrintData, customTemplateUrl, arrCustomData);
                        break;
                    //普通文本打印
                    case 4:
                        templateUrl = "https://template-content.example/template-oss?tempCode=jdkd76x130";
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        customTemplateUrl = "https://template-content.example/template-open?templateCode=test76130";
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        // addData is JSON text; CreateTelegramV1 parses it and attaches the result
                        // to the custom object under the addData key.
                        string addData = "{\"sender\":{\"name\":\"仓库1-Lina\",\"mobile\":\"11111111111\",\"address\":\"北京市大兴区xxxx\"}}";
                        jDemo = CreateTelegramV1(templateUrl, arrPrintData, customTemplateUrl, arrCustomData,addData);
                        break;
                    //文本和图片
                    case 5:
                        templateUrl = "https://template-content.example/template-oss?tempCode=jdkd76x130";
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        // A second print data item; with one template URL, CreateTelegramV1
                        // produces a printData array of two elements.
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        customTemplateUrl = "https://template-content.example/template-open?templateCode=test76130";
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        // A second custom object to go with the second print data item, giving a
                        // two-element customData array.
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        jDemo = CreateTelegramV1(templateUrl, arrPrintData, customTemplateUrl, arrCustomData);
                        break;
                        //批量打印
                    case 6:
                        // The batch demo builds per-job lists: two template URLs, two print data
                        // items, two custom template URLs and two custom objects, so all counts
                        // match and CreateTelegramV2 emits two contents entries.
                        List<string> tempUrl = new List<string>();
                        List<string> customTempUrl = new List<string>();
                        tempUrl.Add("https://template-content.example/template-oss?tempCode=jdkd76x130");
                        tempUrl.Add("https://template-content.example/template-oss?tempCode=jdkd76x130");
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        arrPrintData.Add("IL64a4TJ6Kl1rDn4qNdWJMphihBwHeZ0daX3fTQ1Zki8nqc9ML3zAM+uEJgTq3+DWueKc3KFOFCMnOq2d4VAwAUjNYd7utOCKjU/7hetfwUL8vsjBEjYWF/VBXqOdmDj9iyqJcjT4ncFm4yaGhm8yWwVPyQAtp1IkFYPQOV/CgK6OZt/YIlup8+jRejUKkSHwEAL03prwEYOQnm3nm87cMUF8XvYTgOEwobelmJRccfSjM9qqWw0CCm1j9wXE+MOA6SF2eFA10s8aKxh3xYAl4BkFfHmUfJTFLn6nGUQ9YKBwhth1SkYDDowBP+DOGJW7G13veGKKYLwLTytrIW9k2eNPWpPK7S2sVIzp87N4bkrVqL0PNTQT+MgPdr8ic8kKJCbn/wjJTTSh2a9cLuqfUfwZzqwqVmd2o62fqZKhB5yjzzBwUjD7IvSnkOQUkKzUn2V9HGA/hvfk8SzYWIUH+B+AQ158r8BOnwweRKX9gZUOtMDQPM/uXo6PUiruMm/LvWKCUQptYnyCW1cTYZVjJnadEFKGb7E2X7wNW/gHJ9b3/vHAvHp9td7iVSEWr8I/7ON0vlEMpS3FFrJZKXG5QfIE9R5gcVCeuuaQSJ8dudjXs6rIbbTWyKNsmcchO9CTwdQon8b4uNITZtwUnJqymjIvTvdoO7mFd8nHzYXqXD9eyYPRn7uWq4r9Be+JGbIx/EwC9KbY7eLHbI4jlxPnCNNgTuno4OtyHamprwZQT0qO9quD7QFF5EX6sKs2AlIfuUeumKHCyzICxsEX+4FCJmZWHyC2EGABhMvMnhv93wcfYGZTQfqFr70SdjWVc9n0r/GLA/3izvY0PEtyj+tjabzao3zH5a864Y4j/zN4uHGAQynrICyfPdNbcclTQFclhtktXThn1nuwRf/uhZe7S2qk8gb1fRgcTUEVXJ5qic82KOgxHaatrmL+El50ZcnnfVLokuQ80iAbp93yq+Aip2T5wY8j7Wf6e8xAWXs5IcsdgS2VfGM5tDla43HuznPBwnPTxVeuBG/v99SsL3PqzW3vP5/NL88h/CC1SUayQGcpjDndc3wQhZpqQLJAYfuKcNxo3TnOFoV8bIA1DkQ4i/jbRiQgcN1YoXK0R1ZJ46Ggd89gc7zlCUB3CcC+iD7JJO0hqJtnFyqFR8JQN6k4/ejwQ4rrOJNgCvuvMqiCwOzqzuHmfX/+xHAg0BWfg6mJ0BjopiQQqz+QUm+LU3B8bFGdZ8auWdio7tyPyG3xkla79s/hy2NeQ0zXq5BgDUysE1O3BO5KJIprZ5XzMWFfdqeB+B5LaltB14zDAdQ2NuD6Y5mUbQtk3Wf2NKHik8eA/s32ZnUZIBKfm2vp/xDo44iTcXuBp85Ytd4Ov8rG8SNnkT6a0qbpnue9MLKGd1p2+Py/hzOuoE8DajQg+6j+ApffXrqlUnrf6HxuANSUxAXAvh0hoNdG1x4+SstSk9L7XdmV9eWRXFy5yNMUTJNpdIasOfYslGRUC6AHhGlTAh3l1TGVdPVn6ekbVUzJfHBrBKSQ43kIOmzumM7121yzkBAtHtLFQYVVOP3onYSNXhcewGH9wNiivE2o8Pm1sG9rbstYrGk+aOYGIRh2Nq3CvQ4w9YDg7KGH34lwo3rKiHG0rOCZI8Gn5YkHCCc/d1S3wy08jjKO49yljiuTWz2B9TpLZPYJ/z5hm4WpN0QSG7GS+FVFpG7iJdLJT/lltV+3nOyM9qCxCVi/HTDzUFPVZZfOy5wc2SPllROI+G+z9/vSL/QTNQHF8AcP7eEgG00OywTtuf8tTptxXeKKnM+2eSr4O4TNQBZFcwFuK+65S7thhM7x927s8Aln5J5+gycptlAhF4ZjLHjgo2y63pTpw951vYPJy7ac3yUh6ITGhysqS1qtH8DbVvPvcSUEgxtefNPckZysS90GZ/YT3zwTo4Mj/NSiw+zp5DeTCKp3MfQBAn8o6AiJOqYijMXBsUdNUo5XEqW7SCFawZ5Dw+1zR5Fi5CDY5Egi/EC/OUXVhmgNY7k57JwMqiyKns9L4IroJIZksbw6ViZgcB+OjXF7s4DLCdM47aGheJQQTC19KjiAoG7Eg170BDlOSYHRPV9894sMY1tvbHhG/7Zmf9IVqahiTJ8zskYjGHG6enJnykmqr5+qRxrbPou7RAZ/q05y9EaH4KwJS5q95nB4/Q7lki90c+3VDQm3P20OaNE2fAKw0YO8mTwAlmOxpIAqqUJqQVA7IJHSvfYOdDBuWAA8s/xBJwFOMrWDh0ABXDie/84PAt72+3Bxlff9Lg+LgpRw68snah+XAOAEVwpQHNzhv5GDYuwQigGY+udyvAUl/tuOQfAR/NRJUUTR7vihV9MOJcj8vmMSYdVT3x+PlsE9mR7EC8mYSorjpMBCzRA+sJnlIoY+qeYX7wje/bfcuaKECjTCri4Pgzubd7iI0aEGjla/TGK5DZmNy4Uhe0+Q2AnOzMyZCBw3A4qzBSzDdUELzcplP4yPaXK/AXERd3J97k+G+gSM7ya7Ofkq9WiCa/3EMWobILP48WN5waVo1UWeO+M5KxA3MS3Cf0bxlt/F/Erci2jecfJ5+zC9XLIFQxD94bRGOlJ0X5QbQdVWhS1fBA79lO4jjEc6VFr2hQ9Avu9mX4u/i6mgQXu6Q4X6z5HpnCPsIEMqiqu6Dq2g8+2RPd2HBAv97RoCYEhTUH5QR5WeZpr/+3JXKEFF8VKgh7FDZLEP/j/by8UDjvVRO1k1B6PnJ1gd9QIn+pjCywtQITqIKd+Oh1eNOXe78OqA+r+eRI6bFPz/6F+9so8tNDWv7oaGeOUJkiBtW0ZHNDlkYC9jg5DqMV0xFmR6FxcphurAiDbrs1Gtzl1lreNkS0a2NRAoMLujvNi3u1+v9O4+rfdJZF+RPVJnz/uw4NXVFcIfzuOEz1g6WmCONX37a95Yg2/oEG7oO3FMs2/7i45n1g1A7OTkivcS2pO9D/YF9Yk37Fgx7zmcdkQRsu/c5C+bGNTZe5bR60NlPtSW2FXV/cdiV6xrx/uPlRRD1tGeCmheuvJC3W0m59ThJnFq0Fek8eei9WcNzNymdUqdUt+Qz1lKzrfDFilVY5LT5S8NaLXYkK5jKk1m+EzHzlmeR+ROBRI5YlueSr8OKOwnsxFOws6gTX9GFsF8J4oKqgnAItt6Prep/+zr48/ygafCertaIX/5u8207MdEfVmwWlKOaAZEKonKlZbOoZo2ChU42MvMdOb4GeA5U7kQXB8JkBC+xrFTcwkwItj+Khq5+s87wVnX35JgkvdyjGw/XPRvv4vqL9kkqh9GdRSN1trDq0KPH9CvUHpVqqCyNVjUjaGSeqY5+ZMK3YmCiHDKcAj4pneqWohMA+uY7HQny9WgK329cR+WWZY/0fgM4giYWRdY4xutphSr76w3QakweX+ro5Re7t1I3fuW3j/IQJRCwOrro0bFR39P69KZYncSZceqquSRlwcXmR43noqQramz9L8ZRsM4AP2yXcQwnNvosP6N0q/HKHq6N0tT2YU3YaEcB9hvKaqw2Ih40zH/dF/cdvYCQru9zPLpJg9oF7uPeuXG+oZmBjgbi3uVIotxPYUvTIln/IU/g+K3HUVI7OQvZjc2sBuwrknLmG4bJj8/5qbqa39wJoAiG9srlhLdGEKGSJz+y1Y0QVwHM/9eb1pPCaprf3AmgCIb2yuWEt0YQoZJNCou13CbUvhuwWUZPYA/2RWWaeK3PZs8o6bVN4CoV0grbclP32IF0Iuvu+QDALUPavC3OW/LgguANo0fuWFbIeGcM4meskDu+f7izMrAfL0wEg0K1pw32d+03ys6+0/aawTq/YtmquSIuYKJjIZz25sccliyq2vsbHa5Y71+hQZX85TCY2e7FUzc10wItGg7xXPMUVUh1OjL7bJ1EGzmEfntzcCw7tv91R06JkZTbBIbY1y+vMvaGqCpFasireS9RN6AsErGFoeF3PZEHEWjcXKK7B5Vf/Urlyd0Xm0ECTPhfxsIX8/2gPHZRyP/zoYNbe8/n80vzyH8ILVJRrJAZymMOd1zfBCFmmpAskBh+4pw3GjdOc4WhXxsgDUORDijcP6NgYADo5Xqnfd+DTMzDbmfGHnq1kbBeuE1uG28TC0+3bdWZfgo4PVTtMYNjJoWeElLg04KwECNmQL7EflHBNotRhcextBgpD6OfSHwua+YW4PN6fLWE9w4SzIA4oP9yeqHhIsqbeMdrdHcwIU+2nfLEZ0lh+HVEEjIuwTM7aO1aWA+J5qgBqOhXGfxK0kjLjd7prRKdRrwe5XyjT4+Doqpb/BXP7yCeZYZFZBMrwCFwO4dqmIvtOsR8GWgm9DVUcZJOLLyEACJ0PnbXuaWitKolQkZi6lxaCfWe0QIBdBL+wjykUYyLgeRojpbZdDXfpC7qSy2ey+1EYmEjqo29yqslIJIoGf1ZOgjZ51fWc1jW+QP9lpoRjK34Ew0puBuAqxxEruv9yP01cU9/CpTyAIGHgpGUxlHMyC2pPcJy66BpiCtfr/W69K9wbvFU/rUq+ueq8z3akOrE6YYWbYlFfmmlQT+sRXoIJto8AQ+8uXJYE+nbVt6e9g0GrFTHJ7OrVvhIu4ZSQi0XAz7LDNSOLWPZWrwJXp2G34JJhMA2YyUM3jp93uAE7Fdf+PfQ3mAqAhQHv6xvgW16obqk82Osm4lswiEySSN2GLFnod51AKdk3uZZL+mv3o+VfWRDPxZBrYz1Pw2EBhKGBHj+CBtXYPfFS43YbVhbv+9Xp/ol1SlIT1YEjwS9HAxjSWBsU3nhxQCzaNM/VRzXFR5SSAbaRX7cL/on6Y85MVhBfAgw4=");
                        customTempUrl.Add("https://template-content.example/template-open?templateCode=test76130");
                        customTempUrl.Add("https://template-content.example/template-open?templateCode=test76130");
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        arrCustomData.Add(JObject.Parse("{\"text\":\"文本变量传值\",\"first\":{\"secord\":\"二级json数据\"},\"barcode\":\"112345678 \",\"qrcode\":\"http://www.demo-shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}"));
                        // CreateTelegramV2 takes both URL lists first and then the two data
                        // arrays, a different order from CreateTelegramV1.
                        jDemo = CreateTelegramV2(tempUrl,customTempUrl, arrPrintData, arrCustomData);
                        break;
                    default:
                        break;
                }
                // ?. yields null for an unmatched index, and assigning null to Text leaves the box
                // empty. Setting Text here does not raise the radio or printer handlers.
                txtText.Text = jDemo?.ToString();
            }
            catch (Exception err)
            {
                // Build errors are written into txtText, the request box, not into txtMsg.
                txtText.Text = err.ToString();
            }
        }

     
       

        /// <summary>
        /// 打印类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnPrint_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both radios when the choice moves, on the one losing the
            // check and the one gaining it; testing Checked lets only the newly chosen button
            // rewrite the text. Empty text is skipped.
            if (rbtnPrint.Checked && !string.IsNullOrEmpty(txtText.Text))
            {
                try
                {
                    // Text that is not a JSON object throws and is dropped by the empty catch,
                    // leaving the box unchanged, so hand-typed partial JSON is never overwritten
                    // here.
                    JObject jData = JObject.Parse(txtText.Text);

                    // Only requests that already have orderType are touched, and the printer-list
                    // request keeps its type. Example: orderType "PRE_View:multi" becomes "Print",
                    // while "GET_Printers" stays.
                    if (jData.ContainsKey("orderType") && jData["orderType"].ToString() != "GET_Printers")
                    {
                        jData["orderType"] = "Print";
                        // Writing back reprints the whole request with indentation, replacing any
                        // hand formatting.
                        txtText.Text = jData.ToString();
                    }

                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// 预览类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnPreview_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of rbtnPrint_CheckedChanged; the Checked test again stops the button that was
            // just unchecked from writing.
            if (rbtnPreview.Checked && !string.IsNullOrEmpty(txtText.Text))
            {
                try
                {
                    JObject jData = JObject.Parse(txtText.Text);

                    if (jData.ContainsKey("orderType") && jData["orderType"].ToString() != "GET_Printers")
                    {
                        // Same string as getOrderType's fallback, so a built request and a
                        // rewritten one agree.
                        jData["orderType"] = "PRE_View:multi";
                        txtText.Text = jData.ToString();
                    }

                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// 更改打印机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbPriners_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only text is skipped here through Trim, unlike the radio handlers, which
            // test the untrimmed text.
            if (!string.IsNullOrEmpty(txtText.Text.Trim()))
            {
                try
                {
                    JObject jsonMsg = JObject.Parse(txtText.Text);
                    // Only requests with a parameters key are updated, so the printer-list request
                    // stays as it is. Both builders keep printName directly under parameters, so
                    // one assignment serves V1 and V2 requests.
                    if (jsonMsg.ContainsKey("parameters"))
                    {
                        // If parameters is not an object, the indexer throws and the empty catch
                        // leaves the text unchanged.
                        jsonMsg["parameters"]["printName"] = cbbPriners.Text;
                        // Reprints the whole request with indentation, as the radio handlers do.
                        txtText.Text = jsonMsg.ToString();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// 创建请求报文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreateTelegram_Click(object sender, EventArgs e)
        {
            CreateTelegramWin win = new CreateTelegramWin();
            // Opened modally with this form as owner; nothing from that window is read back here.
            win.ShowDialog(this);
        }

        /// <summary>
        /// Gives the same status text as ShowServiceStatus, on demand. The click already runs on
        /// the UI thread, so BeginInvoke only defers the update to the next pass of the message
        /// loop.
        /// </summary>
        private void btnServiceStatus_Click(object sender, EventArgs e)
        {
            txtMsg.BeginInvoke(new Action(() => {
                txtMsg.Text = "websocket service status:【" + wsc.IsAlive.ToString() + "】";
            }));
        }
    }
}
