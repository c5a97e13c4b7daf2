/*
 * Fills a print template (JSON) with order data (JSON) and returns the filled template as JSON
 * text. MergeOrderAndTemplateData parses both inputs and hands the template's items array to
 * ProcessJArray. ProcessJArray binds each item's @{field} placeholders through getContentMulti,
 * ProcessTable2 (HTML tables) or ProcessJTableBody and ProcessJTableHFS (jtable grids), then runs
 * item scripts through JavaScriptEngine. Every field lookup ends in GetValue2, which reads a
 * JSONPath plus optional ",type,format" suffixes and consults the jcloudEnums table that
 * MergeOrderAndTemplateData stores on the instance first. Cells written as cscript[...] are
 * compiled as C# with CSScript and kept in a static cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.JsEngine;
using System.Text.RegularExpressions;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using HtmlAgilityPack;
using TELVOVIO.OpenCloudPrint.Model;
using CSScriptLibrary;
using TELVOVIO.OpenCloudPrint.PrintClient.carriers;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Processd
{
    /// <summary>
    /// Holds per-merge state in instance fields: jcloudEnums is overwritten by every
    /// MergeOrderAndTemplateData call and read during lookups, so two merges running at once on one
    /// instance would share that table.
    /// </summary>
    class ProcessData
    {
        /// <summary>
        /// Static, so the log4net configuration under Config in the application base directory is
        /// loaded once for all instances.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Consulted by getContentMulti before the generic lookup; it can map a placeholder to a
        /// carrier-specific field, and for transportMode it can change the item's type.
        /// </summary>
        private JDCarrier jDCarrier = new JDCarrier();
        //每段C#脚本只编译一次，编译出的程序集无法卸载
        private static ConcurrentDictionary<string, AsmHelper> cscriptCache = new ConcurrentDictionary<string, AsmHelper>();
        /// <summary>
        /// When true, MergeOrderAndTemplateData binds against the object stored under the data's
        /// newPrintData key instead of the top-level data.
        /// </summary>
        public bool useNewPrintData = false;//是否使用新的打印数据协议（newPrintData）

        /// <summary>
        /// 合并模板数据
        /// </summary>
        /// <param name="tmplate">模板信息</param>
        /// <param name="data">打印数据</param>
        /// <param name="customTemplate">定制模板信息</param>
        /// <param name="customData">定制打印数据</param>
        /// <returns></returns>
        public string MergeOrderAndTemplateData(string tmplate, string data, string customTemplate, string customData)
        {
            // Every failure path below ends in an exception, so a returned value is always the
            // serialized template with its processed items.
            string result = "";
            try
            {
                SettingUtil.DebugLogRecord("Merge template and data begin...");
                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                // The template is checked before the data, so when both are empty the caller gets
                // the template error code.
                if (String.IsNullOrEmpty(tmplate))
                {
                    logger.Error("Template data is null.");
                    throw new PrintException("JDE0000600");
                }
                if(String.IsNullOrEmpty(data))
                {
                    logger.Error("Print data is null.");
                    throw new PrintException("JDE0001000", "打印数据不能为空");
                }
                // The data must be a JSON object; an array or scalar fails this cast and reaches
                // the outer catch, where it is wrapped as JDE0009000.
                JObject jodata = (JObject)JsonConvert.DeserializeObject(data);
                // newPrintData may hold either an object or a JSON string (ProcessAddDataJObject
                // stores it as a string), and ToString followed by JObject.Parse accepts both.
                if (useNewPrintData)
                {
                    //detect "newPrintData" key in jsonObject
                    if (jodata.ContainsKey("newPrintData"))
                    {
                        //Get newPrintData value then convert it to JObject
                        jodata = JObject.Parse(jodata["newPrintData"]?.ToString());
                    }
                    else
                    {
                        // The message starts with "JDE", so the outer catch rethrows this
                        // exception as it is instead of wrapping it.
                        throw new System.Exception("JDE0007000");
                    }
                }
                JObject jotmp = new JObject();
                // Both a parse failure and a template that is valid JSON but not an object are
                // reported as JDE0000700.
                try
                {
                    jotmp = (JObject)JsonConvert.DeserializeObject(tmplate);
                }
                catch (Exception e)
                {
                    throw new PrintException("JDE0000700", e);
                }

                // A template-level sortValue is copied onto every html and stable item, because
                // ProcessJArray reads it per item when it calls ProcessTable2 to sort embedded
                // table rows.
                string sortValue = jotmp["sortValue"]?.ToString();

                //遍历并处理模板数据
                JArray jsources = (JArray)jotmp["items"];
                if (!string.IsNullOrEmpty(sortValue))
                {
                    logger.Info("Begin to set template sortVaule to table.");
                    for (int i = 0; i < jsources.Count; i++)
                    {
                        // Every item must have a type; an item without one fails here and surfaces
                        // as JDE0009000.
                        JToken itemtype = jsources[i]["type"];
                        if ("html" == itemtype.ToString() || "stable" == itemtype.ToString())
                        {
                            jsources[i]["sortValue"] = sortValue;
                        }
                    }
                    logger.Info("End to set template sortVaule to table.");
                }
                // Must be set before ProcessJArray runs, because GetValue2's "jcloudenums"
                // conversion reads this field; a template without the key sets it to null, which
                // turns that conversion off for this merge.
                jcloudEnums = (JObject)jotmp["jcloudEnums"];
                try
                {
                    // enumValues maps a field name to an object that translates raw values into
                    // display text; it may be absent, and null is passed on.
                    JObject enumValues = (JObject)jotmp["enumValues"];
                    ProcessJArray(ref jsources, jodata, enumValues);
                }
                catch (Exception e)
                {
                    logger.Error("Process printData error:" + e.Message);
                    throw new PrintException("JDE0008000", e);
                }

                // Custom items are handled only when both custom strings are non-empty. They use
                // the main template's jcloudEnums, and a processing error is only logged, so
                // partly bound custom items are still appended. JArray.Merge with default settings
                // concatenates, so custom items follow the main ones. Parse errors in the custom
                // JSON are not caught here and become JDE0009000.
                if (!string.IsNullOrEmpty(customTemplate) && !string.IsNullOrEmpty(customData))
                {
                    JObject jocustmp = (JObject)JsonConvert.DeserializeObject(customTemplate);
                    JArray custmpsources = (JArray)jocustmp["items"];
                    JObject jocusdata = (JObject)JsonConvert.DeserializeObject(customData);
                    try
                    {
                        JObject enumValues = (JObject)jocustmp["enumValues"];
                        ProcessJArray(ref custmpsources, jocusdata, enumValues);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Process customData error:" + e.Message);
                    }
                    //合并主模板数据和定制模板数据
                    jsources.Merge(custmpsources);
                }

                //处理模板的jsonmodel中的其他属性
                //页眉页脚是否隐藏
                string hideidnetity = jotmp["hideIdentity"]?.ToString();
                // Identity marks are added when the cached "showIdentify" setting is "1" and the
                // template does not set hideIdentity to "1". Each mark is a small text item with
                // fixed styling. Six are placed: three down the left edge (design x 8) and three
                // down the right edge (template width minus design 20), at design y 624, design y
                // 996, and template height minus design 44.
                if (CachUtile.GetValue("showIdentify") == "1" && hideidnetity != "1")
                {//增加标记    
                    // Left column, upper mark; design coordinates pass through UnitTransform so
                    // they share the print unit used for the template's own width and height.
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + (UnitTransform.TransDesignUnitToPrintUnit("8").ToString()) + ",\"top\":" + (UnitTransform.TransDesignUnitToPrintUnit("624").ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + (UnitTransform.TransDesignUnitToPrintUnit("8").ToString()) + ",\"top\":" + (UnitTransform.TransDesignUnitToPrintUnit("996").ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));
                    // Uses the template's height, so a template without width or height fails here
                    // and surfaces as JDE0009000.
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + (UnitTransform.TransDesignUnitToPrintUnit("8").ToString()) + ",\"top\":" + ((UnitTransform.StrDataTransToPrintUnit(jotmp["height"].ToString()) - UnitTransform.TransDesignUnitToPrintUnit("44")).ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));

                    // Right column: the left offset is the template width converted to print
                    // units, minus design 20.
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + ((UnitTransform.StrDataTransToPrintUnit(jotmp["width"].ToString()) - UnitTransform.TransDesignUnitToPrintUnit("20")).ToString()) + ",\"top\":" + (UnitTransform.TransDesignUnitToPrintUnit("624").ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + ((UnitTransform.StrDataTransToPrintUnit(jotmp["width"].ToString()) - UnitTransform.TransDesignUnitToPrintUnit("20")).ToString()) + ",\"top\":" + (UnitTransform.TransDesignUnitToPrintUnit("996").ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));
                    jsources.Add(JToken.Parse("{\"type\":\"text\",\"alwaysRender\":\"1\",\"getBlur\":true,\"width\":7.87,\"height\":7.87,\"left\":" + ((UnitTransform.StrDataTransToPrintUnit(jotmp["width"].ToString()) - UnitTransform.TransDesignUnitToPrintUnit("20")).ToString()) + ",\"top\":" + ((UnitTransform.StrDataTransToPrintUnit(jotmp["height"].ToString()) - UnitTransform.TransDesignUnitToPrintUnit("44")).ToString()) + ",\"rotate\":0,\"alpha\":255,\"fontSize\":6.3,\"letterSpacing\":0,\"lineHeight\":16,\"fontWeight\":\"normal\",\"writingMode\":\"lr\",\"fontStyle\":\"normal\",\"textDecoration\":\"none\",\"whiteSpace\":\"compress-wrap\",\"alignItem\":\"flex-start\",\"justifyContent\":\"flex-start\",\"alias\":\"\",\"hasParent\":false,\"backgroundColor\":\"#ffffff\",\"index\":\"0\",\"fontName\":\"黑体\",\"foreColor\":\"#000000\",\"content\":\"3P\",\"alwaysRender\":\"1\"}"));
                }

                // Writes the processed array back into the template so that the serialized result
                // contains the bound items.
                jotmp["items"] = jsources;
                stopwatch.Stop();
                SettingUtil.DebugLogRecord(String.Format("Merge template and data finish, Duration [{0}]ms", stopwatch.ElapsedMilliseconds));
                result = jotmp.ToString();
            }
            catch (Exception e)
            {
                logger.Error("Merge template data error:" + e.Message);
                // Exceptions whose message already starts with "JDE" keep their code; any other
                // failure is reported as JDE0009000 with the original as inner exception.
                if (e.Message.StartsWith("JDE"))
                {
                    throw e;
                }
                else
                {
                    throw new PrintException("JDE0009000", e);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the cell scripts of one jtable section (lists, headers, footers or summaryRow). The
        /// section must be an array of rows, each row an array of cell objects that all carry a
        /// children array. A null section is returned unchanged.
        /// </summary>
        private JToken ProcessJtableScript(JToken jo, JObject datas)
        {
            if (jo != null)
            {
                JArray lists = (JArray)jo;
                foreach (JArray list in lists)
                {
                    foreach (JObject tjson in list)
                    {
                        JArray tj = (JArray)tjson["children"];
                        if (tj.Count > 0)
                        {
                            for (int i = 0; i < tj.Count; i++)
                            {
                                JObject child = (JObject)tj[i];
                                string scriptContent = child["script"] == null ? "" : child["script"].ToString();
                                if (!String.IsNullOrEmpty(scriptContent))
                                {
                                    try
                                    {
                                        // The script sees datas and the child cell as context;
                                        // whatever it returns must be a complete JSON object,
                                        // because it replaces the whole child.
                                        string extraInfoValue = getScriptResult(scriptContent, datas, child);
                                        // Replacing by index is safe here because the loop walks
                                        // indices rather than enumerating tj.
                                        tj[i] = JObject.Parse(extraInfoValue);
                                    }
                                    catch (Exception e)
                                    {
                                        // On any script or parse failure the original child stays,
                                        // with its value blanked.
                                        tj[i]["value"] = "";
                                    }

                                }
                            }
                        }
                    }
                }
            }

            return jo;
        }

        /// <summary>
        /// 逐一处理模板数据
        /// </summary>
        /// <param name="arrays"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public void ProcessJArray(ref JArray arrays, JObject datas, JObject enumValues = null)
        {
            // Records the codes bound into the child-number and parent-number labels, so that the
            // pass after the scripts can decide how those two labels are finally shown.
            Dictionary<string, string> wallParentCode = new Dictionary<string, string>() { { "wallBillCode", "" }, { "parentWaybillCode", "" } };
            //遍历每一个节点
            foreach (JObject jitem in arrays)
            {
                // Every item needs a type; an item without one throws, and the caller reports that
                // as JDE0008000.
                string type = jitem["type"].ToString();
                string content = jitem["content"] == null ? "" : jitem["content"].ToString();
                //jtable才需要对header和footer进行处理
                string jthead = jitem["headers"] == null ? "" : jitem["headers"].ToString();
                string jtfoot = jitem["footers"] == null ? "" : jitem["footers"].ToString();
                string jtsum = jitem["summaryRow"] == null ? "" : jitem["summaryRow"].ToString();
                //处理html实体字符
                content = HtmlEscapeCharacterReplace(content);
                // Entities are decoded and the text trimmed before placeholders are searched. For
                // example, "&nbsp;@{cODAmount}" becomes "@{cODAmount}", so the exact-match checks
                // further down still see it.
                jthead = HtmlEscapeCharacterReplace(jthead);
                jtfoot = HtmlEscapeCharacterReplace(jtfoot);
                jtsum = HtmlEscapeCharacterReplace(jtsum);

                //判断是否是jtable，如果是，则获取表格数据源绑定字段
                if ("jtable" == type.ToLower())
                {
                    // For a jtable the bound text is the lists JSON rather than content. Because
                    // it is reassigned after the entity pass, lists is bound without entity
                    // decoding.
                    content = jitem["lists"] == null ? "" : jitem["lists"].ToString();
                }

                // Defaults leave items without placeholders unchanged; for a jtable with no value
                // binding, newcontent keeps the lists text with its placeholders.
                string newcontent = content;
                string newjthead = jthead;
                string newjtfoot = jtfoot;
                //判断内容中是否包含订单数据绑定信息,并且类型不是html或者stable类型
                if (content.Contains("@{"))
                {
                    // html and stable items take the else branch and go through ProcessTable2.
                    // Note that ProcessTable2 returns "" when there is no table element, so such
                    // an item with placeholders but no table ends up with empty content.
                    if (content != "" && type != "html" && type != "stable")
                    {
                        if ("jtable" == type)
                        {
                            //处理jtable表格读取数据列表
                            string tableSource = jitem["value"]?.ToString();

                            //处理表格排序数据
                            List<TableSortAttributeDTO> sortDto = null;
                            // A missing sort key leaves sortDto null, and ProcessJTableBody then
                            // keeps the data order.
                            if (jitem.ContainsKey("sort"))
                            {
                                sortDto = JsonConvert.DeserializeObject<List<TableSortAttributeDTO>>(jitem["sort"].ToString());
                            }

                            //需要执行脚本
                            if (!String.IsNullOrEmpty(tableSource))
                            {
                                // A jtable-level script replaces datas itself for everything that
                                // follows: the later items in this loop and the script pass below
                                // all bind against the script's output. If the script fails, datas
                                // is left as it was.
                                string scriptContent = jitem["script"] == null ? "" : jitem["script"].ToString();
                                if (!String.IsNullOrEmpty(scriptContent))
                                {
                                    try
                                    {
                                        datas = JObject.Parse(getScriptResult(scriptContent, datas, jitem));
                                    }
                                    catch (Exception e)
                                    {

                                    }
                                }
                                // Body rows are repeated once per element of the array at
                                // tableSource. Headers, footers and the summary row are bound once
                                // against the whole data set, with their sum formulas computed
                                // over that array.
                                newcontent = ProcessJTableBody(content, datas, tableSource, enumValues, sortDto);
                                newjthead = ProcessJTableHFS(jthead, datas, tableSource);
                                newjtfoot = ProcessJTableHFS(jtfoot, datas, tableSource);
                                jtsum = ProcessJTableHFS(jtsum, datas, tableSource);
                            }
                        }
                        else
                        {
                            // type is passed by reference because the carrier lookup can switch it
                            // (for transportMode), and that value is written back to the item
                            // after the content.
                            newcontent = getContentMulti(content, datas, ref type, enumValues);
                        }

                        // Exact match only. The label and value are split at the full-width colon.
                        // With wallBillCode "W2", newcontent "子单号：W2" records "W2" and becomes
                        // "子单号：@{wallBillCode}-W2". The placeholder text is kept on purpose, so
                        // the pass after the scripts can find this item again.
                        if (content.Equals("子单号：@{wallBillCode}"))
                        {
                            wallParentCode["wallBillCode"] = newcontent.Split('：')[1];
                            newcontent = "子单号：@{wallBillCode}-" + newcontent.Split('：')[1];
                        }
                        // The same marker technique is used for the parent-number label. The
                        // recorded code is compared with the child code after all items have been
                        // processed.
                        if (content.Equals("母单号：@{parentWaybillCode}"))
                        {
                            wallParentCode["parentWaybillCode"] = newcontent.Split('：')[1];
                            newcontent = "母单号：@{parentWaybillCode}-" + newcontent.Split('：')[1];
                        }
                        // A COD amount that parses to a number above zero is replaced by the
                        // marker "CODAmount:Visible". Zero, negative or unparsable text keeps the
                        // raw value, so "0" stays "0" and "12.5" becomes the marker.
                        if (content.Equals("@{cODAmount}") && !String.IsNullOrEmpty(newcontent))
                        {

                            float codAount = 0;
                            try
                            {
                                codAount = Convert.ToSingle(newcontent);
                            }
                            catch (Exception e)
                            {

                            }
                            if (codAount > 0)
                            {
                                newcontent = "CODAmount:Visible";
                            }
                        }
                        // A payType of "1" becomes the fixed Chinese label. Any other value,
                        // including empty, becomes the "payTypeInvisible" marker.
                        if (content.Equals("@{payType}"))
                        {
                            if (newcontent.Equals("1"))
                            {
                                newcontent = "到付";
                            }
                            else
                            {
                                newcontent = "payTypeInvisible";
                            }
                        }
                    }
                    else
                    {
                        // Uses the sortValue that MergeOrderAndTemplateData copied onto html and
                        // stable items; it is null for other items.
                        string sortValue = jitem["sortValue"]?.ToString();
                        //PrintHeader和paintfooter 有可能是一个table标签
                        newcontent = ProcessTable2(content, datas, sortValue, enumValues);
                    }
                }
                //content赋值
                if (type != "jtable")
                {
                    // Non-jtable items always get content written back, so even items without
                    // placeholders end up with the entity-decoded, trimmed text.
                    jitem["content"] = newcontent;
                }
                else
                {//特殊处理jtable

                    // jtable sections are stored back as parsed arrays, so each bound string must
                    // still be valid JSON. The checks use the unbound header and footer text, but
                    // what gets parsed is the bound version.
                    if (!string.IsNullOrEmpty(newcontent))
                        jitem["lists"] = JArray.Parse(newcontent);
                    if (!string.IsNullOrEmpty(jthead))
                        jitem["headers"] = JArray.Parse(newjthead);
                    if (!string.IsNullOrEmpty(jtfoot))
                        jitem["footers"] = JArray.Parse(newjtfoot);
                    if (!string.IsNullOrEmpty(jtsum))
                        jitem["summaryRow"] = JArray.Parse(jtsum);
                }
                // Persists a type changed by the carrier lookup.
                jitem["type"] = type;
            }
            //处理事打印数据中存在的脚本处理，执行脚本 ，得到执行后的数据
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Scripts run only after every item has been bound, so each script sees its item's
            // final bound content through the item context, plus any datas changes made by a
            // jtable script.
            for (int i = 0; i < arrays.Count; i++)
            {
                JToken jo = arrays[i];
                string type = jo["type"]?.ToString();
                if (!type.Equals("jtable"))
                {
                    string scriptContent = jo["script"] == null ? "" : jo["script"].ToString();
                    if (!String.IsNullOrEmpty(scriptContent))
                    {
                        try
                        {
                            // The script's return value replaces the whole item, so it must be a
                            // JSON object with every property the renderer needs. On failure the
                            // original item stays, with its content cleared.
                            arrays[i] = JObject.Parse(getScriptResult(scriptContent, datas, jo));
                        }
                        catch (Exception e)
                        {
                            arrays[i]["content"] = "";
                        }
                    }
                }
                else
                {
                    // Header and footer scripts run only when the hide flag is literally "false"
                    // in any case; a missing flag skips them. Summary scripts run when a summary
                    // exists, and list scripts always run.
                    string hideHeader = jo["hideHeader"] == null ? "" : jo["hideHeader"].ToString();
                    string hideFooter = jo["hideFooter"] == null ? "" : jo["hideFooter"].ToString();
                    string summaryRow = jo["summaryRow"]?.ToString();
                    if (hideHeader.ToLower() == "false")
                    {
                        jo["headers"] = ProcessJtableScript(jo["headers"], datas);
                    }
                    if (hideFooter.ToLower() == "false")
                    {
                        jo["footers"] = ProcessJtableScript(jo["footers"], datas);
                    }
                    if (!String.IsNullOrEmpty(summaryRow))
                    {
                        jo["summaryRow"] = ProcessJtableScript(jo["summaryRow"], datas);
                    }
                    jo["lists"] = ProcessJtableScript(jo["lists"], datas);
                }
            }
            logger.Debug(String.Format("All script execute duration:[{0}]", stopwatch.ElapsedMilliseconds));
            stopwatch.Stop();

            //母单号处理，在一单多件的情况下存在母单号重复打印的问题
            if (!string.IsNullOrEmpty(wallParentCode["wallBillCode"]) && !string.IsNullOrEmpty(wallParentCode["parentWaybillCode"])
                && wallParentCode["wallBillCode"] == wallParentCode["parentWaybillCode"])
            {
                // Both codes were found and they are equal. The parent label becomes
                // "parentWaybillCodeInvisible:" plus the code, and the child label becomes the
                // bare code. For example "母单号：@{parentWaybillCode}-W1" becomes
                // "parentWaybillCodeInvisible:W1". Splitting with a limit of 2 keeps hyphens
                // inside the code, such as "W-1".
                foreach (JObject jo in arrays)
                {
                    string tmp = jo["content"] == null ? "" : jo["content"].ToString();
                    if (tmp.Contains("母单号：@{parentWaybillCode}"))
                    {
                        // tmp is reassigned, so the child check below tests the rewritten text,
                        // which no longer contains the parent marker.
                        tmp = "parentWaybillCodeInvisible:" + tmp.Split(new[] { '-' }, 2)[1];
                        jo["content"] = tmp;
                    }
                    if (tmp.Contains("子单号：@{wallBillCode}"))
                    {
                        tmp = tmp.Split(new[] { '-' }, 2)[1];
                        jo["content"] = tmp;
                    }
                }
            }
            else
            {
                // Otherwise, the parent label is blanked when no parent code was found; if one was
                // found, it is rebuilt as label plus code, for example "母单号：P1". The child label
                // becomes the bare child code when there is no parent code, and "子单号：W2" when
                // there is one.
                foreach (JObject jo in arrays)//兼容没有母单号的模板
                {
                    string tmp = jo["content"] == null ? "" : jo["content"].ToString();
                    if (tmp.Contains("母单号：@{parentWaybillCode}"))
                    {
                        if (String.IsNullOrEmpty(wallParentCode["parentWaybillCode"]))
                        {
                            jo["content"] = string.Empty;
                        }
                        else
                        {
                            // Split('@')[0] keeps the label before the placeholder, and the split
                            // at the first hyphen keeps the bound code.
                            jo["content"] = tmp.Split('@')[0] + tmp.Split(new[] { '-' }, 2)[1];
                        }
                    }
                    if (tmp.Contains("子单号：@{wallBillCode}"))
                    {
                        if (String.IsNullOrEmpty(wallParentCode["parentWaybillCode"]))
                        {
                            jo["content"] = wallParentCode["wallBillCode"];
                        }
                        else
                        {
                            jo["content"] = tmp.Split('@')[0] + tmp.Split(new[] { '-' }, 2)[1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the script's result string; every caller parses it as a JSON object and decides
        /// its own fallback when this throws.
        /// </summary>
        private string getScriptResult(string scriptContent, JObject datas, JToken item)
        {
            string result = "";
            try
            {
                //绑定上下文数据
                JavaScriptEngine jse = new JavaScriptEngine();
                // Placeholders are replaced with the JSON serialization of their values, so
                // strings arrive quoted ("Tom" becomes "\"Tom\"") and numbers arrive bare.
                // Unresolved placeholders stay in the script text. The pattern has no brackets, so
                // indexed paths such as items[0] are not substituted here.
                if (scriptContent.Contains("@{"))
                {
                    Regex fieldReg = new Regex("\\@\\{[\\w\\.\\,\\-\\:\\s]+\\}");
                    MatchCollection mc = fieldReg.Matches(scriptContent);
                    for (int i = 0; i < mc.Count; i++)
                    {
                        string pattern = mc[i].Value;
                        string filedName = pattern.Replace("@{", "").Replace("}", "");
                        GetValue2(filedName, datas, out JToken val);
                        if (val != null)
                        {
                            scriptContent = scriptContent.Replace(pattern, JsonConvert.SerializeObject(val));
                        }
                    }
                }
                // The whole data object and the item are also exposed to the script as context, so
                // a script can read fields that have no placeholder.
                jse.AddDataToContext(datas);
                if (item != null)
                {
                    jse.AddItemContext(item);
                }
                result = jse.ExecuteFunction(scriptContent);
            }
            catch (Exception e)
            {
                logger.Error("gsr error:" + e.Message);
                // Rethrows after logging so that each caller applies its own fallback (blank
                // value, blank content or unchanged datas).
                throw;
            }
            return result;
        }
        
        /// <summary>
        /// 解析处理HTML模板和数据
        /// </summary>
        /// <param name="html"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public string ProcessTable(string html, JObject datas)
        {
            // Binds the first table that has a dataTableTemplate attribute: the rows of the array
            // it names are repeated from the first body row, and the footer is filled with column
            // sums.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            var dataTable = doc.DocumentNode.SelectSingleNode("//table[1]");
            HtmlAttribute ordatacfg = dataTable.Attributes["dataTableTemplate"];
            if (ordatacfg == null)
            {
                return html;
            }

            // The attribute holds a "{data:...}" block. Quotes and braces are stripped and the
            // text after the first colon is the field name; for example "{data:'items'}" gives
            // "items".
            string regexStr = @"{data:.*?[\s\S]+?}";
            Regex regex1 = new Regex(regexStr, RegexOptions.Singleline);
            Match mc = regex1.Match(ordatacfg.Value);
            string filedName = mc.Value;
            filedName = filedName.Replace("'", "").Replace("}", "").Replace("{", "").Trim();
            string fieldname = filedName.Split(':')[1].Trim();

            GetValue2(fieldname, datas, out JToken tagdate);
            Dictionary<int, string> dataIndex = new Dictionary<int, string>();
            // Compares the runtime type name, so a null lookup result or any non-array value takes
            // the else branch.
            if ("Newtonsoft.Json.Linq.JArray".Equals(tagdate?.GetType().ToString()))
            {
                //table数据的排序处理(userName:asc,password:desc)
                HtmlAttribute dsortFld = dataTable.Attributes["dataSortField"];
                // The sort attribute is the JSON form that SortPrintData parses: a list of
                // field/type/sort entries.
                if (dsortFld != null && !string.IsNullOrEmpty(dsortFld.Value.Trim()))
                {
                    tagdate = SortPrintData(dsortFld.Value.Trim(), tagdate);
                }

                StringBuilder tbTBody = new StringBuilder();
                var tbbody = dataTable.SelectSingleNode("//tbody[1]");
                if (tbbody != null)
                {
                    // The first tr of the tbody is the row template. dataIndex maps each 1-based
                    // column to the first field in its cell that has a non-empty value in the
                    // first data row; PorcessTfoot later uses it for AllSum totals.
                    var tbTR = tbbody.SelectNodes(".//tr")[0];
                    var tbTRTDs = tbTR.SelectNodes(".//td");
                    // The array's first element must be an object; an empty array throws here.
                    JObject joRow = (JObject)((JArray)tagdate)[0];
                    for (int i = 0; i < tbTRTDs.Count; i++)
                    {
                        string fldStr = tbTRTDs[i].InnerText;
                        var flfvalue = GetContentValue(joRow, fldStr);
                        if (!string.IsNullOrEmpty(flfvalue))
                        {
                            dataIndex.Add(i + 1, flfvalue);
                        }
                    }
                    // Each data row is rendered from the template row's HTML through
                    // ReleaseContent, and the accumulated rows replace the tbody's contents.
                    string initHtml = tbTR.OuterHtml;
                    int index = 1;
                    foreach (JObject jo in (JArray)tagdate)
                    {
                        if (initHtml.Contains("@{__rowIndex1__}"))
                        {
                            initHtml = initHtml.Replace("@{__rowIndex1__}", index.ToString());
                        }
                        string strTb = ReleaseContent(initHtml, jo);
                        tbTBody.Append(strTb);
                        index += 1;
                    }
                    tbbody.InnerHtml = tbTBody.ToString();
                }
                else
                {
                    // Without a tbody, the table's first tr is the row template, and the table's
                    // whole inner HTML is replaced by the generated rows.
                    var tbTR = dataTable.SelectNodes(".//tr")[0];
                    string initHtml = tbTR.OuterHtml;
                    foreach (JObject jo in (JArray)tagdate)
                    {
                        string strTb = ReleaseContent(initHtml, jo);
                        tbTBody.Append(strTb);
                    }

                    dataTable.InnerHtml = tbTBody.ToString();
                    //处理页脚
                }
                // Footer cells marked with tdata/tindex get column totals first, then
                // sum[@{field}] expressions are evaluated over the same array.
                var tfoot = dataTable.SelectSingleNode("//tfoot[1]");
                if (tfoot != null)
                {
                    var tbTR = tfoot.SelectNodes(".//tr")[0];
                    tbTR = PorcessTfoot(tbTR, (JArray)tagdate, dataIndex);
                    string trHtml = tbTR.OuterHtml;
                    string resultHtml = ProcessTableFoot(trHtml, (JArray)tagdate);
                    tfoot.InnerHtml = resultHtml;
                }
            }
            else
            {
                // With no array, the body is removed. dataIndex is empty here, so every
                // tdata/tindex footer cell becomes "0".
                Console.WriteLine(tagdate);
                //处理表体
                var tbbody = dataTable.SelectSingleNode("//tbody[1]");
                if (tbbody != null)
                {
                    tbbody.Remove();
                }
                var tfoot = dataTable.SelectSingleNode("//tfoot[1]");
                if (tfoot != null)
                {
                    var tbTR = tfoot.SelectNodes(".//tr")[0];
                    tbTR = PorcessTfoot(tbTR, tagdate, dataIndex);
                    string trHtml = tbTR.OuterHtml;
                    string resultHtml = ProcessTableFoot(trHtml, tagdate);
                    tfoot.InnerHtml = resultHtml;
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// 处理html字符串中的表格(html中的table表格数据)
        /// </summary>
        public string ProcessTable2(string html, JObject datas, string sortValue, JObject enumValues)
        {
            // Binds the first table in an HTML fragment and recurses into tables nested inside
            // cells. Header cells and loose rows bind against datas, while repeated body rows bind
            // against each array element. Returns the whole re-serialized fragment, or "" when the
            // fragment has no table.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            var table = doc.DocumentNode.SelectSingleNode(".//table[1]");
            if (table == null)
            {
                return "";
            }

            // dataTableTemplate is optional. Without it, filedName stays "", the lookup below
            // yields no array, and the non-array branch binds every cell against datas.
            HtmlAttribute ordatacfg = table.Attributes["dataTableTemplate"];

            string regexStr = @"{data:.*?[\s\S]+?}";
            Regex regex1 = new Regex(regexStr, RegexOptions.Singleline);
            string filedName = "";
            if (ordatacfg != null)
            {
                // Same "{data:...}" parsing as ProcessTable, but a block without a colon leaves
                // the field name empty instead of throwing.
                Match mc = regex1.Match(ordatacfg.Value);
                string extend = mc.Value;
                extend = extend.Replace("'", "").Replace("}", "").Replace("{", "").Trim();
                if (!String.IsNullOrEmpty(extend) && extend.Contains(":"))
                {
                    filedName = extend.Split(':')[1].Trim();
                }
            }

            GetValue2(filedName, datas, out JToken tagdate);
            Dictionary<int, string> dataIndex = new Dictionary<int, string>();


            // Enum tables written for array columns ("field[].column") are re-keyed by column
            // name. For example enumValues {"items[].status": {"1": "Paid"}} with filedName
            // "items" gives {"status": {"1": "Paid"}}, which ReleaseContent then applies per row.
            JObject arrayEnumValues = new JObject();
            string filedNameNew = string.Empty;
            if (enumValues != null)
            {
                string keyPrefix = filedName + "[]";
                foreach (var item in enumValues.Cast<KeyValuePair<string, JToken>>().ToList())
                {
                    if (item.Key.StartsWith(keyPrefix))
                    {
                        filedNameNew = item.Key.Replace(keyPrefix + ".", "");
                        arrayEnumValues.Add(filedNameNew, JObject.Parse(item.Value.ToString()));
                    }
                }
            }

            //table数据的排序处理(userName:asc;password:desc) 前台直接传的字符串
            HtmlAttribute dsortFld = table.Attributes["dataSortField"];
            // The dataSortField attribute sort runs first. A sortValue, applied later, re-sorts
            // the same rows and so decides the final order.
            if (dsortFld != null && !string.IsNullOrEmpty(dsortFld.Value.Trim()))
            {
                tagdate = SortPrintData(dsortFld.Value.Trim(), tagdate);
            }

            //处理table
            StringBuilder bodyWholeData = new StringBuilder();
            int rowIndex = 0;

            //1.processs thead
            var thead = table.SelectSingleNode("./thead[1]");
            StringBuilder theadDataStr = new StringBuilder();

            // Header cells bind once against the whole datas, with the 1-based column number
            // passed as the row index for $rowNumber. A header row without cells stops the header
            // loop.
            if (thead != null)
            {
                //processs tr
                var trs = thead.SelectNodes("./tr");
                if (trs != null)
                {
                    for (int i = 0; i < trs.Count; i++)
                    {
                        var tds = trs[i].SelectNodes("./td|./th");
                        if (tds == null)
                        {
                            break;
                        }
                        for (int j = 0; j < tds.Count; j++)
                        {
                            string contentValue = tds[j].InnerText;

                            //判断td单元格中是否存在嵌套的table标签数据，如果有则需要重新调用该方法
                            if (contentValue.Contains("<table") && contentValue.Contains("</table>"))
                            {
                                tds[j].InnerHtml = ProcessTable2(contentValue, datas, sortValue, enumValues);
                            }
                            else
                            {
                                contentValue = ReleaseContent(contentValue, datas, arrayEnumValues, j + 1);
                                tds[j].InnerHtml = contentValue;
                            }
                        }
                    }
                }
                // The bound header is captured now because the loose-row branch later rebuilds the
                // table's inner HTML from these parts.
                theadDataStr.Append(thead.OuterHtml);
            }

            //2.process tbody
            var tbody = table.SelectSingleNode("./tbody[1]");
            StringBuilder tbodyDataStr = new StringBuilder();

            // Rows placed directly under the table. The first one is the repeated row template
            // whenever there is no tbody.
            var trs1 = table.SelectNodes("./tr");
            StringBuilder trDataStr = new StringBuilder();

            var tfoot = table.SelectSingleNode("./tfoot[1]");
            // The repeated-row branch runs only for a non-empty array; null, objects, scalars and
            // empty arrays take the else branch.
            if (tagdate != null && JTokenType.Array == tagdate.Type && tagdate.HasValues)
            {
                //表格数据根据body里面的参数进行排序
                if (!string.IsNullOrEmpty(sortValue))
                {
                    // Uses the JavaScriptEngine sort; if sorting fails, the array is kept in its
                    // current order.
                    tagdate = SortJArray(sortValue, tagdate);
                }

                // Builds the column-to-field map from the first data row, skipping cells that
                // contain nested tables. For example, cells "@{name}" and "@{qty,int}" with first
                // row {name:"A", qty:2} give {1:"name", 2:"qty"}; the type suffix is stripped.
                if (tbody != null)
                {
                    //获取表格单行模板数据
                    var tbTR = tbody.SelectNodes(".//tr")[0];
                    if (tbTR != null)
                    {
                        var tbTRTDs = tbTR.SelectNodes(".//td");
                        if (tbTRTDs != null)
                        {
                            JObject joRow = (JObject)((JArray)tagdate)[0];
                            for (int i = 0; i < tbTRTDs.Count; i++)
                            {
                                //处理表格行模板中文字的换行问题
                                string fldStr = tbTRTDs[i].InnerHtml.Replace("\n", "").Replace("\t", "");
                                //判断td单元格中是否存在嵌套的table标签数据，如果有则不需要处理
                                if (fldStr.Contains("<table") && fldStr.Contains("</table>"))
                                {
                                    continue;
                                }
                                var flfvalue = GetContentValue(joRow, fldStr);
                                if (!string.IsNullOrEmpty(flfvalue))
                                {
                                    dataIndex.Add(i + 1, flfvalue);
                                }
                            }
                        }
                    }
                }
                else if (trs1 != null && trs1.Count > 0)
                {
                    var tbTR = trs1[0];
                    var tbTRTDs = tbTR.SelectNodes(".//td");
                    if (tbTRTDs != null)
                    {
                        JObject joRow = (JObject)((JArray)tagdate)[0];
                        for (int i = 0; i < tbTRTDs.Count; i++)
                        {
                            //处理表格行模板中文字的换行问题
                            string fldStr = tbTRTDs[i].InnerHtml.Replace("\n", "").Replace("\t", "");
                            //判断td单元格中是否存在嵌套的table标签数据，如果有则不需要处理
                            if (fldStr.Contains("<table") && fldStr.Contains("</table>"))
                            {
                                continue;
                            }
                            var flfvalue = GetContentValue(joRow, fldStr);
                            if (!string.IsNullOrEmpty(flfvalue))
                            {
                                dataIndex.Add(i + 1, flfvalue);
                            }
                        }
                    }
                }

                // Every element must be a JSON object. rowIndex is 1-based and feeds both
                // @{__rowIndex1__} and $rowNumber.
                foreach (JObject jo in (JArray)tagdate)
                {
                    rowIndex += 1;

                    if (tbody != null)
                    {
                        // The tbody is re-parsed for every data row, so each row starts from the
                        // unmodified template. The tbody itself is only overwritten after the
                        // loop.
                        var tbTR = HtmlStrToHtmlTrCollection(tbody.InnerHtml)[0];
                        var tbTRTDs = tbTR.SelectNodes("./td");
                        if (tbTRTDs != null)
                        {
                            for (int i = 0; i < tbTRTDs.Count; i++)
                            {
                                string content = tbTRTDs[i].InnerHtml.Replace("\n", "").Replace("\t", "");
                                if (content.Contains("@{__rowIndex1__}"))
                                {
                                    content = content.Replace("@{__rowIndex1__}", rowIndex.ToString());
                                }
                                //判断td单元格中是否存在嵌套的table标签数据，如果有则需要重新调用该方法
                                if (content.Contains("<table") && content.Contains("</table>"))
                                {
                                    // A nested table receives the current row object as its data,
                                    // so its placeholders resolve relative to the row.
                                    tbTRTDs[i].InnerHtml = ProcessTable2(content, jo, sortValue, enumValues);
                                }
                                else
                                {
                                    content = ReleaseContent(content, jo, arrayEnumValues, rowIndex);
                                    tbTRTDs[i].InnerHtml = content;
                                }
                            }
                        }

                        tbodyDataStr.Append(HtmlNodeToString(tbTR));
                    }
                    if (trs1 != null)
                    {
                        // For loose rows, the cells of the first tr are re-parsed each time. A
                        // shallow clone of that tr keeps its attributes and receives the bound
                        // cells.
                        var tbTRTDs1 = HtmlStrToHtmlTdCollection(trs1[0].InnerHtml);
                        if (tbTRTDs1 != null)
                        {
                            for (int i = 0; i < tbTRTDs1.Count; i++)
                            {
                                string content = tbTRTDs1[i].InnerHtml.Replace("\n", "").Replace("\t", "");
                                if (content.Contains("@{__rowIndex1__}"))
                                {
                                    content = content.Replace("@{__rowIndex1__}", rowIndex.ToString());
                                }

                                //判断td单元格中是否存在嵌套的table标签数据，如果有则需要重新调用该方法
                                if (content.Contains("<table") && content.Contains("</table>"))
                                {
                                    tbTRTDs1[i].InnerHtml = ProcessTable2(content, jo, sortValue, enumValues);
                                }
                                else
                                {
                                    content = ReleaseContent(content, jo, arrayEnumValues, rowIndex);
                                    tbTRTDs1[i].InnerHtml = content;
                                }
                            }
                        }
                        HtmlNode tbTR1 = trs1[0].CloneNode(false);
                        tbTR1.InnerHtml = HtmlNodeCollectionToString(tbTRTDs1);
                        trDataStr.Append(HtmlNodeToString(tbTR1));
                    }
                }

                //处理table中行数大于1的情况，除了拥有headers关键字的tr和拥有footers关键字的tr这两种情况之外，还有未指定关键字的tr需要处理。
                //当表格中存在多行数据时，需要对除了上述两种关键字行之外的其他行也要进行处理，否则这些行中的@{}将不会得到替换
                if (trs1 != null && trs1.Count > 1)
                {
                    // Loose rows after the first are not repeated. They are bound once against the
                    // whole datas, with the column number as row index, and appended after the
                    // generated rows.
                    for (int i = 1; i < trs1.Count; i++)
                    {
                        var tbTRTDs = trs1[i].SelectNodes("./td");
                        if (tbTRTDs != null)
                        {
                            for (int j = 0; j < tbTRTDs.Count; j++)
                            {
                                string content = tbTRTDs[j].InnerHtml.Replace("\n", "").Replace("\t", "");
                                //判断td单元格中是否存在嵌套的table标签数据，如果有则需要重新调用该方法
                                if (content.Contains("<table") && content.Contains("</table>"))
                                {
                                    tbTRTDs[j].InnerHtml = ProcessTable2(content, datas, sortValue, enumValues);
                                }
                                else
                                {
                                    content = ReleaseContent(content, datas, arrayEnumValues, j + 1);
                                    tbTRTDs[j].InnerHtml = content;
                                }
                            }
                        }
                        //针对表格中tr里的每个td进行处理后再拼接整行
                        trDataStr.Append(trs1[i].OuterHtml);
                    }
                }

                //处理页脚
                if (tfoot != null)
                {
                    // PorcessTfoot receives the tfoot node itself, so .//td covers every footer
                    // row. After the AllSum cells, sum[...] expressions are evaluated, then the
                    // remaining placeholders bind against datas with row index 0.
                    tfoot = PorcessTfoot(tfoot, tagdate, dataIndex);
                    // PorcessTfoot returns null when the footer has no cells, and the footer is
                    // then left out of the rebuilt table below.
                    if (tfoot != null)
                    {
                        tfoot.InnerHtml = ReleaseContent(ProcessTableFoot(tfoot.InnerHtml, tagdate), datas, arrayEnumValues, 0);
                    }
                }

                //在处理完头部和尾部数据之后，再去处理tbody里面的数据和普通tr（非tbody）行
                if (tbody != null)
                {
                    // Body rows are written only after the footer has used the unmodified
                    // template, so the dataIndex and the footer stay consistent.
                    tbody.InnerHtml = tbodyDataStr.ToString();
                }
                if (trs1 != null)
                {
                    // When loose rows exist, the table's inner HTML is rebuilt only from the bound
                    // header, the generated rows and the footer.
                    table.InnerHtml = theadDataStr.ToString() + trDataStr.ToString() + tfoot?.OuterHtml;
                }

            }
            else
            {
                //处理tfoot
                if (tfoot != null)
                {
                    // Here tagdate is null or not an array, so sum[...] expressions fall back to
                    // "" and AllSum cells without a column mapping become "0".
                    tfoot = PorcessTfoot(tfoot, tagdate, dataIndex);
                    if (tfoot != null)
                    {
                        tfoot.InnerHtml = ReleaseContent(ProcessTableFoot(tfoot.InnerHtml, tagdate), datas, arrayEnumValues, 0);
                    }
                }

                //对tr中td中的值进行处理
                var trs = table.SelectNodes("./tr");
                // Loose rows are bound once against datas, with the 1-based row number as row
                // index. A tbody is not touched in this branch, so its placeholders stay as they
                // are.
                if (trs != null)
                {
                    for (int i = 0; i < trs.Count; i++)
                    {
                        var tds = trs[i].SelectNodes("./td|./th");
                        for (int j = 0; j < tds.Count; j++)
                        {
                            string tdHtml = tds[j].InnerHtml.Replace("\n", "").Replace("\t", "");
                            //判断td单元格中是否存在嵌套的table标签数据，如果有则需要重新调用该方法
                            if (tdHtml.Contains("<table") && tdHtml.Contains("</table>"))
                            {
                                tds[j].InnerHtml = ProcessTable2(tdHtml, datas, sortValue, enumValues);
                            }
                            else
                            {
                                tdHtml = ReleaseContent(tdHtml, datas, arrayEnumValues, i + 1);
                                tds[j].InnerHtml = tdHtml;
                            }
                        }
                    }
                }
            }

            // Returns the whole parsed fragment, not just the table, so text around the table is
            // kept.
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// 处理table截取tbody数据时的格式转换问题
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private HtmlNodeCollection HtmlStrToHtmlTrCollection(string html)
        {
            HtmlDocument doc1 = new HtmlDocument();
            doc1.LoadHtml(html);
            // HtmlAgilityPack returns null when nothing matches, so callers that index [0] need at
            // least one top-level tr in the fragment.
            return doc1.DocumentNode.SelectNodes("./tr");
        }

        /// <summary>
        /// 将html数据转换为HtmlNodeCollection数据类型
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private HtmlNodeCollection HtmlStrToHtmlTdCollection(string html)
        {
            HtmlDocument doc1 = new HtmlDocument();
            doc1.LoadHtml(html);
            return doc1.DocumentNode.SelectNodes("./td");
        }

        /// <summary>
        /// Decodes a fixed set of entities. The order matters: "&amp;nbsp;" comes before
        /// "&amp;nbsp" so the semicolon is not left behind, and "&amp;amp;" comes after
        /// "&amp;lt;"/"&amp;gt;" so "&amp;amp;lt;" becomes "&amp;lt;" rather than "&lt;".
        /// &amp;times; becomes '*' and &amp;divide; becomes '/'.
        /// </summary>
        private string HtmlEscapeCharacterReplace(string inputStr)
        {
            string result = inputStr;
            string[] htmlEscapeCharacters = {"&nbsp;","&nbsp","&ensp;","&emsp;","&lt;","&gt;","&amp;","&quot;","&times;","&divide;"};
            foreach (var character in htmlEscapeCharacters)
            {
                switch (character)
                {
                    case "&nbsp":
                    case "&nbsp;":
                    case "&ensp;":
                    case "&emsp;":
                        result = result.Replace(character, " ");
                        break;
                    case "&lt;":
                        result = result.Replace(character, "<");
                        break;
                    case "&gt;":
                        result = result.Replace(character, ">");
                        break;
                    case "&amp;":
                        result = result.Replace(character, "&");
                        break;
                    case "&quot;":
                        result = result.Replace(character, "\"");
                        break;
                    case "&times;":
                        result = result.Replace(character, "*");
                        break;
                    case "&divide;":
                        result = result.Replace(character, "/");
                        break;
                }
            }

            // The trim lets exact comparisons such as content.Equals("@{payType}") match after
            // surrounding spaces are removed.
            return result.Trim();
        }

        /// <summary>
        /// 将HtmlNodeCollection转换为字符串
        /// </summary>
        /// <param name="Trs"></param>
        /// <returns></returns>
        private string HtmlNodeCollectionToString(HtmlNodeCollection Trs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (HtmlNode node in Trs)
            {
                sb.Append(node.OuterHtml);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 将HtmlNode符转换成字符串
        /// </summary>
        /// <param name="Tr"></param>
        /// <returns></returns>
        private string HtmlNodeToString(HtmlNode Tr)
        {
            return Tr.OuterHtml;
        }

        /// <summary>
        /// 处理json数据 设置表格数据tbody
        /// </summary>
        /// <param name="inStr">定制表格数据</param>
        /// <param name="datas">打印数据集</param>
        /// <param name="tableSource">绑定数据源</param>
        public string ProcessJTableBody(string inStr, JObject datas, string tableSource, JObject enumValues = null, List<TableSortAttributeDTO> sortDto = null)
        {
            // inStr is the jtable lists array, with each row itself an array of cells. The
            // template is serialized once, then re-bound and re-parsed for each data element. For
            // example, a 2-row template with 3 elements yields 6 rows, and $rowNumber is 1, 3 and
            // 5: the position of each element's first generated row.
            JArray jbody = JArray.Parse(inStr);
            GetValue2(tableSource, datas, out JToken vals);
            // A missing or non-array source returns the template rows unchanged, with their
            // placeholders still present.
            if (vals != null)
            {
                if (vals.Type == JTokenType.Array)
                {
                    //表格数据排序处理（userName:asc,password:desc）
                    if (sortDto != null && sortDto.Count > 0)
                    {
                        vals = TableDataSort(vals, sortDto);
                    }

                    if (jbody != null && jbody.Count > 0)
                    {
                        // The template is copied as text before the array is cleared, because the
                        // same JArray instance collects the output rows.
                        string resultrm = jbody.ToString();
                        jbody.RemoveAll();
                        int rowIndex = 0;

                        JObject arrayEnumValues = new JObject();
                        string filedName = string.Empty;
                        if (enumValues != null)
                        {
                            // Enum tables keyed "tableSource[].column" are re-keyed by column, as
                            // in ProcessTable2.
                            string keyPrefix = tableSource + "[]";

                            foreach (var item in enumValues.Cast<KeyValuePair<string, JToken>>().ToList())
                            {
                                if (item.Key.StartsWith(keyPrefix))
                                {
                                    filedName = item.Key.Replace(keyPrefix + ".", "");
                                    arrayEnumValues.Add(filedName, JObject.Parse(item.Value.ToString()));
                                }
                            }
                        }

                        foreach (JObject jsonval in vals)
                        {
                            //这里要实现转换表格的数据格式
                            string afterdata = ReleaseContent(resultrm, jsonval, arrayEnumValues, rowIndex + 1);
                            JArray rows = JArray.Parse(afterdata);
                            foreach (JArray row in rows)
                            {
                                jbody.Insert(rowIndex, row);
                                rowIndex += 1;
                            }
                        }
                    }
                }
            }
            return jbody.ToString();
        }

        /// <summary>
        /// 表格数据根据指定列排序
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sortDtoList"></param>
        /// <returns></returns>
        private JToken TableDataSort(JToken value, List<TableSortAttributeDTO> sortDtoList)
        {
            // Converts the sort DTOs into the "field#direction;..." string that SortJArray passes
            // to JsonOrderBy. Any direction other than "desc" is rewritten to "asc" on the DTO
            // itself. For example [{qty, desc}, {name, null}] gives "qty#desc;name#asc".
            JToken vals = value;
            string sortValue = "";
            foreach (var ssdto in sortDtoList)
            {
                if (ssdto.direction != "desc")
                {
                    ssdto.direction = "asc";
                }
                sortValue += (ssdto.fieldName + "#" + ssdto.direction + ";");
            }
            sortValue = sortValue.Trim(';');
            // JArray.FromObject turns the value into a JArray before it is handed to the sort.
            vals = SortJArray(sortValue, JArray.FromObject(value));
            return vals;
        }

        /// <summary>
        /// 处理json数据 设置表格数据tbody
        /// </summary>
        /// <param name="inStr">定制表格数据</param>
        /// <param name="datas">打印数据集</param>
        /// <param name="tableSource">绑定数据源</param>
        public string ProcessJTableBody2(string inStr, JObject datas, string tableSource, JObject enumValues = null)
        {
            // Same row expansion as ProcessJTableBody, but it resolves the source through
            // GetValueOld and does not sort.
            JArray jbody = JArray.Parse(inStr);
            GetValueOld(tableSource, datas, out JToken vals);
            if (vals != null)
            {
                if (vals.Type == JTokenType.Array)
                {
                    if (jbody != null && jbody.Count > 0)
                    {
                        string resultrm = jbody.ToString();
                        jbody.RemoveAll();
                        int rowIndex = 0;

                        JObject arrayEnumValues = new JObject();
                        string filedName = string.Empty;
                        if (enumValues != null)
                        {
                            string keyPrefix = tableSource + "[]";

                            foreach (var item in enumValues.Cast<KeyValuePair<string, JToken>>().ToList())
                            {
                                if (item.Key.StartsWith(keyPrefix))
                                {
                                    filedName = item.Key.Replace(keyPrefix + ".", "");
                                    arrayEnumValues.Add(filedName, JObject.Parse(item.Value.ToString()));
                                }
                            }
                        }

                        foreach (JObject jsonval in vals)
                        {
                            string afterdata = ReleaseContent(resultrm, jsonval, arrayEnumValues, rowIndex + 1);
                            JArray rows = JArray.Parse(afterdata);
                            foreach (JArray row in rows)
                            {
                                jbody.Insert(rowIndex, row);
                                rowIndex += 1;
                            }
                        }
                    }
                }
            }
            return jbody.ToString();
        }


        /// <summary>
        /// 处理JSON数据
        /// </summary>
        /// <param name="inStr"></param>
        /// <param name="datas"></param>
        /// <param name="tableSource"></param>
        /// <param name="enumValues"></param>
        /// <returns></returns>
        public string ProcessJTableHFS(string inStr, JObject datas, string tableSource, JObject enumValues = null)
        {
            // Used for jtable headers, footers and the summary row. Sum formulas are computed
            // first, then the remaining placeholders bind against the whole datas. Any failure
            // returns the input text unchanged.
            try
            {
                string retrStr = inStr;
                if (!string.IsNullOrEmpty(inStr))
                {
                    JArray jheader = JArray.Parse(retrStr);
                    //处理固定值和字段
                    //处理公式【函数】字段
                    jheader = ProcessFunction(jheader, datas, tableSource);
                    retrStr = jheader.ToString();

                    // The "jtable" type makes getContentMulti escape double quotes, so the result
                    // still parses as JSON. A type change made by the carrier lookup is discarded
                    // with this local.
                    string type = "jtable";
                    retrStr = getContentMulti(retrStr, datas, ref type, enumValues);
                }
                return retrStr;
            }
            catch (Exception e)
            {
                logger.Error("Process jtable footer error:" + e.Message);
                return inStr;
            }
        }


        /// <summary>
        /// 处理JSONArray 函数字段
        /// </summary>
        /// <param name="datas">绑定数据</param>
        /// <param name="dsource">数据来源</param>
        ///<param name="ja">JSONArray修改</param>
        /// <returns></returns>
        public JArray ProcessFunction(JArray ja, JObject datas, string dsource)
        {
            try
            {
                // Only a top-level array key is accepted, so a dotted source such as "order.items"
                // leaves the formulas unevaluated.
                if (!datas.ContainsKey(dsource) || datas[dsource].Type != JTokenType.Array)
                {
                    return ja;
                }
                JArray resjs = new JArray();
                foreach (JArray jitem in ja)
                {
                    JArray items = new JArray();
                    //处理一行数据 遍历这一行
                    foreach (JObject ji in jitem)
                    {
                        if (ji.ContainsKey("children"))
                        {
                            JArray childs = new JArray();
                            //处理子节点值
                            foreach (JObject cht in JArray.Parse(ji["children"].ToString()))
                            {
                                // Only "sum" (in any case) is evaluated. The first placeholder in
                                // the child's value is replaced by the JsonArraySum of that column
                                // over the source array; for example "Total: @{qty}" over qty
                                // values 2 and 3 becomes "Total: " followed by the sum. A failed
                                // sum leaves the value as it was.
                                string formula = cht["formula"] == null ? "" : cht["formula"]?.ToString();
                                switch (formula.ToLower())
                                {
                                    case "sum":
                                        {
                                            string pattern = cht["value"]?.ToString();
                                            if (!string.IsNullOrEmpty(pattern) && pattern.Contains("@{"))
                                            {
                                                //取出@{}中的文本  
                                                Regex rg = new Regex("\\@\\{[\\w\\.\\,\\-\\:\\s]+\\}");
                                                MatchCollection mc = rg.Matches(pattern);
                                                if (mc.Count > 0)
                                                {
                                                    try
                                                    {
                                                        string str = mc[0].Value;
                                                        string tword = str.Replace("@{", "").Replace("}", "");
                                                        JavaScriptEngine jeng = new JavaScriptEngine();
                                                        string val = jeng.JsonArraySum(datas[dsource], tword);
                                                        cht["value"] = pattern.Replace(str, val);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }

                                // Children are parsed copies, so the row is rebuilt from the
                                // copies rather than edited in place.
                                childs.Add(cht);
                            }
                            ji["children"] = childs;
                        }
                        items.Add(ji);
                    }
                    resjs.Add(items);
                }
                return resjs;
            }
            catch (Exception e)
            {
                logger.Error("ProcessFunction error:" + e.Message);
                return ja;
            }
        }

        /// <summary>
        /// 打印数据排序
        /// </summary>
        /// <param name="sortAttr">排序字符（userName:asc,password:desc）</param>
        /// <param name="jdata">打印数据</param>
        /// <returns></returns>
        private JToken SortPrintData(string sortAttr, JToken jdata)
        {
            //mediator err data＆quot;[{\&quot;field\&quot;:\&quot;id1\&quot;,\&quot;type\&quot;:\&quot;text\&quot;,\&quot;sort\&quot;:\&quot;asc\&quot;}]&
            sortAttr = sortAttr.Replace("&quot;", "\"");
            // &quot; is decoded before parsing. The expected shape is an array of {field, type,
            // sort} objects, with type "text" or "number" and sort "asc" or "desc".
            JArray jsortData = (JArray)JsonConvert.DeserializeObject(sortAttr);
            string firField = "";
            string firFieldType = "text";
            string firFieldSort = "desc";

            string secField = "";
            string secFieldType = "text";
            string secFieldSort = "desc";
            // Only the first two entries are read; the loop always stops after index 1. An entry
            // with a field but no type or sort gets null for that setting, not the defaults
            // declared above.
            for (int i = 0; i < jsortData.Count; i++)
            {
                //只做两个字段的排序

                if (i == 0 & !String.IsNullOrEmpty(jsortData[i]["field"]?.ToString()))
                {
                    firField = jsortData[i]["field"]?.ToString();
                    firFieldType = jsortData[i]["type"]?.ToString().ToLower();
                    firFieldSort = jsortData[i]["sort"]?.ToString().ToLower();
                }
                if (i == 1 & !String.IsNullOrEmpty(jsortData[i]["field"]?.ToString()))
                {
                    secField = jsortData[i]["field"]?.ToString();
                    secFieldType = jsortData[i]["type"]?.ToString().ToLower();
                    secFieldSort = jsortData[i]["sort"]?.ToString().ToLower();
                    break;
                }
                if (i >= 1)
                {
                    break;
                }
            }
            try
            {
                // A single sort field with a type other than text or number (including null)
                // leaves the data in its original order. Any sort value other than "asc" sorts
                // descending.
                if (!String.IsNullOrEmpty(firField) && String.IsNullOrEmpty(secField))
                {
                    //只处理第一个字段
                    if (firFieldType == "text")
                    {
                        //按照字符进行排序
                        switch (firFieldSort)
                        {
                            case "asc":
                                // Text ordering compares the raw JSON values themselves, so
                                // numbers stored as strings sort character by character ("10"
                                // before "9").
                                jdata = new JArray(((JArray)jdata).OrderBy(x => x[firField]));
                                break;
                            default:
                                jdata = new JArray(((JArray)jdata).OrderByDescending(x => x[firField]));
                                break;
                        }

                    }
                    else if (firFieldType == "number")
                    {
                        //按照数值进行排序
                        switch (firFieldSort)
                        {
                            case "asc":
                                // Number ordering goes through SortFieldTypeParse, where
                                // non-integer text ranks as -10000; "12.5" therefore sorts below
                                // every whole number above -10000.
                                jdata = new JArray(((JArray)jdata).OrderBy(x => SortFieldTypeParse(x[firField])));
                                break;
                            default:
                                jdata = new JArray(((JArray)jdata).OrderByDescending(x => SortFieldTypeParse(x[firField])));
                                break;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(firField) && !String.IsNullOrEmpty(secField))
                {//两个字段的排序
                    // With two fields, each combination of directions has its own branch. A pair
                    // that is not text/number, number/text or number/number uses raw comparison
                    // for both fields. A direction other than asc or desc on either field leaves
                    // the data unsorted.
                    if (firFieldSort == "asc" && secFieldSort == "asc")
                    {
                        if (firFieldType == "text" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => x[firField]).ThenBy(x => SortFieldTypeParse(x[secField])));
                        }
                        else if (firFieldType == "number" && secFieldType == "text")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => SortFieldTypeParse(x[firField])).ThenBy(x => x[secField]));
                        }
                        else if (firFieldType == "number" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => SortFieldTypeParse(x[firField])).ThenBy(x => SortFieldTypeParse(x[secField])));
                        }
                        else
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => x[firField]).ThenBy(x => x[secField]));
                        }
                    }
                    else if (firFieldSort == "asc" && secFieldSort == "desc")
                    {
                        if (firFieldType == "text" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => x[firField]).ThenByDescending(x => SortFieldTypeParse(x[secField])));
                        }
                        else if (firFieldType == "number" && secFieldType == "text")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => SortFieldTypeParse(x[firField])).ThenByDescending(x => x[secField]));
                        }
                        else if (firFieldType == "number" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => SortFieldTypeParse(x[firField])).ThenByDescending(x => SortFieldTypeParse(x[secField])));
                        }
                        else
                        {
                            jdata = new JArray(((JArray)jdata).OrderBy(x => x[firField]).ThenByDescending(x => x[secField]));
                        }
                    }
                    else if (firFieldSort == "desc" && secFieldSort == "asc")
                    {
                        if (firFieldType == "text" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => x[firField]).ThenBy(x => SortFieldTypeParse(x[secField])));
                        }
                        else if (firFieldType == "number" && secFieldType == "text")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => SortFieldTypeParse(x[firField])).ThenBy(x => x[secField]));
                        }
                        else if (firFieldType == "number" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => SortFieldTypeParse(x[firField])).ThenBy(x => SortFieldTypeParse(x[secField])));
                        }
                        else
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => x[firField]).ThenBy(x => x[secField]));
                        }
                    }
                    else if (firFieldSort == "desc" && secFieldSort == "desc")
                    {
                        if (firFieldType == "text" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => x[firField]).ThenByDescending(x => SortFieldTypeParse(x[secField])));
                        }
                        else if (firFieldType == "number" && secFieldType == "text")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => SortFieldTypeParse(x[firField])).ThenByDescending(x => x[secField]));
                        }
                        else if (firFieldType == "number" && secFieldType == "number")
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => SortFieldTypeParse(x[firField])).ThenByDescending(x => SortFieldTypeParse(x[secField])));
                        }
                        else
                        {
                            jdata = new JArray(((JArray)jdata).OrderByDescending(x => x[firField]).ThenByDescending(x => x[secField]));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The sort error is rethrown with a descriptive prefix; the callers shown do not
                // catch it, so it propagates out of the table binding.
                throw new Exception("排序字段处理问题：" + e.Message);
            }
            return jdata;
        }


        /// <summary>
        /// 转换排序字段为整数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private int SortFieldTypeParse(object input)
        {
            try{
                // Only whole-number text parses. A missing field makes ToString throw, which also
                // yields -10000, so rows without the field sort with the non-numeric ones.
                return Convert.ToInt32(input.ToString());
            }
            catch(Exception e){
                return -10000;
            }
        }



        /// <summary>
        /// 处理列统计
        /// </summary>
        /// <param name="tbTR"></param>
        /// <param name="datas"></param>
        /// <param name="dataIndex"></param>
        private HtmlNode PorcessTfoot(HtmlNode tbTR, JToken datas, Dictionary<int, string> dataIndex)
        {
            // Handles the footer cells that carry both a tdata and a tindex attribute. tindex is
            // the 1-based column looked up in dataIndex, and it must be an integer. Returns null
            // when there are no cells at all.
            var tbTRTDs = tbTR.SelectNodes(".//td");
            if (tbTRTDs == null)
            {
                return null;
            }
            for (int i = 0; i < tbTRTDs.Count; i++)
            {
                if (tbTRTDs[i].Attributes.Contains("tdata") && tbTRTDs[i].Attributes.Contains("tindex"))
                {
                    string tdata = tbTRTDs[i].Attributes["tdata"].Value;
                    int tindex = Convert.ToInt32(tbTRTDs[i].Attributes["tindex"].Value);

                    if (dataIndex.Keys.Contains(tindex))
                    {
                        string fldName = dataIndex[tindex];
                        switch (tdata)
                        {
                            case "AllSum":
                                // Every row's value in the column is cast to float, so a
                                // non-numeric value throws and aborts the table binding. Other
                                // tdata values leave the cell text untouched apart from the '#'
                                // removal.
                                string sumValue = datas.Sum(x => (float)x[fldName]).ToString();
                                tbTRTDs[i].InnerHtml = sumValue;
                                break;
                        }
                    }
                    else
                    {
                        // A column without a mapping means no non-empty value was found in the
                        // first data row, so the total is shown as "0".
                        tbTRTDs[i].InnerHtml = "0";
                    }

                    //删除tag数据
                    tbTRTDs[i].InnerHtml = tbTRTDs[i].InnerHtml.Replace("#", "");
                }
            }
            return tbTR;
        }


        /// <summary>
        /// 处理页脚
        /// </summary>
        /// <param name="footStr"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ProcessTableFoot(string footStr, JToken value)
        {
            // Replaces each sum[@{field}] with the float total of that field over the array. For
            // example [{qty:2},{qty:3}] turns "Total sum[@{qty}]" into "Total 5". A missing array
            // or non-numeric value gives "". The lazy match stops at the first ']'.
            string resultstr = footStr;
            Regex regex = new Regex(@"sum\[.*?\]");
            MatchCollection mc = regex.Matches(footStr);
            if (mc.Count > 0)
            {
                for (int i = 0; i < mc.Count; i++)
                {
                    string key = mc[i].Value.Replace("sum[@{", "").Replace("}]", "");
                    string keyRetValue = "";
                    try
                    {
                        keyRetValue = value.Sum(x => (float)x[key]).ToString();
                    }
                    catch (Exception ex)
                    {
                        keyRetValue = "";
                    }
                    resultstr = resultstr.Replace(mc[i].Value, keyRetValue);
                }
            }

            return resultstr;
        }

        public string ReleaseContent(string str, JObject datas)
        {
            // Newlines and tabs are removed first, so placeholders split across lines by template
            // formatting can still match.
            str = str.Replace("\n", "").Replace("\t", "");

            // A cscript cell is evaluated as a whole, and its result replaces the entire cell
            // text.
            if (str.Contains("cscript["))
            {
                return ReleaseContentForCScript(str, datas);
            }

            Regex rg = new Regex("\\@\\{[\\w\\.\\,\\-\\:\\s]+\\}");
            MatchCollection mc = rg.Matches(str);
            int count = mc.Count;
            for (int i = 0; i < count; i++)
            {
                string pattern = mc[i].Value;
                string filedName = pattern.Replace("@{", "").Replace("}", "");
                //存在对字段进行处理的情况(日期处理格式等)
                GetValue2(filedName, datas, out JToken val);
                // An unresolved field is replaced with null, which string.Replace treats as empty,
                // so the placeholder disappears.
                str = str.Replace(pattern, val?.ToString());
            }
            return str;
        }

        //处理表格绑定数据源问题 表格中描述项存在枚举类型问题
        public string ReleaseContent(string str, JObject datas, JObject enumValues, int rowIndex)
        {
            str = str.Replace("\n", "").Replace("\t", "");

            if (str.Contains("cscript["))
            {
                return ReleaseContentForCScript(str, datas);
            }

            // $rowNumber is replaced before field binding; callers pass the 1-based row (or
            // column) number, and 0 for footers.
            if (str.Contains("$rowNumber"))
            {
                str = str.Replace("$rowNumber", rowIndex.ToString());
            }
            //正则表达式 修改为支持[]数组类型，已经用来确定是引用了那一个id
            Regex rg = new Regex(@"\@\{[\w\.\[\d\]\,\-\:\s]+\}");
            MatchCollection mc = rg.Matches(str);
            int count = mc.Count;
            for (int i = 0; i < count; i++)
            {
                string pattern = mc[i].Value;
                string newPatten = pattern.Replace("@{", "").Replace("}", "");
                string filedName = pattern.Replace("@{", "").Replace("}", "");
                //存在对字段进行处理的情况(日期处理格式等)
                //20190827 增加对jcloudenums特征的热爱
                GetValue2(filedName, datas, out JToken val);

                // A ",jcloudEnums" suffix is stripped to get the base name used as the key into
                // the row-level enum table.
                string[] filedNameArr = filedName.Split(',');
                string[] newPattenArr = newPatten.Split(',');

                if (filedNameArr.Length > 1 && filedNameArr[1] == "jcloudEnums")
                {
                    filedName = filedNameArr[0];
                }
                if (newPattenArr.Length > 1 && newPattenArr[1] == "jcloudEnums")
                {
                    newPatten = newPattenArr[0];
                }

                // When the enum table has the field, the raw value is translated. For example,
                // status 1 with {"status": {"1": "Paid"}} gives "Paid"; a value with no mapping
                // becomes null and the placeholder is removed. enumValues must not be null, and
                // the callers here always pass an object, possibly empty.
                if (newPatten == filedName && enumValues.ContainsKey(newPatten) && val != null)
                {
                    val = enumValues[filedName][val.ToString()];
                }
                str = str.Replace(pattern, EscapeDataValue(val != null ? val.ToString() : null));
            }
            return str;
        }

        /// <summary>
        /// Binds the placeholders as C# literals, wraps the text in a static Calc.CScript method,
        /// compiles it with CSScript and returns the method's result as text. For example
        /// "cscript[return @{qty}*2]" with qty 3 compiles "return 3*2" and yields "6". Text outside
        /// the brackets becomes part of the code, and every ']' is removed.
        /// </summary>
        public string ReleaseContentForCScript(string str, JObject datas)
        {
            Regex rg = new Regex("\\@\\{[\\w\\.\\,\\-\\:\\s]+\\}");
            string source = str;
            str = rg.Replace(source, m =>
            {
                string filedName = m.Value.Replace("@{", "").Replace("}", "");
                //存在对字段进行处理的情况(日期处理格式等)
                GetValue2(filedName, datas, out JToken val);
                // m.Index refers to the unmodified source, which is why the literal check scans
                // source rather than the partly replaced text.
                return ToScriptValue(val?.ToString(), IsInsideStringLiteral(source, m.Index));
            });

            // The ##### marker is where the script body is inserted, so the body must be one or
            // more statements that end by returning a value.
            string scriptTemplate = @"using System;
	                                    public class Calc
	                                    {
		                                    static public object CScript()
		                                    {
			                                    #####;
		                                    }
	                                    }";
            string cscript = str.Replace("cscript[", "").Replace("]", "");
            cscript = scriptTemplate.Replace("#####", cscript);

            // The cache key is the full program text after the data has been substituted, so each
            // distinct set of bound values compiles and loads a separate assembly for the life of
            // the process.
            var cs = cscriptCache.GetOrAdd(cscript, code => new AsmHelper(CSScript.LoadCode(code)));
            // The cached helper invokes the static method by its fixed class and method name; the
            // returned object must not be null, because ToString is called on it.
            var retv = cs.Invoke("Calc.CScript");
            str = retv.ToString();
            return str;
        }

        private static bool IsInsideStringLiteral(string code, int index)
        {
            // Counts the double quotes before the index, toggling on each one and skipping a quote
            // escaped with a backslash inside a string. For `"a" + @{x}` the quote count is even
            // at the placeholder, so it is outside a literal.
            bool inside = false;
            for (int i = 0; i < index && i < code.Length; i++)
            {
                if (inside && code[i] == '\\')
                {
                    i++;
                    continue;
                }
                if (code[i] == '"')
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static string ToScriptValue(string value, bool insideLiteral)
        {
            if (string.IsNullOrEmpty(value) || Regex.IsMatch(value, @"^-?\d+(\.\d+)?$"))
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '\\' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20 || c == '\u0085' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return insideLiteral ? sb.ToString() : "\"" + sb.ToString() + "\"";
        }

        public string GetContentValue(JObject jo, string inputStr)
        {
            // Returns the name of the first placeholder field in the cell that has a non-empty
            // value in jo, with the type suffix stripped, or "" when there is none. Only direct
            // property names are looked up, not paths.
            string retVal = "";
            Regex rg = new Regex("\\@\\{[\\w\\.\\,\\-\\:\\s]+\\}");
            MatchCollection mc = rg.Matches(inputStr);
            int count = mc.Count;
            for (int i = 0; i < count; i++)
            {
                string pattern = mc[i].Value;
                string filedName = pattern.Replace("@{", "").Replace("}", "");
                if (filedName.Contains(","))
                {
                    filedName = filedName.Split(',')[0];
                }
                JToken val = jo[filedName];
                if (val != null && val.ToString() != "")
                {
                    return filedName;
                }
            }
            return retVal;
        }

        public string EscapeDataValue(string data)
        {
            // Only double quotes are escaped, which keeps JSON text that a bound value is inserted
            // into parseable.
            if (!String.IsNullOrEmpty(data) && data.Contains("\""))
            {
                data = data.Replace("\"", "\\\"");
            }

            return data;
        }

        /// <summary>
        /// 如果是带有时间的，则单独处理
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ProcessDateTime(string str, JObject datas)
        {
            // Returns "" unless the text mentions printDate or productDate and has exactly the
            // form "field,date,format" with a non-empty value; otherwise it formats the converted
            // timestamp with that format.
            if (!str.Contains("printDate") && !str.Contains("productDate"))
            {
                return string.Empty;
            }

            //获取日期转换格式信息
            string filedName = str.Replace("@{", "").Replace("}", "");
            //不包含指定获取格式，
            if (!filedName.Contains(","))
            {
                return string.Empty;
            }

            string[] filedArrFormt = filedName.Split(',');
            //有效性判断
            if (filedArrFormt.Length != 3 || !filedArrFormt[1].ToLower().Equals("date"))
            {
                return string.Empty;
            }

            //获取json数据中的值
            JProperty jp = datas.Property(filedArrFormt[0].Trim());
            if (jp == null || string.IsNullOrEmpty(jp.Value?.ToString()))
            {
                return string.Empty;
            }

            if (jp.Value == null)
            {
                return string.Empty;
            }

            //根据传来的时间格式进行处理
            filedName = DateTimeUtil.ConvertLongToDateTime(long.Parse(jp.Value.ToString())).ToString(filedArrFormt[2]);
            return filedName;
        }

        /// <summary>
        /// 查询模板中的数据信息
        /// </summary>
        /// <param name="str"></param>
        /// <param name="datas"></param>
        /// <param name="type">模板类型</param>
        /// <returns></returns>
        public string getContentMulti(string str, JObject datas, ref string type, JObject enumValues)
        {
            // Replaces each placeholder with a scalar value. Carrier-specific fields come first;
            // everything else goes through GetValue2, where objects, arrays and missing values
            // become "". On an exception the text is returned with the placeholders replaced so
            // far.
            Regex rg = new Regex(@"\@\{[\w\.\[\d\]\,\-\:\s]+\}");
            MatchCollection mc = rg.Matches(str);
            int count = mc.Count;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    string pattern = mc[i].Value;
                    string filedName = pattern.Replace("@{", "").Replace("}", "");
                    //存在对字段进行处理的情况(日期处理格式等)
                    string val = "";
                    // IsHaveFiled returns the carrier field name for a placeholder, or an empty
                    // string when the carrier does not know the field.
                    if (!string.IsNullOrEmpty(jDCarrier.IsHaveFiled(filedName)))
                    {
                        filedName = jDCarrier.IsHaveFiled(filedName);
                        val = jDCarrier.GetFiledValue(filedName, datas);
                        if (filedName == "transportMode")
                        {
                            type = jDCarrier.ShowType(val);
                        }
                    }
                    else
                    {
                        GetValue2(filedName, datas, out JToken jt);
                        string valStr = "";
                        if (jt != null && (jt.Type == JTokenType.String || jt.Type == JTokenType.Integer || jt.Type == JTokenType.Float || jt.Type == JTokenType.Boolean || jt.Type == JTokenType.Date))
                        {
                            valStr = jt.ToString();
                        }
                        //处理模板类型‘jcloudEnums,代表使用枚举类型来显示具体的名称’
                        if (enumValues != null && !string.IsNullOrEmpty(valStr))
                        {
                            string newLastKey = filedName;
                            string[] filedNameNew = newLastKey.Split(',');

                            if (filedNameNew.Length > 1 && filedNameNew[1] == "jcloudEnums")
                            {
                                newLastKey = filedNameNew[0];
                            }

                            // Enum tables are keyed by the base field name. A value with no
                            // mapping becomes null and is then written as "".
                            if (enumValues.ContainsKey(newLastKey))
                            {
                                var enmVal = enumValues[newLastKey];
                                JObject jo = JObject.Parse(enmVal.ToString());
                                valStr = jo[valStr]?.ToString();
                            }
                        }

                        if (!string.IsNullOrEmpty(valStr))
                        {
                            val = valStr;
                            // Inside jtable JSON text, quotes in values are escaped so that the
                            // bound string can still be parsed back as an array.
                            if (type == "jtable")
                            {
                                val = EscapeDataValue(val);
                            }
                        }
                        else
                        {
                            val = String.Empty;
                        }
                    }
                    // Replace substitutes every occurrence at once, so a placeholder that appears
                    // several times is resolved on its first match, and its later matches find
                    // nothing left to replace.
                    str = str.Replace(pattern, val);
                }
                return str;
            }
            catch (Exception e)
            {
                logger.Error("Get template data error:" + e.Message);
                return str;
            }
        }


        /// <summary>
        /// 获取数据中的数据
        /// 如果遇到路径匹配的则递归查询
        /// </summary>
        /// <param name="filedName"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public JToken GetValueOld(string filedName, JToken datas, out JToken filedVal)
        {
            // Older lookup used by ProcessJTableBody2. It splits dotted names by hand instead of
            // using JSONPath, supports the same ",int", ",date,format" and ",jcloudEnums,path"
            // suffixes, and returns "--" on any exception.
            try
            {
                if (datas == null || datas.ToString() == "")
                {
                    filedVal = null;
                    return filedVal;
                }
                // Without a suffix, "a.b.c" resolves "a" here and recurses with "b.c" against that
                // token.
                if (filedName.Contains(".") && !filedName.Contains(","))
                {
                    //属性下还有属性
                    string keyval = filedName.Substring(0, filedName.IndexOf('.'));
                    JToken datasNew = datas.SelectToken(keyval);
                    string keyvalNew = filedName.Substring(filedName.IndexOf('.') + 1);
                    GetValueOld(keyvalNew, datasNew, out filedVal);
                }
                else
                {
                    //conver type															
                    string[] strArr = filedName.Split(',');
                    filedName = strArr[0];

                    // With a suffix, the dotted part is resolved by recursion without the suffix,
                    // and the conversion below is applied at this level afterwards.
                    if (filedName.Contains("."))
                    {
                        var keyval = filedName.Substring(0, filedName.IndexOf('.'));
                        var datasNew = datas[keyval];
                        var keyvalNew = filedName.Substring(filedName.IndexOf('.') + 1);
                        GetValueOld(keyvalNew, datasNew, out filedVal);
                    }
                    else
                    {
                        filedVal = datas[filedName];
                    }
                    if (strArr.Length == 2 && !string.IsNullOrEmpty(filedVal?.ToString()))
                    {
                        //类型转换
                        string type = strArr[1];
                        switch (type.ToLower())
                        {
                            case "int":
                                {
                                    // Values are truncated, not rounded: "12.7" becomes 12.
                                    filedVal = (int)Convert.ToSingle(filedVal?.ToString());
                                    break;
                                }
                        }
                    }

                    if (strArr.Length == 3 && filedVal != null && !string.IsNullOrEmpty(filedVal.ToString()))
                    {
                        string type = strArr[1];
                        string formatStr = strArr[2];
                        switch (type)
                        {
                            case "date":
                                {
                                    string dateStr;
                                    try
                                    {
                                        // A numeric value is taken as milliseconds and divided
                                        // into seconds for GetDateTime; text that does not parse,
                                        // or seconds beyond the int range, falls back to
                                        // Convert.ToDateTime.
                                        dateStr = GetDateTime(Convert.ToInt32(Convert.ToInt64(filedVal?.ToString()) / 1000)).ToString(formatStr);
                                    }
                                    catch (Exception)
                                    {
                                        dateStr = Convert.ToDateTime(filedVal).ToString(formatStr);
                                    }
                                    filedVal = dateStr;
                                }
                                break;
                            case "jcloudEnums":
                                if (jcloudEnums != null)
                                {
                                    GetValueOld(formatStr, jcloudEnums, out JToken filed);
                                    if (filed != null)
                                    {
                                        filedVal = filed[filedVal?.ToString()];
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                return filedVal;
            }
            catch (Exception e)
            {
                logger.Error(e);
                filedVal = "--";
                return filedVal;
            }
        }

        /// <summary>
        /// Resolves a JSONPath such as "order.items[0].name" with an optional ",type" or
        /// ",type,format" suffix. Returns null when the data is empty, the path is missing or a
        /// conversion fails; with no recognized type it returns the raw token.
        /// </summary>
        public JToken GetValue2(string filedName, JToken datas, out JToken filedVal)
        {
            try
            {
                filedVal = null;
                if (datas == null || datas.ToString() == "")
                {
                    return filedVal;
                }
                JToken filedResultVal = null;
                string type = "";
                string format = "";

                // A name with more than three comma parts keeps the type empty, so only the path
                // is used and the raw token is returned.
                if (filedName.Contains(","))
                {
                    string[] strArr = filedName.Split(',');
                    filedName = strArr[0];
                    if (strArr.Length == 2)
                    {
                        //类型转换
                        type = strArr[1];
                    }
                    if (strArr.Length == 3)
                    {
                        // 格式转换
                        type = strArr[1];
                        format = strArr[2];
                    }
                }
                try
                {
                    // Passing true makes a missing path throw; that is logged as a warning and
                    // treated as not found.
                    filedResultVal = datas.SelectToken(filedName, true);
                }
                catch (Exception e)
                {
                    logger.Warn(e.Message);
                }

                if (filedResultVal != null)
                {
                    switch (type.ToLower())
                    {
                        case "int":
                            // The value goes through float and is truncated ("12.7" becomes 12).
                            // Non-numeric text throws, and the outer catch returns null.
                            filedVal = (int)Convert.ToSingle(filedResultVal?.ToString());
                            break;
                        case "date":
                            DateTime dateTime;
                            try
                            {
                                // Numeric text is taken as milliseconds; anything else is parsed
                                // as a date string. An empty format gives the default date-time
                                // text.
                                dateTime = GetDateTime(Convert.ToInt32(Convert.ToInt64(filedResultVal?.ToString()) / 1000));
                            }
                            catch (Exception)
                            {
                                dateTime = Convert.ToDateTime(filedResultVal?.ToString());
                            }
                            filedVal = dateTime.ToString(format);
                            break;
                        case "jcloudenums":
                            // Looks up the enum table at path format inside the template's
                            // jcloudEnums, then indexes it by the raw value; a missing table or
                            // value leaves the result null.
                            if (jcloudEnums != null)
                            {
                                GetValue2(format, jcloudEnums, out JToken filed);
                                if (filed != null)
                                {
                                    filedVal = filed[filedResultVal?.ToString()];
                                }
                            }
                            break;
                        default:
                            filedVal = filedResultVal;
                            break;
                    }
                }
                return filedVal;
            }
            catch (Exception e)
            {
                logger.Error(e);
                filedVal = null;
                return filedVal;
            }
        }

        public string ProcessAddDataJObject(string jsource, JObject adddata)
        {
            // Overwrites sender fields in the print data with values from adddata's sender object,
            // but only for keys that already exist. name goes to senderNm, or else to senderName;
            // phone goes to both senderTel and senderPhone; address goes to senderAddr, or else to
            // senderAddress.
            JObject jodata = JObject.Parse(jsource);
            JObject sender = (JObject)adddata["sender"];
            if (sender != null)
            {
                if (jodata["senderNm"] != null && sender["name"] != null)
                {
                    jodata["senderNm"] = sender["name"]?.ToString();
                }
                else if (jodata["senderName"] != null && sender["name"] != null)
                {
                    jodata["senderName"] = sender["name"]?.ToString();
                }

                if (jodata["senderMobile"] != null && sender["mobile"] != null)
                {
                    jodata["senderMobile"] = sender["mobile"]?.ToString();
                }

                if (jodata["senderTel"] != null && sender["phone"] != null)
                {
                    jodata["senderTel"] = sender["phone"]?.ToString();
                }
                if (jodata["senderPhone"] != null && sender["phone"] != null)
                {
                    jodata["senderPhone"] = sender["phone"]?.ToString();
                }
                if (jodata["senderAddr"] != null && sender["address"] != null)
                {
                    jodata["senderAddr"] = sender["address"]?.ToString();
                }
                else if (jodata["senderAddress"] != null && sender["address"] != null)
                {
                    jodata["senderAddress"] = sender["address"]?.ToString();
                }
                // The nested data is processed recursively but stored back as a JSON string.
                // MergeOrderAndTemplateData re-parses newPrintData from its text form, so either
                // form works there.
                if (jodata["newPrintData"] != null)
                {
                    //When the jodata is newPrintData protocol,then the newPrintData's senderinfo have to be deal with
                    jodata["newPrintData"] = ProcessAddDataJObject(jodata["newPrintData"]?.ToString(), adddata);
                }
            }
            return JsonConvert.SerializeObject(jodata);
        }

        /// <summary>
        /// 处理JCloudEnum
        /// </summary>
        private JObject jcloudEnums;
        /// <summary>
        /// 根据时间戳获取时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        private DateTime GetDateTime(int timeStamp)
        {
            // Adds the given seconds to the Unix epoch expressed in local time; for example 90
            // gives 1 minute 30 seconds after the epoch.
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // The widening to long comes before multiplying by 10,000,000 ticks per second,
            // because a timestamp near 2,000,000,000 seconds would overflow int arithmetic.
            long lTime = (long)timeStamp * 10000000L;
            TimeSpan toNow = new TimeSpan(lTime);
            DateTime result = dt.Add(toNow);
            return result;
        }

        private JToken SortJArray(string sortValue, JToken jArray)
        {
            try
            {
                // sortValue uses the "field#direction;..." form built by TableDataSort. On any
                // failure the error is logged and the input is returned in its original order.
                JavaScriptEngine jse = new JavaScriptEngine();
                string result = jse.JsonOrderBy(jArray, sortValue);
                jArray = JArray.Parse(result);
            }
            catch (Exception e)
            {
                logger.Error("排序失败" + e);
            }
            return jArray;
        }
    }
}
