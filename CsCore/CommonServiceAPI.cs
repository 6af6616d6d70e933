using System.Net;
using CsCore.Contract;
using CsCore.Properties;
using Newtonsoft.Json;

namespace CsCore
{
    public interface ICommonServiceAPI
    {
        Task<OneGateServerInfo> Resolve(string tenantCode, Action<ProxyInfo> promptProxyCredential);

        ProxyInfo GetProxyInfo();
    }

    /// <summary>
    /// The tenant resolver (the common service): GET {ServiceUrl}/api/tenants/{tenantCode}.
    /// </summary>
    public class CommonServiceAPI : ICommonServiceAPI
    {
        /// <summary>The resolver's base URL; the login program sets it from Options.CommonServiceUrl.</summary>
        public static string ServiceUrl;

        private ProxyInfo proxyInfo = new ProxyInfo();

        public ProxyInfo GetProxyInfo()
        {
            return proxyInfo;
        }

        /// <summary>
        /// Asks the resolver through the system proxy. A proxy's 407 sets ProxyInfo.Uri and asks the
        /// callback for credentials, then tries again. An unknown tenant throws an exception whose
        /// InnerException is TenantIsNotExistsException.
        /// </summary>
        public async Task<OneGateServerInfo> Resolve(string tenantCode, Action<ProxyInfo> promptProxyCredential)
        {
            if (string.IsNullOrEmpty(ServiceUrl))
            {
                throw new InvalidOperationException(Resources.RsStrMsgCommonServiceIsNotSet);
            }
            var url = $"{ServiceUrl.TrimEnd('/')}/api/tenants/{Uri.EscapeDataString(tenantCode)}";
            while (true)
            {
                using var client = Util.CreateHttpClient(proxyInfo);
                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(url);
                }
                catch (HttpRequestException ex)
                {
                    throw new Exception(Resources.RsStrMsgResolveFailed, ex);
                }
                using (response)
                {
                    if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        proxyInfo.Uri = WebRequest.DefaultWebProxy?.GetProxy(new Uri(url))?.ToString();
                        promptProxyCredential(proxyInfo);
                        if (proxyInfo.Empty)
                        {
                            throw new Exception(Resources.RsStrMsgProxyAuthenticationFailed);
                        }
                        continue;
                    }
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new Exception(Resources.RsStrMsgTenantIsNotExists, new TenantIsNotExistsException());
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"{Resources.RsStrMsgResolveFailed} (HTTP {(int)response.StatusCode})");
                    }
                    var info = JsonConvert.DeserializeObject<OneGateServerInfo>(await response.Content.ReadAsStringAsync());
                    info.TenantCode ??= tenantCode;
                    return info;
                }
            }
        }
    }
}
