/*
 * Pairs a system ID with the secret that keys its auth-key.
 */
namespace Branebex.Common.ServiceToken.ApiIdentity.Model
{
    public class SystemModel
    {
        public string SystemID { get; set; }
        public string Secret { get; set; }
    }
}
