/*
 * GET api/ShutDownServer ends the whole process with exit code 0, but only for local requests;
 * others get 403.
 */
using System;
using System.Net;
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class ShutDownServerController : ApiController
    {
        // GET api/ShutDownServer
       public void Get()
        {
            if (!RequestContext.IsLocal)
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            System.Environment.Exit(0);
        }
    }
}
