/*
 * Exposes connection, certificate and user details from the AppManager.Instance singleton as
 * read-only display strings for a Prism region view. Each getter reads the singleton when called,
 * and it falls back to "Unknown" when the source object or field is missing. No state is stored in
 * the view model itself.
 */
using Microsoft.Win32;
using Prism.Regions;
using Prism.Unity;
using VALDADEX.Events;
using System;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// ステータス情報用のViewModelクラス。
    /// </summary>
    public class ConnectStatusControlViewModel : ViewModel, INavigationAware, IRegionMemberLifetime
    {

        // 生存設定(常に状態を維持する)
        public bool KeepAlive { get; } = false;

        // サーバ名
        public string ServerName
        {
            get { return (AppManager.Instance.ConnectInfo == null || string.IsNullOrEmpty(AppManager.Instance.ConnectInfo.TenantCode)) ? "Unknown" : AppManager.Instance.ConnectInfo.TenantCode; }
        }

        // サーバーホスト
        public string ServerHost
        {
            get { return (AppManager.Instance.ConnectInfo == null || string.IsNullOrEmpty(AppManager.Instance.ConnectInfo.Server)) ? "Unknown" : AppManager.Instance.ConnectInfo.Server; }
        }

        // サーバーポート
        public string ServerPort
        {
            // Only a null ConnectInfo yields "Unknown"; otherwise the port's own ToString result
            // is shown.
            get { return (AppManager.Instance.ConnectInfo == null) ? "Unknown" : AppManager.Instance.ConnectInfo.Port.ToString(); }
        }

        // 証明書CN
        public string CertCn
        {
            get { return (AppManager.Instance.CsertInfo == null || string.IsNullOrEmpty(AppManager.Instance.CsertInfo.SubjectCN)) ? "Unknown" : AppManager.Instance.CsertInfo.SubjectCN; }
        }

        // 証明書シリアル番号
        public string CertSerial
        {
            get { return (AppManager.Instance.CsertInfo == null || string.IsNullOrEmpty(AppManager.Instance.CsertInfo.SerialNumber)) ? "Unknown" : AppManager.Instance.CsertInfo.SerialNumber; }
        }

        // 証明書の有効期限
        public string CertExpire
        {
            // A non-null CsertInfo always yields a date in yyyy/MM/dd HH:mm:ss form; only a null
            // object gives "Unknown".
            get { return (AppManager.Instance.CsertInfo == null) ? "Unknown" : AppManager.Instance.CsertInfo.NotAfter.ToString("yyyy/MM/dd HH:mm:ss"); }
        }

        // ユーザ名
        public string UserName
        {
            get
            {
                if (AppManager.Instance.UserInfo == null)
                {
                    return "Unknown";
                }
                // When both surname and given name are empty, UserId is returned as is, with no
                // "Unknown" fallback. Otherwise the two parts are joined with a space and trimmed,
                // so surname "A" with an empty given name gives "A" rather than "A ".
                return (string.IsNullOrEmpty(AppManager.Instance.UserInfo.Surname) && string.IsNullOrEmpty(AppManager.Instance.UserInfo.GivenName)) ? AppManager.Instance.UserInfo.UserId : 
                    (AppManager.Instance.UserInfo.Surname + " " + AppManager.Instance.UserInfo.GivenName).Trim();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism navigates to the existing instance rather than creating
            // another.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public ConnectStatusControlViewModel()
        {

        }

    }

}
