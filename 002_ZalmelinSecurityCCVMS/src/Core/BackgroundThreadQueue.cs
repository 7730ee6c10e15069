using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Runs queued tasks one at a time, in the order queued, on one background thread. After
    /// Dispose no further task runs and QueueTask does nothing.
    /// </summary>
    internal sealed class BackgroundThreadQueue : IDisposable
    {
        private readonly Queue<Action> _tasks = new Queue<Action>();
        private readonly Thread _thread;
        private bool _disposed;

        public BackgroundThreadQueue()
        {
            _thread = new Thread(this.Run) { IsBackground = true, Name = "VMS action queue" };
            _thread.Start();
        }

        public void QueueTask(Action task)
        {
            lock (_tasks)
            {
                if (_disposed)
                    return;
                _tasks.Enqueue(task);
                Monitor.Pulse(_tasks);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action task;
                lock (_tasks)
                {
                    while (_tasks.Count == 0 && !_disposed)
                        Monitor.Wait(_tasks);
                    if (_disposed)
                        return;
                    task = _tasks.Dequeue();
                }
                task();
            }
        }

        /// <summary>
        /// Drops the waiting tasks; a task already running finishes on its own.
        /// </summary>
        public void Dispose()
        {
            lock (_tasks)
            {
                _disposed = true;
                _tasks.Clear();
                Monitor.Pulse(_tasks);
            }
        }
    }
}
