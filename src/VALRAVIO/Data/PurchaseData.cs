/*
 * Holds one private string field for a purchased account.
 */
using Lib;

namespace VALRAVIO.Data
{
    class PurchaseData
    {
        private string purchased_account;
    }
}
