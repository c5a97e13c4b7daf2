using System;
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class ShutDownServerController : ApiController
    {
        // GET api/ShutDownServer
       public void Get()
        {
            System.Environment.Exit(0);
        }
    }
}
