namespace OneGateLoginView.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OneGateLoginView.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   このリソース クラスを使用して、すべての resource lookup に関するスレッドの CurrentUICulture プロパティを
        ///   オーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   アプリケーションのアクティベートが必要であるメッセージ を検索します。
        /// </summary>
        public static string RcStrActivationRequired {
            get {
                return ResourceManager.GetString("RcStrActivationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アクティベート または Activate と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrButtonActivate {
            get {
                return ResourceManager.GetString("RcStrButtonActivate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ログイン または Login と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrButtonLogin {
            get {
                return ResourceManager.GetString("RcStrButtonLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   このアプリについて または About this app と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrLinkAboutThisApp {
            get {
                return ResourceManager.GetString("RcStrLinkAboutThisApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   終了 または Quit と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrLinkQuit {
            get {
                return ResourceManager.GetString("RcStrLinkQuit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   テナントコードを入力してください。 または Tenant code is required. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrMsgErrTenantCodeIsRequired {
            get {
                return ResourceManager.GetString("RcStrMsgErrTenantCodeIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ログイン - NordeVio または Login - NordeVio と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RcStrWindowTitle {
            get {
                return ResourceManager.GetString("RcStrWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバーに接続できません。ネットワーク設定をご確認ください。 または HTTP status code: {0} {1}
        ///一時的に障害が発生している可能性があります。しばらくたってから再度お試しください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrCannotConnect {
            get {
                return ResourceManager.GetString("RsStrHttpErrCannotConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   証明書で指定されたコモンネーム（FQDN）と接続先のアドレスが一致しません。 または HTTP status code: {0} {1}
        ///証明書が古いか、あるいは悪意あるサーバーに接続しようとしています。可能であればサーバーの管理者に連絡してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrCertificateCommonNameIsIncorrect {
            get {
                return ResourceManager.GetString("RsStrHttpErrCertificateCommonNameIsIncorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバー証明書またはそれよりも上位の証明書の有効期限が切れています。 または HTTP status code: {0} {1}
        ///証明書が古いか、あるいは悪意あるサーバーに接続しようとしています。可能であればサーバーの管理者に連絡してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrCertificateExpired {
            get {
                return ResourceManager.GetString("RsStrHttpErrCertificateExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバー証明書またはその証明書チェーンが不正です。 または HTTP status code: {0} {1}
        ///証明書が古いか、あるいは悪意あるサーバーに接続しようとしています。可能であればサーバーの管理者に連絡してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrCertificateIsInvalid {
            get {
                return ResourceManager.GetString("RsStrHttpErrCertificateIsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバー証明書またはそれよりも上位の証明書が失効しています HTTP status code: {0} {1}
        ///証明書が古いか、あるいは悪意あるサーバーに接続しようとしています。可能であればサーバーの管理者に連絡してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrCertificateRevoked {
            get {
                return ResourceManager.GetString("RsStrHttpErrCertificateRevoked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クライアント証明書が不正です。 または HTTP status code: {0} {1}
        ///クライアント証明書が不正です。別の証明書を指定するなど処置してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrClientCertificateAuthFailed {
            get {
                return ResourceManager.GetString("RsStrHttpErrClientCertificateAuthFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クライアント証明書またはその証明書チェーンに問題があります。 または HTTP status code: {0} {1}
        ///クライアント証明書が古いか、不正である可能性があります。別の証明書を指定するなど処置してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrClientCertificateContainsErrors {
            get {
                return ResourceManager.GetString("RsStrHttpErrClientCertificateContainsErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クライアント証明書が見つかりません HTTP status code: {0} {1}
        ///クライアント証明書が古いか、不正である可能性があります。別の証明書を指定するなど処置してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrClientCertificateNotfound {
            get {
                return ResourceManager.GetString("RsStrHttpErrClientCertificateNotfound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信が突然に中断されました。 または HTTP status code: {0} {1}
        ///サーバーとの通信が突然に中断されました。再度お試しください。接続の失敗が頻発する場合はサーバが正しく動作していない可能性があります。システム管理者にお問い合わせください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrConnectionAborted {
            get {
                return ResourceManager.GetString("RsStrHttpErrConnectionAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信が突然にリセットされました。 または HTTP status code: {0} {1}
        ///サーバーとの通信が突然にリセットされました。再度お試しください。接続の失敗が頻発する場合はサーバが正しく動作していない可能性があります。システム管理者にお問い合わせください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrConnectionReset {
            get {
                return ResourceManager.GetString("RsStrHttpErrConnectionReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   リモートサーバーまたはプロキシとの接続が切れました。 または HTTP status code: {0} {1}
        ///通信経路上にある何らかのサーバー（プロキシーサーバーなど）との接続が切れました。再度お試しください。接続の失敗が頻発する場合はサーバが正しく動作していない可能性があります。システム管理者にお問い合わせください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrDisconnected {
            get {
                return ResourceManager.GetString("RsStrHttpErrDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバーからの応答が想定外のものです。 または HTTP status code: {0} {1}
        ///接続先のサーバーが正しく動作していない可能性があります。システム管理者にお問い合わせください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrErrorHttpInvalidServerResponse {
            get {
                return ResourceManager.GetString("RsStrHttpErrErrorHttpInvalidServerResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ホストを解決できません。 または HTTP status code: {0} {1}
        ///ネットワーク設定をご確認ください。URLミスが原因で名前解決ができていない可能性があります。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrHostNameNotResolved {
            get {
                return ResourceManager.GetString("RsStrHttpErrHostNameNotResolved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   操作がキャンセルされました。 または HTTP status code: {0} {1}
        ///通信が非同期的にキャンセルされました。再度お試しください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrOperationCanceled {
            get {
                return ResourceManager.GetString("RsStrHttpErrOperationCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   リダイレクトが失敗しました。 または HTTP status code: {0} {1}
        ///HTTPリダイレクトを処理できませんでした。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrRedirectFailed {
            get {
                return ResourceManager.GetString("RsStrHttpErrRedirectFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求を実行できなかったため、サーバーに到達できません。 または HTTP status code: {0} {1}
        ///ネットワーク設定をご確認ください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrServerUnreachable {
            get {
                return ResourceManager.GetString("RsStrHttpErrServerUnreachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   タイムアウトしました。 または HTTP status code: {0} {1}
        ///サーバーからの応答がなくタイムアウトになりました。再度お試しください。接続の失敗が頻発する場合はサーバが正しく動作していない可能性があります。システム管理者にお問い合わせください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrTimeout {
            get {
                return ResourceManager.GetString("RsStrHttpErrTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信に失敗しました。 または HTTP status code: {0} {1}
        ///詳細不明。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrUnexpectedError {
            get {
                return ResourceManager.GetString("RsStrHttpErrUnexpectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続に失敗しました。 または HTTP status code: {0} {1}
        ///原因不明です。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrUnknown {
            get {
                return ResourceManager.GetString("RsStrHttpErrUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   認証情報が不正です。 または HTTP status code: {0} {1}
        ///認証情報が不正です。別のIDを使ってログインするなど処置してください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrValidAuthenticationCredentialsRequired {
            get {
                return ResourceManager.GetString("RsStrHttpErrValidAuthenticationCredentialsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プロキシ認証に失敗しました。 または HTTP status code: {0} {1}
        ///プロキシ認証に失敗しました。ネットワーク管理者にご相談ください。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrHttpErrValidProxyAuthenticationRequired {
            get {
                return ResourceManager.GetString("RsStrHttpErrValidProxyAuthenticationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アクティベート中 または Activating と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgActivating {
            get {
                return ResourceManager.GetString("RsStrMsgActivating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateでサインインをしています。 または Applying policy と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgApplyingPolicy {
            get {
                return ResourceManager.GetString("RsStrMsgApplyingPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   自動ログインに失敗しました。 または Failed to login automatically. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgAutoAuthFailed {
            get {
                return ResourceManager.GetString("RsStrMsgAutoAuthFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   自動ログインに失敗しました。サーバー証明書が不足しているか、不正です。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgAutoAuthFailedCertificateError {
            get {
                return ResourceManager.GetString("RsStrMsgAutoAuthFailedCertificateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   自動ログインに失敗しました。サーバーライセンスが不足しています。 と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgAutoAuthFailedNoLicense {
            get {
                return ResourceManager.GetString("RsStrMsgAutoAuthFailedNoLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クローズが必要なプロセス または Necessary processes と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgCloseIllegalProcess {
            get {
                return ResourceManager.GetString("RsStrMsgCloseIllegalProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   適用中のプログラム または Applied programs と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgCloseRegisterdPrograms {
            get {
                return ResourceManager.GetString("RsStrMsgCloseRegisterdPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバーに接続中 または Connecting to OneGate... と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgConnectingOneGate {
            get {
                return ResourceManager.GetString("RsStrMsgConnectingOneGate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   高度な制御機能を解除中 または Deactivating control of WrappingBox と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgDeactivatingWrappingBox {
            get {
                return ResourceManager.GetString("RsStrMsgDeactivatingWrappingBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateへのアクセスに失敗しました。サーバー構成が正しくないか、ネットワーク管理者のアクセス制御にかかっている可能性があります。ネットワーク管理者にご確認ください。 または Failed to access to OneGate.
        ///Server configuration may be wrong or network access may be restricted. Contact your network administrator. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgErrInitialize {
            get {
                return ResourceManager.GetString("RsStrMsgErrInitialize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   初期化中 または Initializing... と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgInitializing {
            get {
                return ResourceManager.GetString("RsStrMsgInitializing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   何らかの原因でログインプロセスが異常終了しました。 または The login process terminated unexpectedly. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgLoginProcessCrashed {
            get {
                return ResourceManager.GetString("RsStrMsgLoginProcessCrashed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateにサインイン中 または Signing in to OneGate... と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgLoginToOneGate {
            get {
                return ResourceManager.GetString("RsStrMsgLoginToOneGate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateへのアクセスが制限されています。 または Access to OneGate is restricted. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgSandboxedProcessRunning {
            get {
                return ResourceManager.GetString("RsStrMsgSandboxedProcessRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クライアント証明書を選択してください。 または Select client certificate と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgSelectClientCertificate {
            get {
                return ResourceManager.GetString("RsStrMsgSelectClientCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   別のブランディングから再実行してください。 または Probably branding is changed from other place. と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrMsgServiceRestarted {
            get {
                return ResourceManager.GetString("RsStrMsgServiceRestarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アプリケーションのアクティベートが必要 または Activation is required と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleActivationRequired {
            get {
                return ResourceManager.GetString("RsStrTitleActivationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エラーが発生しました または Error occured と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleErrOccured {
            get {
                return ResourceManager.GetString("RsStrTitleErrOccured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateへのアクセスに失敗 または Failed to access to OneGate と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleErrOneGateAuth {
            get {
                return ResourceManager.GetString("RsStrTitleErrOneGateAuth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アクティベートに失敗 または Activation failed と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleFailedActivate {
            get {
                return ResourceManager.GetString("RsStrTitleFailedActivate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   WrappingBoxサービスの解除に失敗 または Failed to deactive WrappingBox Service と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleFailedDeactiveWrappingBox {
            get {
                return ResourceManager.GetString("RsStrTitleFailedDeactiveWrappingBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アプリケーション起動に失敗 または Failed to start browser process と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleFailedStartBrowserProcess {
            get {
                return ResourceManager.GetString("RsStrTitleFailedStartBrowserProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   匿名ユーザーでログインしました または Completed to logon anonymously と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleForcedLogout {
            get {
                return ResourceManager.GetString("RsStrTitleForcedLogout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OneGateにログイン または Sign in to OneGate と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleLoginToOneGate {
            get {
                return ResourceManager.GetString("RsStrTitleLoginToOneGate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   セキュアブラウザを利用できません または Secure browser is not available と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleSecureBrowserIsNotAvailable {
            get {
                return ResourceManager.GetString("RsStrTitleSecureBrowserIsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   WrappingBoxサービスを利用できません または WrappingBox service is unavailable と類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RsStrTitleWrappingBoxServiceIsNotAvailable {
            get {
                return ResourceManager.GetString("RsStrTitleWrappingBoxServiceIsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Icon 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Icon ssb4og {
            get {
                object obj = ResourceManager.GetObject("ssb4og", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
