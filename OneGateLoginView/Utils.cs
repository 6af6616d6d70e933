/*
 * Turns the outcome of a WebView2 navigation into a localized error message for display.
 * GetHttpErrorMessage looks up a resource string for most known WebErrorStatus values. For the
 * Unknown status it checks the HTTP status code and the page body to spot client certificate
 * problems, using IsSslCerticateError, which relies on Util.IsSslCerticateError to match the body.
 * It also tells the caller through an out flag whether to clear the selected client certificate,
 * and adds the HTTP status code to the message unless a certificate branch returned early.
 */
using CsCore;
using Microsoft.Web.WebView2.Core;
using System;
using System.Linq;
using System.Text;

namespace OneGateLoginView
{
    class Utils
    {
        /// <summary>
        /// Returns true only when both checks pass, so a 400 whose body does not match is not
        /// treated as a certificate failure. documentBody goes to Util unchanged, so a null body is
        /// passed on as null here.
        /// </summary>
        public static bool IsSslCerticateError(CoreWebView2NavigationCompletedEventArgs e, string documentBody)
        {
            // https://learn.microsoft.com/en-us/microsoft-edge/webview2/reference/winrt/microsoft_web_webview2_core/corewebview2loaderrorstatus
            if (e.HttpStatusCode == 400 && Util.IsSslCerticateError(documentBody))
            {
                return true;
            }
            // B/E仕様で、クライアント証明書情報を含むリクエストの場合はHTTPリクエストが失敗するようにしたため
            // WebView2のWebErrorStatusが判別できる400エラーはnginxのエラーなのでクライアント証明書に関するエラーと判断している
            return false;
        }

