using System;
using System.IO;

using NLog;
using NLog.Config;
using NLog.Conditions;
using NLog.Layouts;
using NLog.Targets;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Each instance carries its own Identity, but the file and console rules are process-wide, so
    /// every instance writes to the same log file.
    /// </summary>
    public sealed class VMSLogger
    {
        #region Members

        /// <summary>
        /// Must be set before the first logger is created; until then Initialise returns false and
        /// messages are dropped.
        /// </summary>
        private static string _logFileName;
        public static string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                _logFileName = value;
            }
        }

        /// <summary>
        /// Must be set before the first logger is created; the log folder and verbosity are read
        /// from this file when the logger initialises.
        /// </summary>
        private static string _settingFileName;
        public static string SettingFileName
        {
            get
            {
                return _settingFileName;
            }
            set
            {
                _settingFileName = value;
            }
        }

        private static string LogPathDefault
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalmelin", "Command Centre", "CCVMS");
            }
        }

        /// <summary>
        /// Falls back to the per-user local application data folder when the settings file has no
        /// LogPath entry.
        /// </summary>
        private static string LogFilePath
        {
            get
            {
                return VMSConfigAccess.ReadSettingFromConfigFile(SettingFileName, "LogPath", LogPathDefault);
            }
        }

        /// <summary>
        /// An unparsable LogVerbosity value falls back to General rather than stopping logging from
        /// starting.
        /// </summary>
        private static VmsLogVerbosity VmsLogLevel
        {
            get
            {
                try
                {
                    return (VmsLogVerbosity)Enum.Parse(typeof(VmsLogVerbosity), VMSConfigAccess.ReadSettingFromConfigFile(SettingFileName, "LogVerbosity", VmsLogVerbosity.General.ToString()));
                }
                catch (Exception)
                {
                    return VmsLogVerbosity.General;
                }
            }
        }

        private NLog.Logger _logger;
        private static bool _fileRuleAdded = false;
        private static readonly object _fileRuleLock = new object();
        #endregion

        private string _identity = "Unknown";
        public string Identity
        {
            get
            {
                return _identity;
            }
            set
            {
                _identity = value;
            }
        }

        public VMSLogger()
        {
            Initialise();
        }

        /// <summary>
        /// Returns false while either file name is still empty, so the logger stays unbound and
        /// retries on the next write instead of failing.
        /// </summary>
        private bool Initialise()
        {
            if (this._logger != null)
                return true;
            if (string.IsNullOrEmpty(_logFileName))
                return false;
            if (string.IsNullOrEmpty(_settingFileName))
                return false;
                    
            // Verbosity only sets the file rule's minimum level; General keeps Info and above,
            // Debug adds Debug, Trace lets everything through.
            LogLevel minimumLogLevel = LogLevel.Info;
            switch (VmsLogLevel)
            {
                case VmsLogVerbosity.General: minimumLogLevel = LogLevel.Info; break;
                case VmsLogVerbosity.Debug: minimumLogLevel = LogLevel.Debug; break;
                case VmsLogVerbosity.Trace: minimumLogLevel = LogLevel.Trace; break;
            }

            // The file target is added once per process, so verbosity and path are fixed by
            // whichever instance initialises first; later changes to the settings file take effect
            // only after a restart. The lock keeps two first instances from adding a rule each.
            lock (_fileRuleLock)
            {
                if (!_fileRuleAdded)
                {
                    // Set before the target is built, so a failure while adding the rule is not
                    // retried.
                    _fileRuleAdded = true;
                    var target = new FileTarget();
                    // The log is archived once it passes 1048576 bytes, which is 1024 × 1024, or 1
                    // MiB.
                    target.ArchiveAboveSize = 1048576; // 1Mb approx
                    target.ConcurrentWrites = false;
                    target.FileName = Path.Combine(LogFilePath, LogFileName + ".log");
                    // Call-site capture is costly, so it is added to the layout only at Debug or Trace
                    // verbosity.
                    target.Layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss\\:fff}, ${gdc:VMSProcessName}[${gdc:VMSProcessId}:${mdc:ThreadId}], ${mdc:VMSLogLevel}, [${mdc:VMSIdentity}]" + (minimumLogLevel <= LogLevel.Debug ? "(${callsite}) " : "") + "${message}";
                    AddRule(new LoggingRule("*", minimumLogLevel, target));
                }
            }

            // Process name and id are global context values shared by every logger in the process,
            // so setting them again on each initialise writes the same values.
            GlobalDiagnosticsContext.Set("VMSProcessName", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            GlobalDiagnosticsContext.Set("VMSProcessId", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            // Every instance shares this one named logger; instances differ only by the Identity
            // written into each entry.
            _logger = LogManager.GetLogger("ZalmelinDVR");
            return true;
        }

        private static bool _enabledConsole = false;
        /// <summary>
        /// Only the first call adds the console target, and it logs every level from Trace up
        /// whatever the file verbosity says.
        /// </summary>
        public static void EnableConsole()
        {
            if (_enabledConsole)
                return;
            _enabledConsole = true;
            ColoredConsoleTarget target = new ColoredConsoleTarget();
            target.Layout = "${date:format=HH\\:mm\\:ss\\:fff}(${mdc:ThreadId:padding=3}) ${message}";
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Trace"), ConsoleOutputColor.DarkGray, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Debug"), ConsoleOutputColor.Gray, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Info"), ConsoleOutputColor.Blue, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Warn"), ConsoleOutputColor.Yellow, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Error"), ConsoleOutputColor.Red, ConsoleOutputColor.NoChange));
            // Fatal is shown in green because CallToSDK logs SDK-thread calls at Fatal, so that
            // level marks normal traffic here.
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule(ConditionParser.ParseExpression("level == LogLevel.Fatal"), ConsoleOutputColor.Green, ConsoleOutputColor.NoChange));
            AddRule(new LoggingRule("*", LogLevel.Trace, target));
        }

        /// <summary>
        /// When a configuration already exists, the rule is added in place and existing loggers are
        /// refreshed; otherwise assigning the new configuration applies it.
        /// </summary>
        public static void AddRule(LoggingRule rule)
        {
            var config = LogManager.Configuration;
            bool isOld = config != null;
            if (config == null)
                config = new LoggingConfiguration();

            config.LoggingRules.Add(rule);
            if (isOld)
                LogManager.ReconfigExistingLoggers();
            else
                LogManager.Configuration = config;
        }

        /// <summary>
        /// Any category without a case here is logged at Trace.
        /// </summary>
        private static NLog.LogLevel ToNLogLevel(VmsLogType category)
        {
            var level = NLog.LogLevel.Trace;
            switch (category)
            {
                case VmsLogType.GENERAL: level = NLog.LogLevel.Info; break;
                case VmsLogType.WARNING: level = NLog.LogLevel.Warn; break;
                case VmsLogType.ERROR: level = NLog.LogLevel.Error; break;
                case VmsLogType.TRACE: level = NLog.LogLevel.Trace; break;
            }
            return level;
        }

        private void InternalLog(string text, VmsLogType category)
        {
            InternalLog(text, category, ToNLogLevel(category));
        }
        /// <summary>
        /// Category is written as the text of each entry, while level decides which rules accept
        /// it, so the two can differ, as in CallToSDK.
        /// </summary>
        private void InternalLog(string text, VmsLogType category, NLog.LogLevel level)
        {
            if (this._logger == null && !Initialise())
                return;
            if (this._logger != null)
            {
                // Context values are set just before each write so the entry shows the calling
                // thread and this instance's Identity.
                NLog.MappedDiagnosticsContext.Set("ThreadId", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                NLog.MappedDiagnosticsContext.Set("VMSLogLevel", category.ToString());
                NLog.MappedDiagnosticsContext.Set("VMSIdentity", Identity);
                this._logger.Log(typeof(VMSLogger), new LogEventInfo(level, this._logger.Name, text));
            }
        }

        /// <summary>Write the given error message to file.</summary>
        /// <param name="text">Text to write.</param>
        public void Error(string text)
        {
            InternalLog(text, VmsLogType.ERROR);
        }
        /// <summary>Write the given error exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        public void Error(Exception ex)
        {
            InternalLog(ex.Message, VmsLogType.ERROR);
            InternalLog(ex.StackTrace, VmsLogType.ERROR);
        }
        /// <summary>Write the given formatted error message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        public void Error(string text, params Object[] args)
        {
            InternalLog(string.Format(text, args), VmsLogType.ERROR);
        }
        /// <summary>Write the given error message to file.</summary>
        /// <param name="text">Text to write.</param>
        [Obsolete("Use Error()")]
        public void WriteError(string text) { Error(text); }
        /// <summary>Write the given error exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        [Obsolete("Use Error()")]
        public void WriteError(Exception ex) { Error(ex); }
        /// <summary>Write the given formatted error message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Error()")]
        public void WriteError(string text, params Object[] args) { Error(text, args); }

        /// <summary>Write the given warning message to file.</summary>
        /// <param name="text">Text to write.</param>
        public void Warn(string text)
        {
            InternalLog(text, VmsLogType.WARNING);
        }
        /// <summary>Write the given warning exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        public void Warn(Exception ex)
        {
            InternalLog(ex.Message, VmsLogType.WARNING);
            InternalLog(ex.StackTrace, VmsLogType.WARNING);
        }
        /// <summary>Write the given formatted warning message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        public void Warn(string text, params Object[] args)
        {
            InternalLog(string.Format(text, args), VmsLogType.WARNING);
        }
        /// <summary>Write the given warning message to file.</summary>
        /// <param name="text">Text to write.</param>
        [Obsolete("Use Warn()")]
        public void WriteWarning(string text) { Warn(text); }
        /// <summary>Write the given warning exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        [Obsolete("Use Warn()")]
        public void WriteWarning(Exception ex) { Warn(ex); }
        /// <summary>Write the given formatted warning message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Warn()")]
        public void WriteWarning(string text, params Object[] args) { Warn(text, args); }

        /// <summary>Write the given information message to file.</summary>
        /// <param name="text">Text to write.</param>
        public void Info(string text)
        {
            InternalLog(text, VmsLogType.GENERAL);
        }
        /// <summary>Write the given information exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        public void Info(Exception ex)
        {
            InternalLog(ex.Message, VmsLogType.GENERAL);
            InternalLog(ex.StackTrace, VmsLogType.GENERAL);
        }
        /// <summary>Write the given formatted information message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        public void Info(string text, params Object[] args)
        {
            InternalLog(string.Format(text, args), VmsLogType.GENERAL);
        }
        /// <summary>Write the given information message to file.</summary>
        /// <param name="text">Text to write.</param>
        [Obsolete("Use Info()")]
        public void WriteInformation(string text) { Info(text); }
        /// <summary>Write the given information exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        [Obsolete("Use Info()")]
        public void WriteInformation(Exception ex) { Info(ex); }
        /// <summary>Write the given formatted information message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Info()")]
        public void WriteInformation(string text, params Object[] args) { Info(text, args); }
        /// <summary>Write the given text message to file.</summary>
        /// <param name="text">Text message to write.</param>
        [Obsolete("Use Info()")]
        public void WriteLine(string text) { Info(text); }
        /// <summary>Write the given formatted text message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Info()")]
        public void WriteLine(string text, params Object[] args) { Info(text, args); }
        /// <summary>Write the given text message to file in the given category.</summary>
        public void WriteLine(string text, VmsLogType category) { InternalLog(text, category); }

        /// <summary>Write the given text message to file to indicate a call is being made to the SDK .</summary>
        /// <param name="text">Text message to write.</param>
        public void CallToSDK(string text)
        {
            bool inSDK = DALRONEXThreadingHelper.IsInSDKThread;
            if (!inSDK) text = "(NOT IN SDK THREAD)" + text;
            InternalLog(text, VmsLogType.GENERAL, inSDK ? NLog.LogLevel.Fatal : NLog.LogLevel.Error);
        }
        /// <summary>Write the given formatted text message to file to indicate a call is being made to the SDK.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        public void CallToSDK(string text, params Object[] args)
        {
            bool inSDK = DALRONEXThreadingHelper.IsInSDKThread;
            // The prefix goes before the format string, so any braces in it are also read as
            // format items.
            if (!inSDK) text = "(NOT IN SDK THREAD)" + text;
            InternalLog(string.Format(text, args), VmsLogType.GENERAL, inSDK ? NLog.LogLevel.Fatal : NLog.LogLevel.Error);
        }

        /// <summary>Write the given trace message to file.</summary>
        /// <param name="text">Text to write.</param>
        public void Trace(string text)
        {
            InternalLog(text, VmsLogType.TRACE);
        }
        /// <summary>Write the given trace exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        public void Trace(Exception ex)
        {
            InternalLog(ex.Message, VmsLogType.TRACE);
            InternalLog(ex.StackTrace, VmsLogType.TRACE);
        }
        /// <summary>Write the given formatted trace message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        public void Trace(string text, params Object[] args)
        {
            InternalLog(string.Format(text, args), VmsLogType.TRACE);
        }
        /// <summary>Write the given Verbose message to file.</summary>
        /// <param name="text">Text to write.</param>
        [Obsolete("Use Trace()")]
        public void Verbose(string text) { Trace(text); }
        /// <summary>Write the given Verbose exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        [Obsolete("Use Trace()")]
        public void Verbose(Exception ex) { Trace(ex); }
        /// <summary>Write the given formatted Verbose message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Trace()")]
        public void Verbose(string text, params Object[] args) { Trace(text, args); }
        /// <summary>Write the given Verbose message to file.</summary>
        /// <param name="text">Text to write.</param>
        [Obsolete("Use Trace()")]
        public void WriteVerbose(string text) { Trace(text); }
        /// <summary>Write the given Verbose exception to file.</summary>
        /// <param name="ex">Exception to write.</param>
        [Obsolete("Use Trace()")]
        public void WriteVerbose(Exception ex) { Trace(ex); }
        /// <summary>Write the given formatted Verbose message to file.</summary>
        /// <param name="text">Format string using '{0}' style.</param>
        /// <param name="args">Formatted argument list.</param>
        [Obsolete("Use Trace()")]
        public void WriteVerbose(string text, params Object[] args) { Trace(text, args); }
    }
}
