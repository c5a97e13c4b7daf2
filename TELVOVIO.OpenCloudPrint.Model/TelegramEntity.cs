namespace TELVOVIO.OpenCloudPrint.Model
{
    public class TelegramEntity
    {
        /// <summary>
        /// 电子面单打印 [客户端打印模块不处理]
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 传输数据类型：encryptData [客户端打印模块不处理]
        /// </summary>
        public string dataType { get; set; }

        /// <summary>
        /// 后端秘钥 [客户端打印模块不处理]
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// Carries the per-parcel print payload; the orderType, dataType and key fields above it
        /// are marked as ignored by the client print module.
        /// </summary>
        public Parameters parameters { get; set; }
    }

    /// <summary>
    /// One parcel's order data for a waybill, combining receiver, sender, shop, fee and batch
    /// details with the stock lines and picking locks used to lay out the label.
    /// </summary>
    public class CustomDataItem
    {
        /// <summary>
        /// 包裹序列号
        /// </summary>
        public string packageno { get; set; }

        /// <summary>
        /// 主表序号
        /// </summary>
        public int headerid { get; set; }

        /// <summary>
        /// 电商订单号
        /// </summary>
        public string sourceno { get; set; }

        /// <summary>
        /// 面单单号
        /// </summary>
        public string expresscode { get; set; }

        /// <summary>
        /// 邮政编码
        /// </summary>
        public string postcode { get; set; }

        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string receiverName { get; set; }

        /// <summary>
        /// 收货人电话/手机
        /// </summary>
        public string receiverMobile { get; set; }

        /// <summary>
        /// 收货人省份
        /// </summary>
        public string receiverProvince { get; set; }

        /// <summary>
        /// 收货人城市
        /// </summary>
        public string receiverCity { get; set; }

        /// <summary>
        /// 收货人区县
        /// </summary>
        public string receiverDistrict { get; set; }

        /// <summary>
        /// 收货人详细地址
        /// </summary>
        public string receiverAddress { get; set; }

        /// <summary>
        /// 平台类型
        /// </summary>
        public string tradetype { get; set; }

        /// <summary>
        /// sku总件数
        /// </summary>
        public int skucount { get; set; }

        /// <summary>
        /// 发货人所在省
        /// </summary>
        public string comprovince { get; set; }

        /// <summary>
        /// 代收货款金额
        /// </summary>
        public float codFee { get; set; }

        /// <summary>
        /// 发货人所在市
        /// </summary>
        public string comcity { get; set; }

        /// <summary>
        /// 发货人所在区
        /// </summary>
        public string comdistrict { get; set; }

        /// <summary>
        /// 发货人地址 格式：XXX省+XXX市+XXX区+XXXXXXX详细地址
        /// </summary>
        public string comadress { get; set; }

        /// <summary>
        /// 寄件方姓名
        /// </summary>
        public string sender { get; set; }

        /// <summary>
        /// 寄件方固定电话
        /// </summary>
        public string sendertel { get; set; }

        /// <summary>
        /// 寄件方手机
        /// </summary>
        public string sendermobile { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public float weight { get; set; }

        /// <summary>
        /// 是否COD
        /// </summary>
        public string isCod { get; set; }

        /// <summary>
        /// Held as a long, not a date string like paydate, so its unit and epoch come from whoever
        /// fills it.
        /// </summary>
        public long created { get; set; }

        /// <summary>
        /// 面单打印状态
        /// </summary>
        public string printstatus { get; set; }

        /// <summary>
        /// 子订单行号,如：1、2、3
        /// </summary>
        public int indexno { get; set; }

        /// <summary>
        /// 包裹状态：0 已作废包裹 1 有效包裹
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Value types here (int, float, long) default to zero when absent from the payload, so
        /// zero cannot be told apart from a missing value.
        /// </summary>
        public string pltmcode { get; set; }

        /// <summary>
        /// 店铺代码
        /// </summary>
        public string shopcode { get; set; }

        /// <summary>
        /// 店铺名
        /// </summary>
        public string shopname { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int packnum { get; set; }

        /// <summary>
        /// 包裹类型 包裹体积:M小包、L大包、X小件物品
        /// </summary>
        public string packtype { get; set; }

        /// <summary>
        /// sku类型
        /// </summary>
        public string tradeskutype { get; set; }

        /// <summary>
        /// 当前批次流水号
        /// </summary>
        public string batchno { get; set; }

        /// <summary>
        /// 订单流水号（可用作打印顺序号）
        /// </summary>
        public int orderno { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string paydate { get; set; }

        public string custid { get; set; }

        public string destcode { get; set; }

        public string whcode { get; set; }

        public string origincode { get; set; }

        public string bigpen { get; set; }

        /// <summary>
        /// 快递费用
        /// </summary>
        public float payfee { get; set; }

        /// <summary>
        /// 笔方销售属性
        /// </summary>
        public string pencode { get; set; }

        public string centercode { get; set; }

        public string centername { get; set; }

        public float basicweight { get; set; }

        public string cancelcode { get; set; }

        public string ownercode { get; set; }

        /// <summary>
        /// 是否已同步到接入商1已同 0或空没有
        /// </summary>
        public string issync { get; set; }

        public string expressName { get; set; }

        public int batchcount { get; set; }

        /// <summary>
        /// Structured list of stock lines; skusstr carries a string form of the same data, and
        /// nothing here keeps the two in step.
        /// </summary>
        public System.Collections.Generic.List<SkusItem> skus { get; set; }

        /// <summary>
        /// Structured picking-lock list; lockinfosstr is its string counterpart and may be filled
        /// independently.
        /// </summary>
        public System.Collections.Generic.List<LockinfosItem> lockinfos { get; set; }

        public string skusstr { get; set; }

        public string lockinfosstr { get; set; }
    }
    /// <summary>
    /// One picking-lock line for a stock item, tying a quantity to the location code in lockkwcode.
    /// </summary>
    public class LockinfosItem
    {
        public string skuoid { get; set; }
        public string skucode { get; set; }
        public string skuname { get; set; }
        public string procode { get; set; }
        public string proname { get; set; }
        /// <summary>
        /// Quantity of this item under the lock, kept separate from pickcount, so the two may
        /// differ.
        /// </summary>
        public int skucount { get; set; }
        public string lockkwcode { get; set; }
        /// <summary>
        /// Held as a string rather than a bool, matching the string-coded flags elsewhere such as
        /// isCod and status.
        /// </summary>
        public string ispick { get; set; }
        public int pickcount { get; set; }
    }
    /// <summary>
    /// One stock line packed into the parcel, with counts and date fields as strings.
    /// </summary>
    public class SkusItem
    {
        public string skuoid { get; set; }
        public string skucode { get; set; }
        public string skuname { get; set; }
        public string procode { get; set; }
        public string proname { get; set; }
        public int skucount { get; set; }
        public int wkcount { get; set; }
        /// <summary>
        /// A string here, unlike the long created on CustomDataItem, so the two need not share a
        /// format.
        /// </summary>
        public string created { get; set; }
        public string producted { get; set; }
        public int echeckcount { get; set; }
    }
}
