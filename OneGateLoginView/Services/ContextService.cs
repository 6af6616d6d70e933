/*
 * Keeps the state the login pages share: the command line options and the startup exception given
 * at construction, plus a setting id, a cancellation source and an autofilled credential that
 * callers read and replace. Main registers one instance as a singleton, so every view model that
 * resolves IContextService sees the same values. Only the cancellation source is guarded by a
 * lock; the other fields are read and written without one.
 */
using CsCore;
using CsCore.Sandbox;
using System;
using System.Threading;

namespace OneGateLoginView.Services
{
    internal interface IContextService
    {
        Options Option { get; }

        Exception Exception { get; }

        Options GetOptions();
      
        SettingId GetSettingId();

        void SetSettingId(SettingId settingId);

        void ResetCancellationTokenSource();

        CancellationTokenSource GetCancellationSource();

        Credential GetAutofilledCredential();
        void SetAutofilledCredential(Credential creadential);

        void ThrowIfErrorHasOccured();

       
    }

    /// <summary>
    /// アプリケーション共有のデータを提供するサービス
    /// Holds the command line options and startup exception, fixed once at construction.
    /// </summary>
    internal class ContextService : IContextService
    {
        private Options options = null;
        private Exception? exception;
        private SettingId settingId = new SettingId();
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private Credential creadential = new Credential();

        public ContextService(Options options, Exception? exception)
        {
            this.options = options;
            this.exception = exception;
        }

        public Options Option => this.options;

        public Exception Exception => this.exception;

        public Options GetOptions()
        {
            return this.options;
        }
     

        public SettingId GetSettingId()
        {
            return this.settingId;
        }

        public void SetSettingId(SettingId settingId)
        {
            this.settingId = settingId;
        }

        /// <summary>
        /// TryReset succeeds only when the source has not been cancelled, so an uncancelled source
        /// is kept. A cancelled one is disposed and replaced, so a source fetched before a reset is
        /// no longer the current one afterwards.
        /// </summary>
        public void ResetCancellationTokenSource()
        {
            lock (this)
            {
                if (this.cancellationTokenSource.TryReset() == true)
                {
                    return;
                }

                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = new CancellationTokenSource();
            }
        }

        public CancellationTokenSource GetCancellationSource()
        {
            lock (this)
            {
                return this.cancellationTokenSource;
            }
        }

        /// <summary>
        /// Rethrows the exception passed to the constructor, if there was one, so a startup failure
        /// surfaces in the caller's flow; when it is null this does nothing.
        /// </summary>
        public void ThrowIfErrorHasOccured()
        {
            if (this.exception != null)
            {
                throw this.exception;
            }
        }

        public Credential GetAutofilledCredential()
        {
            return this.creadential;
        }

        public void SetAutofilledCredential(Credential creadential)
        {
            this.creadential = creadential;
        }
    }
}
