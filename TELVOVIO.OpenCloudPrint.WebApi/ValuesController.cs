/*
 * Only the list GET does any work, returning two strings with random suffixes; the single GET
 * returns a constant, and POST, PUT and DELETE accept input and discard it.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Collections.Generic;
using System.Web.Http;


namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class ValuesController : ApiController
    {
        static string appName = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", appName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // GET api/values
        public IEnumerable<string> Get()
        {
            logger.Debug("GET api/values");
            // Next excludes its upper bound, so the first suffix falls in 0 to 9999 and the second
            // in 10000 to 999999, giving for example value1427 and value2512345.
            return new string[] { "value1" + new Random().Next(0, 10000).ToString(), "value2" + new Random().Next(10000, 1000000).ToString() };
        }

        // GET api/values/5
        public string Get(int id)
        {
            return "value";
        }

        // POST api/values
        public void Post([FromBody]string value)
        {
        }

        // PUT api/values/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/values/5
        public void Delete(int id)
        {
        }
    }
}
