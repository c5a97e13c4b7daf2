/*
 * Repository for DictEntity rows, inheriting every DbContext data method unchanged.
 */
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;

namespace TELVOVIO.OpenCloudPrint.DataAccess
{
    public class DictManager : DbContext<DictEntity>
    {
        public DictManager() : base() { }
    }
}
