namespace CsCore.Contract
{
    /// <summary>
    /// The tenant resolver's answer: where the tenant's OneGate server is.
    /// </summary>
    public class OneGateServerInfo
    {
        public string TenantCode { get; set; }
        public string[] Fqdns { get; set; }
        public int Port { get; set; } = 443;
        public string Scheme { get; set; } = "https";
    }
}
