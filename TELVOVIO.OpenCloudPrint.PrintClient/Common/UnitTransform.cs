/*
 * Converts length strings and numbers between units for printing. A string such as "12mm" is split
 * into value and unit, converted to inches, then to printer dots at 203 per inch or to print units
 * of hundredths of an inch. Design units of 0.1 mm go both ways through the same path. Amounts
 * with up to nine integer digits and two decimals are turned into Chinese uppercase money text.
 * LengthUnitData carries a parsed value and unit; the unit is empty for a bare number.
 */
using System;
using System.Text.RegularExpressions;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// 长度单位转化处理工具类
    /// </summary>
    public static class UnitTransform
    {
        /// <summary>
        /// Printer dots per inch, used for px in both directions. mmDPI is the same density rounded
        /// to whole dots per millimetre (203 / 25.4 ≈ 7.99).
        /// </summary>
        private const Int32 inchDPI = 203;//横向和纵向
        private const Int32 mmDPI = 8;



        /// <summary>
        /// 长度单位数据转成英寸
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static float StrDataTransToInch(string data, string defaultUnit = "")
        {
            // Null or empty input counts as zero. A bare number has no unit, so defaultUnit
            // decides: "mm" divides by 25.4, "px" by 203, and anything else by 100, treating the
            // number as hundredths of an inch. For example "150" with no default gives 1.5, and
            // "254mm" gives 10.
            if (string.IsNullOrEmpty(data)) return 0;
            LengthUnitData unitData = StrDataSplit(data);
            float result = unitData.Value;
            switch (unitData.Unit)
            {
                case "px":
                    result = result / inchDPI;
                    break;
                case "cm":
                    result = result / 2.54f;
                    break;
                case "inch":
                    break;
                case "mm":
                    result = result / 25.4f;
                    break;
                default:
                    if (defaultUnit == "mm")
                    {
                        result = result / 25.4f;
                    }
                    else
                    {
                        if (defaultUnit == "px")
                        {
                            result = result / inchDPI;
                        }
                        else
                        {
                            result = result / 100f;
                        }

                    }
                    break;


            }
            return result;
        }


        /// <summary>
        /// 长度单位数据转成Pix
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float StrDataTransToPix(string data)
        {
            // With px as the default, a bare number is read as dots and comes back unchanged apart
            // from float rounding: "406" → 2 inches → 406, while "1inch" gives 203.
            float result = UnitTransform.StrDataTransToInch(data, "px");
            return UnitTransform.InchToPix(result);
        }

        /// <summary>
        /// 长度单位数据转成打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float StrDataTransToPrintUnit(this string data)
        {
            // A bare number is read as hundredths of an inch and multiplied back by 100, so it
            // passes through unchanged; "1inch" gives 100, and so does "2.54cm".
            float result = UnitTransform.StrDataTransToInch(data, "");
            return UnitTransform.TransInchToDOCPrintInch(result);
        }

        /// <summary>
        /// 英寸转换成WORD打印长度
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float TransInchToDOCPrintInch(float data)
        {
            // Dividing by 0.01 multiplies by 100, turning inches into hundredths of an inch: 2.5
            // gives 250, subject to float rounding.
            return data / 0.01f;
        }

        /// <summary>
        /// 英寸转成Pix
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float InchToPix(float data)
        {
            return Convert.ToSingle(data * inchDPI);
        }

        /// <summary>
        /// mm转换成pix
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float mmToPix(float data)
        {
            // Uses the rounded 8 dots per mm, so 10 mm gives 80 dots, where InchToPix of the same
            // length gives about 79.9.
            return Convert.ToSingle(data * mmDPI);
        }

        /// <summary>
        /// 带单位的参数值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static LengthUnitData StrDataSplit(string data)
        {
            // A string that parses as a number whole is returned with an empty unit. Otherwise
            // exactly one of cm, mm, px or inch must appear; it is removed and the rest is parsed,
            // so "1.5 cm" gives 1.5 and "cm". "1cm2mm" throws ApplicationException for two units,
            // and leftover text such as "12mmx" makes Convert.ToSingle throw FormatException.
            LengthUnitData result = new LengthUnitData();
            Single value=0f;
            if (IsNum(data,out value))
            {
                result.Value = value;
            }
            else
            {
                //匹配单位
                Regex unitRegex = new Regex("cm|mm|px|inch");
                if (unitRegex.IsMatch(data))
                {
                    MatchCollection collection = unitRegex.Matches(data);
                    if (collection.Count > 1)
                    {
                        throw new System.ApplicationException(data + "存在多个单位字符，请检长度单位信息。");
                    }
                    result.Unit = collection[0].ToString();
                    result.Value = Convert.ToSingle(data.Replace(result.Unit, "").Trim());

                }
                else
                {
                    //抛出数据异常
                    throw new System.ApplicationException(data + "长度单位数据错误，仅支持单位cm、mm、px、inch");
                }

            }
            return result;
        }

        /// <summary>
        /// 判断是否是数字类型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsNum(string data,out Single result)
        {
            // Parsing uses the current culture. Null or unparsable input is caught and reported as
            // false, with result 0.
            result = 0f;
            try
            {
                 result = Convert.ToSingle(data.Trim());
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 设计器的尺寸单位转打印WORD的文档尺寸单位
        /// 设计器单位“1”为 0.1毫米；
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float TransDesignUnitToPrintUnit(string data)
        {
            // The value is scaled to millimetres, read back as a mm string and converted through
            // inches: "254" → 25.4 mm → 1 inch → 100. Parse errors are rethrown unchanged.
            float result= 0f;

            try
            {
                float value = Convert.ToSingle(data);

                result = UnitTransform.TransInchToDOCPrintInch(UnitTransform.StrDataTransToInch((value * 0.1).ToString(), "mm"));
                
            }
            catch (Exception)
            {
                
                throw;
            }

            return result;
        }

        /// <summary>
        /// Word文档尺寸单位转设计器单位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float TransPrintUnitToDesignUnit(float data)
        {
            // Reverses TransDesignUnitToPrintUnit. The number goes through StrDataTransToInch with
            // no unit, so it is divided by 100 and then scaled by 254 design units per inch; 100
            // gives 254.
            float result = 0f;
            result = UnitTransform.StrDataTransToInch(data.ToString(), "");
            return result * 25.4f * 10f;
            
        }


        /// <summary>
        /// 转mm值打印值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float mmToPrintUnit(string data)
        {
            float result = 0f;
            try
            {
                // "25.4" gives 1 inch and 100 print units. Unlike the string helpers above, this
                // method throws on text that carries a unit.
                result = Convert.ToSingle(data)/25.4f;

                return UnitTransform.TransInchToDOCPrintInch(result);

            }
            catch (Exception)
            {

                throw;
            }
        }


        #region 金额转换
        /// <summary>
        /// 数字金额大写转换函数，要用到正则表达式，先取金额（890) ，再取仟佰拾亿仟佰拾万仟佰拾元(0890 0000) ，然后将其补足为拾万仟佰拾元的格式(0890 0000) ，再将其转换为大写的形式。
        /// 数字金额大写转换
        /// </summary>
        /// <param name="num">传入要转换的数字</param>
        /// <returns>返回中文金额</returns>
        public static string GetMoneyUpper(string num)
        {
            // Input that fails RegexAmount returns this range message instead of throwing. The
            // integer and decimal parts are converted separately, and 整 is added only when there
            // are no decimals: "1005.3" gives 壹仟零伍圆叁角, and "0" gives 零圆整.
            string sRet = "仅支持0.01~999999999.99范围内的数字";

            if (RegexAmount(num))
            {
                string[] digital = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖", "拾" };
                //整数部分
                string[] sTmp = num.Split(new char[] { '.' });
                string sIntUpper = GetIntUpper(digital, sTmp[0]);
                string sDec = "整";
                // An integer part with a leading zero and more digits, such as "05", converts to
                // "", so the range message is returned.
                if (sIntUpper != "")
                {
                    if (sTmp.Length == 1)
                    {
                        if (sTmp[0] == "0")
                        {
                            sIntUpper = "零圆";
                        }
                    }
                    else
                    {
                        //取小数部分
                        if (sTmp.Length == 2 && sTmp[1].Length > 0)
                        {
                            sDec = GetDecUpper(digital, sTmp[1]);
                        }
                    }

                    sRet = sIntUpper + sDec;
                }
            }

            return sRet;
        }
        /// <summary>
        /// 整数部分大写转换
        /// </summary>
        /// <param name="upper">转换基础字符串数组</param>
        /// <param name="str">数值字符串</param>
        /// <returns>转换结果</returns>
        private static string GetIntUpper(string[] upper, string str)
        {
            // Each digit is written with its place unit counted from the right, then the ordered
            // replacements below collapse the zeros: the raw 壹仟零佰零拾伍圆 for "1005" becomes 壹仟零伍圆.
            // The nine entries of unit allow nine digits; longer input returns "".
            string sRet = "";
            string[] unit = { "圆", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿" };
            string sTmp = "";
            string sValue = "";
            int iValue = 0;
            int iLen = str.Length;
            //超出范围的不作处理 
            if (iLen < 10)
            {
                if (str[0].ToString() == "0")
                {
                    if (str.Length == 1)
                    {
                        sRet = "零圆";
                    }
                }
                else
                {
                    //位值
                    for (int i = 0; i < iLen; i++)
                    {
                        iValue = Convert.ToInt32(str[i].ToString());
                        sValue = upper[iValue].ToString();
                        sTmp = unit[iLen - i - 1].ToString();
                        sRet = sRet + sValue + sTmp;
                    }

                    // Zero-unit pairs first become a bare 零, runs of 零 then shrink, zeros before 万
                    // and 圆 are dropped, and 亿万 loses 万 when the whole ten-thousands group is
                    // zero. "100000000" goes 壹亿零仟零佰零拾零万零仟零佰零拾零圆 → 壹亿零零零零万零零零零圆 → 壹亿零零万零零圆 → 壹亿零万零圆
                    // → 壹亿万圆 → 壹亿圆.
                    sRet = sRet.Replace("零拾", "零");
                    sRet = sRet.Replace("零佰", "零");
                    sRet = sRet.Replace("零仟", "零");
                    sRet = sRet.Replace("零零零", "零");
                    sRet = sRet.Replace("零零", "零");
                    sRet = sRet.Replace("零零零万", "万");
                    sRet = sRet.Replace("零零万", "万");
                    sRet = sRet.Replace("零万", "万");
                    sRet = sRet.Replace("零零零圆", "圆");
                    sRet = sRet.Replace("零零圆", "圆");
                    sRet = sRet.Replace("零圆", "圆");
                    sRet = sRet.Replace("亿万", "亿");
                }
            }

            return sRet;
        }
        /// <summary>
        /// 小数部分大写转换
        /// </summary>
        /// <param name="upper">转换基础字符串数组</param>
        /// <param name="str">数值字符串</param>
        /// <returns>转换结果</returns>
        private static string GetDecUpper(string[] upper, string str)
        {
            // Digit i takes 角 and then 分, and zeros are kept, so "50" gives 伍角零分. RegexAmount
            // limits this part to two digits, so unit is never indexed past its end.
            string sRet = "";
            string[] unit = { "角", "分" };

            for (int i = 0; i < str.Length; i++)
            {
                int iValue = Convert.ToInt32(str[i].ToString());
                sRet = sRet + upper[iValue].ToString() + unit[i].ToString();
            }

            return sRet;
        }

        /// <summary>
        /// 判断字符类型(仅支持9位整数与2位小数范围内的对象数值)
        /// </summary>
        /// <param name="Integer">字符</param>
        /// <returns>true表示类型正确、false为类型错误</returns>
        private static bool RegexAmount(string Integer)
        {
            // Accepts one to nine digits with an optional point followed by one or two digits:
            // "12.5" passes, while "12.", "-1" and "1,000" fail.
            Regex regex = new Regex("^\\d{1,9}(\\.\\d{1,2})?$");
            return regex.IsMatch(Integer);
        }

        /// <summary>
        /// Returns only the numeric part of a length string whatever its unit, so "12mm" and "12px"
        /// both give 12. Null input, two units or any parse error give 0.
        /// </summary>
        public static float GetDataValue(string strData)
        {
            try
            {
               return  StrDataSplit(strData).Value;
            }
            catch (Exception)
            {
                
                return 0f;
            }

        }
        #endregion
    }

    /// <summary>
    /// 长度数据单位实体
    /// </summary>
    public class LengthUnitData
    {
        //带单位的参数值
        //有单位的数据参数
        /// <summary>
        /// 长度值
        /// </summary>
        private Single dataValue;
        /// <summary>
        /// 单位
        /// </summary>
        private String dataUnit;

        /// <summary>
        /// 长度值
        /// </summary>
        public Single Value
        {
            get { return dataValue; }
            set { dataValue = value; }
        }
        /// <summary>
        /// 长度单位
        /// </summary>
        public String Unit
        {
            get { return dataUnit; }
            set { dataUnit = value; }
        }

        /// <summary>
        /// An empty Unit is what StrDataSplit leaves for a bare number, and StrDataTransToInch then
        /// falls back to its defaultUnit.
        /// </summary>
        public LengthUnitData()
        {
            this.dataValue = 0f;
            this.dataUnit = "";
        }
    }
}
