/*
 * Small data types: a progress view model that exposes a bindable message, which MainViewModel
 * uses as its initial content, and a dialog message that pairs its text with a callback to run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsCore.Sandbox;
using OneGateLoginView.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;


namespace OneGateLoginView.ViewModel
{
    /// <summary>
    /// ProgressView ViewModel
    /// </summary>
    internal partial class ProgressViewModel : ObservableObject
    {
        /// <summary>
        /// Message
        /// </summary>
        [ObservableProperty]
        string message = "";
    }

    internal class DialogMessage
    {
        /// <summary>
        /// Callback can be set only through this constructor because its setter is private, while
        /// Message stays writable.
        /// </summary>
        public DialogMessage(string message, Action callback)
        {
            Message = message;
            Callback = callback;
        }


        public string Message { get; set; }
        public Action Callback { get; private set; }
    }



}
