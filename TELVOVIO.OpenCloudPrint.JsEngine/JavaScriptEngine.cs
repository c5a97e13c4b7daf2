/*
 * Runs JavaScript over JSON data in one V8 engine shared by every instance, with lodash loaded
 * once when the first instance is built. Callers store a data model and an item as the script
 * globals _data and _item, then evaluate expressions, sort or sum against them. Each evaluation
 * writes the globals result and json and reads json back as JSON text. Because the engine is
 * static, globals set through one instance stay visible to all others until overwritten.
 */
using System;
using Microsoft.ClearScript.V8;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Interfaces;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.JsEngine
{
    public class JavaScriptEngine
    {
        private static ILogFactory log4NetFactory = new TELVOVIO.OpenCloudPrint.Logging.Log4Net.Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created by the first constructor call and then reused by every instance, so lodash and
        /// any injected globals persist across instances.
        /// </summary>
        private static V8ScriptEngine engine;

        public JavaScriptEngine()
        {
            if (engine == null)
            {
                engine = new V8ScriptEngine();
                //加载JS类库
                string _path = string.Format(@"{0}\Config\lodash.min.js", AppDomain.CurrentDomain.BaseDirectory);
                engine.Execute(File.ReadAllText(_path));
            }
        }
        /// <summary>
        /// 添加数据模型
        /// </summary>
        /// <param name="jo"></param>
        public void AddDataToContext(JToken jo)
        {
            // The serialized JSON is a valid JavaScript literal, so _data holds the full model,
            // and each call replaces the previous value.
            engine.Execute("var _data =" + JsonConvert.SerializeObject(jo));
        }
        /// <summary>
        /// 添加数据模型条目
        /// </summary>
        /// <param name="jitem"></param>
        public void AddItemContext(JToken jitem)
        {
            engine.Execute("var _item=" + JsonConvert.SerializeObject(jitem));
        }
        /// <summary>
        /// 执行脚本执行于engine的执行脚本
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public string ExecuteFunction(string script)
        {
            try
            {
                // The script is spliced in as an expression and its value passed through
                // JSON.stringify, so with _data {"total":3} the script "_data.total" returns "3".
                engine.Execute(@"
            var result = " + script + @";
            var json = JSON.stringify(result);
            ");

                return Convert.ToString(engine.Script.json);
            }
            catch (Exception ex)
            {
                logger.Error("JS engine execute error:" + ex.Message);
                // A bare throw keeps the original stack after logging.
                throw;
            }
        }
        /// <summary>
        /// 对JSON集合进行排序（以JS引擎进行排序)
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="sortValue"></param>
        /// <returns></returns>
        public string JsonOrderBy(object collection, string sortValue)
        {
            // The format is field#direction pairs split by semicolons: "name#asc;age" gives fields
            // ["name","age"] and directions ["asc",null]. A part with more than one '#' matches
            // neither branch and leaves both entries null.
            string[] _sorts = sortValue.Split(';');
            string[] _orders = new string[_sorts.Length];
            string[] _directions = new string[_sorts.Length];
            for (int i = 0; i < _sorts.Length; i++)
            {
                string[] _value = _sorts[i].Split('#');
                // 只有一个字段
                if (_value.Length == 1)
                {
                    _orders[i] = _value[0];
                }
                // 有排序方式，用#分隔
                if (_value.Length == 2)
                {
                    _orders[i] = _value[0];
                    _directions[i] = _value[1];
                }
            }
            //前置排序字段
            string sort_array = "";
            foreach (string sort in _orders)
                sort_array += JsonConvert.ToString(sort ?? "") + ",";
            sort_array = "[" + sort_array.TrimEnd(',') + "]";
            //前置排序方式
            string direction_array = "";
            foreach (string direction in _directions)
                direction_array += JsonConvert.ToString(direction ?? "") + ",";
            direction_array = "[" + direction_array.TrimEnd(',') + "]";
            //引擎执行
            engine.Execute(@"
            var result = _.orderBy(" + (collection == null ? "" : collection.ToString()) + ", " + sort_array + ", " + direction_array + @");
            var json = JSON.stringify(result);
            //Console.WriteLine(json);
            ");

            // The collection is inserted through ToString, so it must render as JavaScript source
            // such as a JArray's JSON text; a null collection leaves the first argument empty.
            return Convert.ToString(engine.Script.json);
        }
        /// <summary>
        /// lodash求和
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public string JsonArraySum(object collection, string field)
        {
            try
            {
                // The unary plus makes each value a number, and ||0 turns NaN or a missing path
                // into 0: with field "a", [{"a":"2"},{"a":"x"},{}] sums to 2.
                engine.Execute(@"
            var result = _.sumBy(" + (collection == null ? "" : collection.ToString()) + @",function(x){return (+_.get(x, " + JsonConvert.ToString(field ?? "") + @")||0);});
            var json = JSON.stringify(result);
            //Console.WriteLine(json);
            ");

                return Convert.ToString(engine.Script.json);
            }
            catch (Exception ex)
            {
                logger.Error("JsonArray sum error:" + ex.Message);
                throw;
            }
        }
    }
}
