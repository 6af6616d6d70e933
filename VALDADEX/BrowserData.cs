/*
 * Data shapes for the browser: data-contract classes for proxy credentials, saved cookies and the
 * WebView2 navigation history, plus the host object exposed to page scripts. The DataMember names
 * on Webview2HistoryData map the camelCase fields of the DevTools JSON result onto PascalCase
 * properties, so renaming a property does not change what is read as long as its Name stays.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace VALDADEX
{
    /// <summary>
    /// プロキシ認証情報（ProxyAuth.ssbp に暗号化して保存する）
    /// </summary>
    [DataContract]
    public class ProxyAuthInfo
    {
        [DataMember] public string User { get; set; }
        [DataMember] public string Password { get; set; }
    }

    /// <summary>
    /// 保存するクッキー（Cookies.ssbp）
    /// </summary>
    [DataContract]
    public class BrowserCookies
    {
        [DataMember] public string Domain { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public long Expires { get; set; }
        [DataMember] public bool IsHttpOnly { get; set; }
        [DataMember] public bool IsSecure { get; set; }
        [DataMember] public bool IsSession { get; set; }
        [DataMember] public int SameSite { get; set; }
    }

    /// <summary>
    /// DevTools Protocol Page.getNavigationHistory の結果
    /// </summary>
    [DataContract]
    public class Webview2HistoryData
    {
        [DataMember(Name = "currentIndex")] public int CurrentIndex { get; set; }
        /// <summary>
        /// CurrentIndex is a position in this array, the entry the page currently shows.
        /// </summary>
        [DataMember(Name = "entries")] public Entry[] Entries { get; set; }

        [DataContract]
        public class Entry
        {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "url")] public string Url { get; set; }
            [DataMember(Name = "title")] public string Title { get; set; }
        }
    }

    /// <summary>
    /// ページのスクリプトに "ssbp" として公開するホストオブジェクト
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ScriptInterface : IDisposable
    {
        /// <summary>
        /// The BrowserControl that created this object; Dispose sets it to null, dropping the
        /// reference even if the script side still holds this object.
        /// </summary>
        private BrowserControl owner;

        public ScriptInterface(BrowserControl owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
            owner = null;
        }
    }
}
