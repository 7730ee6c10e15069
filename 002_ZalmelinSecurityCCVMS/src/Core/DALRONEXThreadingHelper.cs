/*
 * Runs delegates on one dedicated background STA thread that owns a hidden form and its message
 * loop. The thread is started lazily by the first SDKDispatch, under a lock and flag so it starts
 * at most once, and that caller blocks until the form exists. Later calls marshal onto the thread
 * through the form's Invoke, or run the delegate directly when already on it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.Core {
	public static class DALRONEXThreadingHelper {
		private static bool _sdkThreadStarted = false;
		private static object _sdkThreadStartedLock = new object();

		public static Control SDKForm {
			get; private set;
		}

		public static int SDKThreadId {
			get; set;
		}

		public static bool IsInSDKThread { get { return SDKThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId; } }

		private static void RunSDKThread() {
			lock ( _sdkThreadStartedLock ) {
				if ( _sdkThreadStarted ) {
					return;
				}

				var ctlCreatedEv = new ManualResetEvent( false );

				var th = new Thread( () => {
					SDKThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
					SDKForm = new HiddenForm();
					( (Form)SDKForm ).WindowState = FormWindowState.Minimized;
					SDKForm.Show();
					SDKForm.CreateControl();
					SDKForm.Hide();
					ctlCreatedEv.Set();
					System.Windows.Forms.Application.Run( (Form)SDKForm );
				} ) {
					IsBackground = true,
					Name = "TelvaLia SDK Thread"
				};

				th.SetApartmentState( ApartmentState.STA );

				th.Start();

				// Waiting here ensures SDKForm is assigned and its handle created before any
				// caller reaches InvokeRequired or Invoke.
				ctlCreatedEv.WaitOne();

				_sdkThreadStarted = true;
			}
		}

		public static void SDKDispatch( System.Action method ) {
			RunSDKThread();

			if( method == null ) {
				throw new Exception( "action supplied must not be NULL" );
			}

			if( SDKForm.InvokeRequired ) {
				SDKForm.Invoke( new MethodInvoker( ( ) => method.Invoke() ) );
			} else {
				method.Invoke();
			}
		}
	}
}
