/*
 * Settings that CmisClient turns into DotCMIS session parameters, with the endpoint as the only
 * required value.
 */
namespace Belveza.ECM.CMIS
{
    public enum CmisBinding
    {
        AtomPub,
        WebServices
    }

    public sealed class CmisConnectionOptions
    {
        public string EndpointUrl { get; set; }
        /// <summary>
        /// AtomPub unless set otherwise.
        /// </summary>
        public CmisBinding Binding { get; set; } = CmisBinding.AtomPub;
        public string RepositoryId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AuthenticationProviderClass { get; set; }
    }
}
