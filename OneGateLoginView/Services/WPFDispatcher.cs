/*
 * Wraps a WPF Dispatcher behind IUIDispatcher so services can run work on the UI thread. Invoke
 * blocks until the action has run, while BeginInvoke queues the action and returns at once.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace OneGateLoginView.Services
{
    internal interface IUIDispatcher
    {
        bool IsSynchronized { get; }
        void Invoke(Action action);
        void BeginInvoke(Action action);
    }

    internal class WPFDispatcher : IUIDispatcher
    {
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// True when the caller is already on the dispatcher's own thread.
        /// </summary>
        public bool IsSynchronized => this.dispatcher.Thread == Thread.CurrentThread;

        /// <summary>
        /// Binds to the dispatcher of the thread that constructs it, so it should be created on the
        /// UI thread.
        /// </summary>
        public WPFDispatcher() : this(Dispatcher.CurrentDispatcher)
        {
        }

        public WPFDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            this.dispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            this.dispatcher.BeginInvoke(action);
        }
    }
}
