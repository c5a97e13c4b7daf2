/*
 * Produces one resolved template string from a JSON print template and JSON print data, and
 * resolves data fields and scripts for template items. CombineTemplateContentAndPrintData parses
 * both inputs and can swap the data for its newPrintData part. It copies sortValue onto html and
 * stable items, stores the template's jcloudEnums, passes the items through MergeTemplateAndData
 * and appends optional custom items. GetValue walks dotted paths with int, date and jcloudEnums
 * filters, and the last of these needs a prior combine call. GetScriptData runs scripts,
 * substituting @{...} placeholders through GetValue, and ProcessJtableScript applies it to table
 * cells.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.JsEngine;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class PrintDataHandler
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);

        /// <summary>
        /// Enum lookup tables taken from the template's "jcloudEnums" property on each combine
        /// call. The field is null until then, or when the template has none, and in that case
        /// GetValue's jcloudEnums filter keeps values unchanged.
        /// </summary>
        private JObject jcloudEnums;

        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// When set through SetNewPrintDataFlag, the print data must carry a "newPrintData" member,
        /// whose content replaces the whole data object.
        /// </summary>
        private bool useNewPrintData = false;

        public bool SetNewPrintDataFlag
        {
            set { this.useNewPrintData = value; }
        }

        public PrintDataHandler()
        {

        }

        /// <summary>
        /// 合并模板与数据
        /// </summary>
        /// <param name="tmplate"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string CombineTemplateContentAndPrintData(string tmplate, string data, string customTemplate, string customData)
        {
            // Every exception in this method is caught by the outer handler and rethrown as
            // PrintException JDE0000700, with the original as inner exception. This includes the
            // empty-argument checks and the JDE0008000 wrap below, so callers see that one code
            // for any failure here.
            string strResultTemplate = "";
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // 1.验证模板参数
                if (string.IsNullOrEmpty(tmplate))
                {
                    logger.Error("Template data is null.");
                    throw new PrintException("JDE0000600");
                }

                // 2.验证数据参数
                if (string.IsNullOrEmpty(data))
                {
                    logger.Error("Print data is null.");
                    throw new PrintException("JDE0001000", "打印数据不能为空");
                }

                // The data must be a JSON object. A JSON array or invalid JSON fails the parse or
                // cast and ends in the JDE0000700 wrap.
                JObject bodyData = (JObject)JsonConvert.DeserializeObject(data);
                if (useNewPrintData)
                {
                    if (bodyData.ContainsKey("newPrintData"))
                    {
                        // The member is turned into text and parsed again. It may therefore be a
                        // nested object or a string holding JSON object text.
                        bodyData = JObject.Parse(bodyData["newPrintData"]?.ToString());
                    }
                    else
                    {
                        // This is a plain Exception rather than a PrintException, and the outer
                        // catch still wraps it as JDE0000700.
                        throw new Exception("JDE0007000");
                    }
                }

                JObject objResult = new JObject();

                try
                {
                    objResult = (JObject)JsonConvert.DeserializeObject(tmplate);

                }
                catch (Exception ex)
                {
                    throw new PrintException("JDE0000700", ex);
                }
                // A non-empty sortValue is copied onto every item whose type is exactly "html" or
                // "stable", and other items are untouched. An "items" array is needed whenever
                // sortValue is set.
                string strSortValue = objResult["sortValue"]?.ToString();
                JArray templateArray = (JArray)objResult["items"];
                if (!string.IsNullOrEmpty(strSortValue))
                {
                    logger.Info("Begin to set template sortVaule to table.");
                    for (int i = 0; i < templateArray.Count; i++)
                    {
                        JToken type = templateArray[i]["type"];
                        if ("html" == type.ToString() || "stable" == type.ToString())
                        {
                            templateArray[i]["sortValue"] = strSortValue;
                        }
                    }
                    logger.Info("End to set template sortVaule to table.");
                }
                // Stored for later GetValue calls. A value here that is not a JSON object fails
                // the cast.
                jcloudEnums = (JObject)objResult["jcloudEnums"];

                // 处理模板和数据给globalDatas
                JArray globalTemplateArray = templateArray;

                try
                {
                    this.MergeTemplateAndData(ref globalTemplateArray, bodyData);
                }
                catch (Exception e)
                {
                    logger.Error("Process printData error:" + e.Message);
                    throw new PrintException("JDE0008000", e);       // 转换数据时出错
                }

                // Custom content is used only when both the custom template and the custom data
                // are non-empty. Otherwise only the main items are written back.
                if (!string.IsNullOrEmpty(customTemplate) && !string.IsNullOrEmpty(customData))
                {
                    JObject CustomTemplateObj = (JObject)JsonConvert.DeserializeObject(customTemplate);

                    JArray CustomTemplateArray = (JArray)CustomTemplateObj["items"];


                    JObject CustomDataObj = (JObject)JsonConvert.DeserializeObject(customData);

                    // Unlike the main merge, errors here are only logged, and the custom items are
                    // still appended as they are.
                    try
                    {
                        this.MergeTemplateAndData(ref CustomTemplateArray, CustomDataObj);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Process customData error:" + e.Message);
                    }

                    // JArray.Merge with default settings concatenates, so the custom items follow
                    // the main ones: main [A,B] plus custom [C] gives [A,B,C].
                    globalTemplateArray.Merge(CustomTemplateArray);
                }

                // Every other template property, such as sortValue and jcloudEnums, stays in
                // objResult, which is then serialised with indentation.
                objResult["items"] = globalTemplateArray;
                sw.Stop();
                strResultTemplate = objResult.ToString();
            }
            catch (Exception ex)
            {
                logger.Error("Merge template data error:" + ex.Message);
                throw new PrintException("JDE0000700", ex);       // 模板解析异常
            }
            return strResultTemplate;
        }

        /// <summary>
        /// 合并 template和 data
        /// </summary>
        /// <param name="arrays"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        private void MergeTemplateAndData(ref JArray arrays, JObject datas)
        {
            var dictionary = new Dictionary<string, string>
            {
                { "wallBillCode","" },
                { "parentWaybillCode","" },
            };
        }

        /// <summary>
        /// 处理JS脚本数据
        /// </summary>
        /// <param name="scriptContent"></param>
        /// <param name="datas"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetScriptData(string scriptContent, JObject datas, JToken item)
        {
            // Runs scriptContent in one of two modes. Without "@{", the script runs as it is, with
            // the data object and, if given, the current item added to the engine context.
            // Otherwise each @{path} is replaced by the JSON form of the value GetValue finds, and
            // the resulting text runs. The item is not used in that mode.
            string resultStr = "";

            try
            {
                JavaScriptEngine javaScriptEngine = new JavaScriptEngine();
                //检查scriptContent是否包含@{，如果有则表明格式为：@{var02}===@{var03}
                //否则为格式：function(){if(var02===1){return var03;}else if(var02===2) {return var04;} else {return "TEST";}}()
                if (!scriptContent.Contains("@{"))
                {
                    //添加数据到脚本上下文数据
                    javaScriptEngine.AddDataToContext(datas);

                    //添加子项数据到环境
                    if (item != null)
                    {
                        javaScriptEngine.AddItemContext(item);
                    }

                    resultStr = javaScriptEngine.ExecuteFunction(scriptContent);
                }
                else
                {
                    // Matches "@{", then word characters, dots, commas, hyphens, colons or
                    // whitespace, then a closing brace. Filter suffixes such as
                    // @{time,date,yyyy-MM-dd HH:mm} are therefore captured whole.
                    Regex reg = new Regex(@"\@\{[\w\.\,\-\:\s]+\}");
                    bool v = reg.IsMatch(scriptContent);
                    MatchCollection result = reg.Matches(scriptContent);

                    int k = result.Count;
                    for (int i = 0; i < result.Count; i++)
                    {
                        string str = result[i].Value;
                        // Values go in as JSON: with datas {"a":{"b":"x"}}, @{a.b}==="x" becomes
                        // "x"==="x". A path that resolves to null leaves its placeholder in the
                        // text. string.Replace substitutes every repeat of the same placeholder at
                        // once.
                        string filedName = str.Replace("@{", "").Replace("}", "");
                        GetValue(filedName, datas, out JToken value);
                        if (value != null)    //取得赋值后的参数
                        {
                            scriptContent = scriptContent.Replace(str, JsonConvert.SerializeObject(value));
                        }
                    }
                    //启用JS引擎处理脚本
                    resultStr = javaScriptEngine.ExecuteFunction(scriptContent);
                }
            }
            catch (Exception e)
            {
                logger.Error("gsr error:" + e.Message);
                // Errors are logged and rethrown unchanged. ProcessJtableScript, for one, turns
                // them into an empty cell value.
                throw;
            }
            return resultStr;
        }

        /// <summary>
        /// 处理一般表格脚本
        /// </summary>
        /// <param name="jo"></param>
        private JToken ProcessJtableScript(JToken jo, JObject datas)
        {
            // Expects an array of rows, each row an array of objects that each carry a "children"
            // array of cells, and any other shape fails a cast. Each cell with a non-empty
            // "script" is replaced by the JSON object its script returns. The array is changed in
            // place and returned.
            JArray array = (JArray)jo;
            foreach (JArray item in array)
            {
                foreach (JObject jsonObject in item)
                {

                    var children = jsonObject["children"];

                    if (((JArray)children).Count > 0)
                    {
                        for (int i = 0; i < ((JArray)children).Count; i++)
                        {
                            JObject cell = (JObject)children[i];
                            string scriptContent = cell["script"] == null ? "" : cell["script"].ToString();
                            if (!string.IsNullOrEmpty(scriptContent))
                            {
                                try
                                {
                                    string srData = GetScriptData(scriptContent, datas, cell);
                                    children[i] = JObject.Parse(srData);
                                }
                                catch (Exception)
                                {
                                    // If the script or the parsing of its output fails, the
                                    // original cell stays and only its value is cleared.
                                    children[i]["value"] = "";   //记录取值异常的table中的某一个单元格
                                }
                            }
                        }
                    }
                }
            }
            return jo;
        }

        /// <summary>
        /// 获取值filters参数格式比如  =filterName=ifnull+fn
        /// </summary>
        /// <param name="filedName"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public JToken GetValue(string filedName, JToken datas, out JToken filedVal)
        {
            // The result is returned and also given through filedVal. Null data, or data whose
            // text is empty, gives null. This also ends a dotted walk when an intermediate member
            // is missing.
            try
            {
                if (datas == null || datas.ToString() == "")
                {
                    filedVal = null;
                    return null;
                }

                // A dotted path without filters is split at the first dot and resolved recursively
                // on the child. For example, "order.receiver.name" reads datas["order"] and then
                // resolves "receiver.name" inside it.
                if (filedName.Contains(".") && !filedName.Contains(","))
                {
                    var tag = filedName.Substring(0, filedName.IndexOf('.'));
                    var type = datas[tag];
                    var exp = filedName.Substring(filedName.IndexOf('.') + 1);
                    GetValue(exp, type, out JToken value);
                    filedVal = value;
                }
                else
                {
                    // With commas, the first part is the path (dots still allowed) and the later
                    // parts name a filter. With four or more parts only the path is used, and an
                    // empty value skips every filter.
                    var arrs = filedName.Split(',');
                    filedName = arrs[0];
                    if (filedName.Contains("."))
                    {
                        var tag = filedName.Substring(0, filedName.IndexOf('.'));
                        var type = datas[tag];
                        var exp = filedName.Substring(filedName.IndexOf('.') + 1);
                        GetValue(exp, type, out JToken value);
                        filedVal = value;
                    }
                    else
                    {
                        filedVal = datas[filedName];
                    }


                    if (arrs.Length == 2 && !string.IsNullOrEmpty(filedVal?.ToString()))
                    {

                        string type = arrs[1];
                        switch (type.ToLower())
                        {
                            case "int":
                                // Parses the text as a float and truncates toward zero, so "12.9"
                                // becomes 12. This two-part type is matched case-insensitively,
                                // while the three-part filters below are case-sensitive.
                                filedVal = (int)Convert.ToSingle(filedVal?.ToString());
                                break;
                        }
                    }
                    if (arrs.Length == 3 && filedVal != null && !string.IsNullOrEmpty(filedVal.ToString()))
                    {
                        string type = arrs[1];
                        string exp = arrs[2];
                        switch (type)
                        {
                            case "date":
                                DateTime d;
                                try
                                {
                                    // Numeric values are taken as Unix milliseconds, cut to whole
                                    // seconds and converted by TextDataProcessUtil.GetDateTime. A
                                    // non-integer value, or seconds that do not fit in an int,
                                    // fall back to Convert.ToDateTime, so date strings work too.
                                    d = TextDataProcessUtil.GetDateTime(Convert.ToInt32(Convert.ToInt64(filedVal.ToString()) / 1000));
                                }
                                catch (Exception)
                                {
                                    d = Convert.ToDateTime(filedVal);
                                }

                                // The third part is a .NET format string, so
                                // "createTime,date,yyyy-MM-dd" yields year-month-day text.
                                filedVal = d.ToString(exp);


                                break;
                            case "jcloudEnums":
                                if (jcloudEnums != null)
                                {
                                    // The third part is a path inside jcloudEnums, and the current
                                    // value's text is used as the key there. For example,
                                    // "status,jcloudEnums,orderStatus" with status 2 returns
                                    // jcloudEnums["orderStatus"]["2"], or null if that key is
                                    // absent.
                                    GetValue(exp, jcloudEnums, out JToken value);
                                    if (value != null)
                                    {
                                        filedVal = value[filedVal.ToString()];
                                    }
                                }
                                break;
                        }
                    }
                }
                return filedVal;
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Any failure, such as indexing an array by name, returns the text "--" instead of
                // throwing.
                filedVal = "--";
                return filedVal;
            }
        }
    }
}
