/*
 * Gives async callers one-at-a-time access through a SemaphoreSlim of count 1. LockAsync yields an
 * IDisposable whose Dispose releases the semaphore, so each acquisition must be disposed exactly
 * once, typically in a using block.
 */
using System;
using System.Threading.Tasks;


namespace VALDADEX
{
    public sealed class AsyncLock
    {
        private readonly Task<IDisposable> Releaser;
        private readonly System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// 新しいインスタンスを初期化します．
        /// </summary>
        public AsyncLock()
        {
            // One completed releaser task is built here and returned on every acquisition, so
            // uncontended calls reuse it.
            this.Releaser = Task.FromResult((IDisposable)(new Releasable(this)));
        }

        public Task<IDisposable> LockAsync()
        {
            var wait = this.Semaphore.WaitAsync();
            // A wait that finished synchronously returns the cached task. Otherwise the same
            // releaser is passed as continuation state and comes out once the semaphore is
            // granted.
            return wait.IsCompleted
                        ? this.Releaser
                        : wait.ContinueWith((_, state) => (IDisposable)state,
                                            this.Releaser.Result, System.Threading.CancellationToken.None,
                                            TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private class Releasable : IDisposable
        {
            private readonly AsyncLock Target;


            public Releasable(AsyncLock target)
            {
                this.Target = target;
            }

            public void Dispose()
            {
                this.Target.Semaphore.Release();
            }
        }
    }
}
