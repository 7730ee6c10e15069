/*
 * Carries a command and its parameter to a worker and lets the caller block until the worker
 * signals completion. Construction is private: MakeRequest builds a synchronous command with no
 * parameter to run in the SDK thread, and MakeAction builds a CMD_ACT action with caller-chosen
 * flags. Result starts true and ResultInt 0 until Reply sets both and releases the wait event;
 * Dispose only releases it.
 */
using System;
using System.Threading;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    internal class ActionRequest : IDisposable
    {
        #region variable

        private ManualResetEvent _eventComplete = new ManualResetEvent(false);
        /// <summary>
        /// Counter shared by all instances; the first request made gets ID 1.
        /// </summary>
        private static Int32 _sId;

        #endregion

        #region property

        public Int32 ID { get; private set; }
        public Command Command { get; private set; } 
        public Object Parameter { get; private set; }
        public Boolean IsAsync { get; private set; }
        public Boolean Result { get; set; }
        public UInt32 ResultInt { get; set; }
        public Boolean RunInSdkThread { get; private set; }

        #endregion

        #region Function

        private ActionRequest(Command cmd, Object param, Boolean runInSdkThread, Boolean isAsync)
        {
            ID = ++_sId;
            Command = cmd;
            Parameter = param;
            IsAsync = isAsync;
            Result = true;
            ResultInt = 0;
            RunInSdkThread = runInSdkThread;
        }

        /// <summary>
        /// Returns false when the request was not completed within the given time.
        /// </summary>
        public Boolean WaitForComplete(Int32 miliseconds = -1)
        {
            // The default of -1 waits with no timeout. The event is never reset, so once Done,
            // Reply or Dispose has run, every later wait returns true at once.
            return _eventComplete.WaitOne(miliseconds);
        }

        public void Done()
        {
            _eventComplete.Set();
        }

        public static ActionRequest MakeRequest(ThirdParty.Command cmd)
        {
            return new ActionRequest(cmd, null, true, false);
        }

        public static ActionRequest MakeAction(object param, Boolean runInSdkThread, Boolean isAsynch)
        {
            return new ActionRequest(Command.CMD_ACT, param, runInSdkThread, isAsynch);
        }

        public Boolean Is(Command cmd)
        {
            return Command == cmd;
        }

        public Boolean IsAction()
        {
            return Command == Command.CMD_ACT;
        }

        public void Dispose()
        {
            _eventComplete.Set();
        }

        public void Reply(Boolean success, UInt32 code = 0)
        {
            // Both values are set before signalling, so a waiter woken by Done reads this reply.
            Result = success;
            ResultInt = code;
            Done();
        }

        #endregion
    }
}
