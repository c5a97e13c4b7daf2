/*
 * Plain reply shape with a success flag, a numeric code, a message and a data string, all
 * read-write properties.
 */
namespace TELVOVIO.OpenCloudPrint.PrintClient.Link
{
    class WebSocketResult
    {
        public bool success
        {
            get;
            set;
        }

        /// <summary>
        /// 适配CPS平台
        /// </summary>
        public int code
        {
            get;
            set;
        }

        public string msg
        {
            get;
            set;
        }

        public string data
        {
            get;
            set;
        }

    }
}
