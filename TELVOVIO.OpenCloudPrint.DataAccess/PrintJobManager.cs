/*
 * Repository for PrintJobEntity rows, inheriting every DbContext data method unchanged.
 */
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;

namespace TELVOVIO.OpenCloudPrint.DataAccess
{

    public class PrintJobManager : DbContext<PrintJobEntity>
    {
        public PrintJobManager() : base() { }
    }
}
