using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// SDK may not run in thread other than initialized apartment state, which is STA.
    /// This class is used for creating safe thread to run SDK calls.
    /// </summary>
    internal sealed class SafeThread
    {
        #region Constants

        public static Int32 DEFAULT_QUEQUE_SIZE = 10;

        #endregion

        #region Variables

        private static VMSLogger _logger = new VMSLogger();
        private Queue<ActionRequest> _commands = new Queue<ActionRequest>();
        private ManualResetEvent _queueAvailable = new ManualResetEvent(true);
        private Thread _thread;
        private Object _accessLock = new Object();
        private ManualResetEvent _hasNewEvent = new ManualResetEvent(false);
        private readonly String _threadName;
        private readonly Action _OnThreadProcess;
        #endregion

        #region Properties

        public Int32 QueueSize { get; set; }
        Thread Thread { get; set; }
        #endregion

        #region Public Functions
        public SafeThread(String threadName, Action onThreadProcess)    
        {
            if (onThreadProcess == null)
            {
                throw new ArgumentNullException("onThreadProcess");
            }

            QueueSize = DEFAULT_QUEQUE_SIZE;
            _threadName = threadName;
            _OnThreadProcess = onThreadProcess;
        }

        public Boolean Create()
        {
            lock (_accessLock)
            {
                // Only one worker may exist at a time. Create returns false while one is running.
                if (_thread != null)
                {
                    return false;
                }

                try
                {
                    // The apartment state must be set before Start. Background, so the worker
                    // never keeps the process alive on exit.
                    _thread = new Thread(new ThreadStart(CameraThread));
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.IsBackground = true;
                    _thread.Name = _threadName;
                    _thread.Start();  
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Start STA thread failed - {0}", ex.ToString());
                }
            }
            return false;
        }

        public Boolean ThreadExists()
        {
            return _thread != null;
        }

        public ActionRequest GetRequest()
        {
            // Blocks the worker until at least one request is queued.
            _hasNewEvent.WaitOne();

            lock (_accessLock)
            {
                var request = _commands.Dequeue();
                // The event is reset only once the queue is empty, so it stays signalled while
                // requests remain.
                if (_commands.Count() == 0)
                {
                    _hasNewEvent.Reset();
                }

                // Each dequeue frees a slot, releasing producers blocked in CallWorker.
                _queueAvailable.Set();
                return request;
            }
        }

        /// <summary>
        /// Peeks without removing. The request is left unchanged when the queue is empty.
        /// </summary>
        public Boolean CheckRequest(ref ActionRequest request)
        {
            lock (_accessLock)
            {
                if (_commands.Count() == 0)
                {
                    return false;
                }
                request = _commands.Peek();
            }

            return true;
        }

        public Boolean CallWorker(ActionRequest request)
        {
            // Blocks while the queue is full. With QueueSize 10, an eleventh caller waits here
            // until the worker dequeues.
            _queueAvailable.WaitOne();
            lock (_accessLock)
            {
                // With no worker, the request is not queued and fails at once.
                if (_thread == null)
                {
                    request.Result = false;
                    return false;
                }
                _commands.Enqueue(request);
                if (request.Command == Command.CMD_ACT)
                {
                    _logger.Trace("Adding Action ({0}) - {1}, queque size={2}", request.ID, request.Parameter as CameraAction, _commands.Count());
                }
                else if (request.Command == Command.CMD_EXIT)
                {
                    _logger.Trace("Exit Command ({0}) - queque size={1}", request.ID, _commands.Count());
                }
                _hasNewEvent.Set();

                // Closes the gate once the queue reaches QueueSize. GetRequest, or the worker's end,
                // reopens it.
                if (_commands.Count() >= QueueSize)
                {
                    _queueAvailable.Reset();
                }

                if (request.IsAsync)
                {
                    return true;
                }
            }//end lock

            // Waits outside the lock so the worker can take the lock to dequeue and reply.
            request.WaitForComplete();

            return request.Result;
        }
        #endregion

        #region Private Functions

        private void CameraThread()
        {
            _OnThreadProcess();

            // Once the process action returns, every request still queued is replied true so
            // synchronous callers never hang, and the queue is emptied and its gate opened, so a
            // new worker does not run them again and a caller waiting at the gate goes on.
            // Clearing _thread under the lock makes later CallWorker calls fail and lets Create
            // start a new worker.
            lock (_accessLock)
            {
                //notify blocked request
                foreach (var request in _commands)
                    request.Reply(true);
                _commands.Clear();
                _hasNewEvent.Reset();
                _queueAvailable.Set();

                //clear thread
                _thread = null;
            }
        }
        #endregion
    }
}
