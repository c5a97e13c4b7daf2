/*
 * Repository for PrintOptionsEntity rows, inheriting every DbContext method unchanged.
 */
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;

namespace TELVOVIO.OpenCloudPrint.DataAccess
{
    public class PrintOptionsManager : DbContext<PrintOptionsEntity>
    {
        public PrintOptionsManager() : base() { }
    }
}
