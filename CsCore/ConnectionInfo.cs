using CsCore.Contract;

namespace CsCore
{
    /// <summary>
    /// The tenant and its OneGate server; the one row stored in SettingDatabase.
    /// </summary>
    public class ConnectionInfo
    {
        [SQLite.PrimaryKey] public int ID { get; set; } = 1;
        public string TenantCode { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Scheme { get; set; } = "https";

        [SQLite.Ignore] public bool IsFQDNSEmpty => string.IsNullOrEmpty(Server);

        /// <summary>The OneGate server's base URL, e.g. https://host:8443; a default port is left out (https://host).</summary>
        [SQLite.Ignore] public string BaseUrl => new UriBuilder(Scheme, Server, Port).Uri.GetLeftPart(UriPartial.Authority);

        public void From(OneGateServerInfo info)
        {
            TenantCode = info.TenantCode ?? TenantCode;
            Server = info.Fqdns?.FirstOrDefault();
            Port = info.Port;
            Scheme = info.Scheme ?? "https";
        }
    }
}
