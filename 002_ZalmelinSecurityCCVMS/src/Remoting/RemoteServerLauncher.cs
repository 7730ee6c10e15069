/*
 * Starts the proxy process for a set of launch options unless another caller already has, then
 * blocks until the proxy signals that it is ready. Both overloads open a named mutex and a
 * manual-reset event whose names come from the options. Only the caller that creates the mutex
 * launches the executable, found beside a given type's assembly or the executing assembly. Every
 * caller then waits up to 60 seconds on the event and throws TimeoutException if it is never set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Process = System.Diagnostics.Process;

namespace Zalmelin.Security.CCVMS.Remoting
{
	public static class RemoteServerLauncher
	{
		internal static void LaunchRemoteServer(Type viewerType, string remoteServerProcessName, VideoProxyLaunchOptions proxyOptions)
		{
			// Appends the extension only when it is missing, so "Proxy" becomes "Proxy.exe".
			if(!remoteServerProcessName.EndsWith(".exe"))
				remoteServerProcessName += ".exe";

			bool firstInstance;
			// The mutex is opened only to learn whether this caller created it, and is kept open
			// until the proxy is ready, so a second caller meanwhile finds it and starts no other
			// proxy; the proxy takes ownership of it.
			using(var firstOpenMutex = new Mutex(false, proxyOptions.GetProxyFirstOpenMutexName(), out firstInstance))
			using(var eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, proxyOptions.GetProxyWaitHandleName()))
			{
				// When the mutex already existed, no process is started and this caller only waits
				// on the same event.
				if(firstInstance)
				{
					LaunchRemoteServerInternal(Path.Combine(GetAssemblyPath(Assembly.GetAssembly(viewerType)), remoteServerProcessName), proxyOptions);
				}
				// wait for spawned process to ready...
				if(!eventHandle.WaitOne(60 * 1000))
				{
					throw new TimeoutException("Timed out waiting for Remote Server to initialize");
				}
			}
		}

		public static void LaunchRemoteServer(string remoteServerProcessName, VideoProxyLaunchOptions proxyOptions, string relativeDir = null)
		{
			if(!remoteServerProcessName.EndsWith(".exe"))
				remoteServerProcessName += ".exe";

			bool firstInstance;
			using(var firstOpenMutex = new Mutex(false, proxyOptions.GetProxyFirstOpenMutexName(), out firstInstance))
			using(var eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, proxyOptions.GetProxyWaitHandleName()))
			{
				if(firstInstance)
				{
					string thePath = GetAssemblyPath(Assembly.GetExecutingAssembly());
					// With relativeDir "Proxies", the executable is looked for in a Proxies folder
					// under the executing assembly's directory.
					if(relativeDir != null)
					{
						thePath = Path.Combine(thePath, relativeDir);
					}
					LaunchRemoteServerInternal(Path.Combine(thePath, remoteServerProcessName), proxyOptions);
				}
				// wait for spawned process to ready...
				if(!eventHandle.WaitOne(60 * 1000))
				{
					throw new TimeoutException("Timed out waiting for Remote Server to initialize");
				}
			}
		}

		private static void LaunchRemoteServerInternal(string fullPath, VideoProxyLaunchOptions proxyOptions)
		{
			bool isDebug;
			using(Process current = Process.GetCurrentProcess())
				isDebug = current.ProcessName != "CommandCentreClient_DvrHost" && current.ProcessName != "CommandCentreClient";

			// Gives, for example, False PerServerAddress "Site1"; the quotes keep an identifier
			// with spaces as one argument.
			var args = string.Format("{0} {1} \"{2}\"", isDebug.ToString(), proxyOptions.Mode, proxyOptions.UniqueIdentifier);

			// The Process object is disposed at once; readiness is learned from the event, not
			// from the process.
			using(Process.Start(fullPath, args))
			{ }
		}

		private static string GetAssemblyPath(Assembly assembly)
		{
			// CodeBase is a file URI, so its path is unescaped, turning %20 into a space, before
			// the directory is taken.
			var u = new UriBuilder(assembly.CodeBase);
			return Path.GetDirectoryName(Uri.UnescapeDataString(u.Path));
		}
	}
}