        /// <summary>
        /// clearSelectedCert is set to true only by the two certificate branches under Unknown.
        /// certicatesIsEmpty is read only when the body reports that no certificate was sent.
        /// </summary>
        public static string GetHttpErrorMessage(CoreWebView2NavigationCompletedEventArgs e, string documentBody, bool certicatesIsEmpty,
            out bool clearSelectedCert)
        {
            if (documentBody == null)
            {
                // The body is lowered and searched in the Unknown branch, so null becomes empty to
                // avoid a NullReferenceException there.
                documentBody = "";
            }
            StringBuilder sb = new StringBuilder();
            // An out parameter must be assigned on every path, so it starts as false before any
            // early return.
            clearSelectedCert = false;

            // Each listed status appends a single resource string, then breaks so that the HTTP
            // status suffix below is added.
            switch (e.WebErrorStatus)
            {
                case CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect: // 正しくない証明書
                    sb.Append(Properties.Resources.RsStrHttpErrCertificateCommonNameIsIncorrect);
                    break;

                case CoreWebView2WebErrorStatus.CertificateExpired: // 有効期限が切れた証明書
                    sb.Append(Properties.Resources.RsStrHttpErrCertificateExpired);
                    break;

                case CoreWebView2WebErrorStatus.ClientCertificateContainsErrors: // クライアント証明書にエラーが含まれる
                    sb.Append(Properties.Resources.RsStrHttpErrClientCertificateContainsErrors);
                    break;

                case CoreWebView2WebErrorStatus.CertificateRevoked: // 証明書が取り消されている
                    sb.Append(Properties.Resources.RsStrHttpErrCertificateRevoked);
                    break;

                case CoreWebView2WebErrorStatus.CertificateIsInvalid: // 証明書が無効
                    sb.Append(Properties.Resources.RsStrHttpErrCertificateIsInvalid);
                    break;

                case CoreWebView2WebErrorStatus.ServerUnreachable: // サーバーに接続できない
                    sb.Append(Properties.Resources.RsStrHttpErrServerUnreachable);
                    break;

                case CoreWebView2WebErrorStatus.Timeout: // 接続がタイムアウトしました
                    sb.Append(Properties.Resources.RsStrHttpErrTimeout);
                    break;

                case CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse: // サーバー応答が無効です
                    sb.Append(Properties.Resources.RsStrHttpErrErrorHttpInvalidServerResponse);
                    break;

                case CoreWebView2WebErrorStatus.ConnectionAborted: // 接続が中止されました
                    sb.Append(Properties.Resources.RsStrHttpErrConnectionAborted);
                    break;

                case CoreWebView2WebErrorStatus.ConnectionReset: // 接続がリセットされました
                    sb.Append(Properties.Resources.RsStrHttpErrConnectionReset);
                    break;

                case CoreWebView2WebErrorStatus.Disconnected: // 切断されました
                    sb.Append(Properties.Resources.RsStrHttpErrDisconnected);
                    break;

                case CoreWebView2WebErrorStatus.CannotConnect: // 接続できません
                    sb.Append(Properties.Resources.RsStrHttpErrCannotConnect);
                    break;

                case CoreWebView2WebErrorStatus.HostNameNotResolved: // ホスト名が解決されません
                    sb.Append(Properties.Resources.RsStrHttpErrHostNameNotResolved);
                    break;

                case CoreWebView2WebErrorStatus.OperationCanceled: // 操作がキャンセルされました
                    sb.Append(Properties.Resources.RsStrHttpErrOperationCanceled);
                    break;

                case CoreWebView2WebErrorStatus.RedirectFailed: // リダイレクトに失敗しました
                    sb.Append(Properties.Resources.RsStrHttpErrRedirectFailed);
                    break;

                case CoreWebView2WebErrorStatus.UnexpectedError: // 予期しないエラー
                    sb.Append(Properties.Resources.RsStrHttpErrUnexpectedError);
                    break;

                case CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired: // 有効な認証情報が必要です
                    sb.Append(Properties.Resources.RsStrHttpErrValidAuthenticationCredentialsRequired);
                    break;

                case CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired: // 有効なプロキシ認証が必要
                    sb.Append(Properties.Resources.RsStrHttpErrValidProxyAuthenticationRequired);
                    break;

                // Unknown is the status for the nginx 400 responses described above, so the body
                // is checked to tell the certificate cases apart.
                case CoreWebView2WebErrorStatus.Unknown:
                    // Checked first: a matching 400 returns the authentication-failed message at
                    // once, with no status code suffix.
                    if (IsSslCerticateError(e, documentBody))
                    {
                        clearSelectedCert = true;
                        sb.Append(Properties.Resources.RsStrHttpErrClientCertificateAuthFailed);
                        return sb.ToString();
                    }
                    else if (e.HttpStatusCode == 400 && documentBody.ToLower().IndexOf("No required SSL certificate was sent".ToLower()) >= 0)
                    {
                        // The body matched after both sides were lowered, so a body containing "no
                        // required ssl certificate was sent" counts as a match. With no
                        // certificates available the user is told none were found; otherwise the
                        // user is asked to select one.
                        if (certicatesIsEmpty)
                        {
                            sb.Append(Properties.Resources.RsStrHttpErrClientCertificateNotfound);
                        }
                        else
                        {
                            sb.Append(Properties.Resources.RsStrMsgSelectClientCertificate);
                        }
                        clearSelectedCert = true;
                        // This returns early, so the message carries no HTTP status code.
                        return sb.ToString();
                    }
                    else
                    {
                        // Any other Unknown result gets the generic message and then goes on to
                        // the status suffix.
                        sb.Append(Properties.Resources.RsStrHttpErrUnknown);
                    }
                    break;

                default:
                    // Statuses not listed above, including those added to the enum later, get the
                    // generic message.
                    sb.Append(Properties.Resources.RsStrHttpErrUnknown);
                    break;
            }

            // HTTPのレスポンスコードを表示する
            if (e.HttpStatusCode > 0)
            {
                // Only positive codes are shown. For example, 502 gives "<message> (HTTP Status
                // code: 502)".
                sb.Append(" (HTTP Status code: ");
                sb.Append(e.HttpStatusCode);
                sb.Append(")");
            }

            return sb.ToString();
        }
    }
}
