/*
 * Describes a new tab request: the app type, an optional URL or app object, whether the tab
 * becomes active, and whether a user action caused it. A WebView2 new window request and its
 * deferral can travel with it in Args and Deferral.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;

namespace VALDADEX.Event
{
    public class OpenNewTabEventArgs : EventArgs
    {

        /// <summary>
        /// Defaults to an active tab that no user action caused, with no app object and an empty
        /// Source.
        /// </summary>
        public OpenNewTabEventArgs(AppType type, string? url)
        {
            AppType = type;
            Url = url;
            App = null;
            IsActive = true;
            IaPdf = false;
            Source = "";
            IsUserAction = false;
        }

        /// <summary>
        /// Works like the URL-only form, but the caller chooses whether the tab is activated and
        /// can mark it as a user action.
        /// </summary>
        public OpenNewTabEventArgs(AppType type, string? url, bool isAct, bool isUserAct=false)
        {
            AppType = type;
            Url = url;
            App = null;
            IsActive = isAct;
            IaPdf = false;
            Source = "";
            IsUserAction = isUserAct;
        }

        /// <summary>
        /// Attaches an app object and keeps the active, non-user defaults.
        /// </summary>
        public OpenNewTabEventArgs(AppType type, string? url, object? app)
        {
            AppType = type;
            Url = url;
            App = app;
            IsActive = true;
            IaPdf = false;
            Source = "";
            IsUserAction = false;
        }

        /// <summary>
        /// Sets only AppType, so Url, App, Source and Uid stay null and IsActive stays false. The
        /// other constructors default IsActive to true and Source to an empty string.
        /// </summary>
        public OpenNewTabEventArgs(AppType type)
        {
            AppType = type;
        }

        ~OpenNewTabEventArgs()
        {
            Url = null;
            App = null;
        }

        public string? Url { get; set; }
        public object? App { get; set; }
        public AppType AppType { get; set; }
        public bool IsActive { get; set; }
        public bool IaPdf { get; set; }
        public string? Source { get; set; }
        public bool IsUserAction { get; set; }
        /// <summary>
        /// DefaultValue only informs designers and serializers. These three flags start false
        /// because that is the bool default.
        /// </summary>
        [DefaultValue(false)] public bool IsCreatedByNewWindowEvent {  get; set; }
        [DefaultValue(false)] public bool ShowSameBrowser { get; set; }
        [DefaultValue(false)] public bool IsOpenNewWindow { get; set; }

        public string?  Uid { get; set; }

        public CoreWebView2Deferral? Deferral { get; set; }
        public CoreWebView2NewWindowRequestedEventArgs? Args { get; set; }
    }
}
