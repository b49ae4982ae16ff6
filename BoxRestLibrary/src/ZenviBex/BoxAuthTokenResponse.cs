/*
 * Holds the OAuth token endpoint's JSON reply as read by DataContractJsonSerializer; expires_in
 * counts seconds, as the token callbacks treat it.
 */
namespace ZenviBex
{
    using System.Runtime.Serialization;

    [DataContract]
    public class BoxAuthTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string access_token;

        [DataMember(Name = "token_type")]
        public string token_type;

        [DataMember(Name = "expires_in")]
        public int expires_in;

        [DataMember(Name = "refresh_token")]
        public string refresh_token;
    }
}
