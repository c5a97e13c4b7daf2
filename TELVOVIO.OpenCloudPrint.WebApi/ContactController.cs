/*
 * POST and PUT both return the bound contact unchanged, or null when no body binds.
 */
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class ContactController : ApiController
    {
       public Contact Post(Contact contact)
        {
            return contact;
        }

        public Contact Put(Contact contact)
        {
            return contact;
        }
    }
}
