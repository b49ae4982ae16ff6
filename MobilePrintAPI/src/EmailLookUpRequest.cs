/*
 * Plain request model carrying an email address plus paired enable and value flags for company
 * code reset and new user.
 */
using System.Runtime.Serialization.Json;

namespace MobilePrintAPI
{
    public class EmailLookupRequest
    {
        public string Email { get; set; }
        public bool EnableResetCompanyCode { get; set; }
        public bool ResetCompanyCode { get; set; }

        public bool EnableNewUser { get; set; }
        public bool NewUser { get; set; }
    }
}
