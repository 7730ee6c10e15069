/*
 * Builds timestamped diagnostic log entries that carry a type, the creating thread's managed ID
 * and a text. Each entry picks its display colors from two parallel tables, indexed by the numeric
 * value of its type. The public constructor and the four-argument CreateMessage set the colors,
 * and the other factory methods go through the constructor. Sdk entries made off the SDK thread
 * get red text. DiagnosticMessageControl reads Time, ThreadId, Type, Message and both colors to
 * draw its rows.
 */
using System;
using System.Drawing;
using System.Threading;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty.Utils
{
	internal class DiagnosticMessage
    {
        // update the color tables below when changing this
        public enum MessageType
        {
            /// <summary>
            /// The declared order is the index into both color tables: Trace is 0 and Message is 6,
            /// so inserting or reordering a member shifts every color after it.
            /// </summary>
            Trace,Info,Warn,Error, Framework,Sdk,Message
        }

        /// <summary>
        /// Seven entries, one per MessageType in declaration order, with Framework, Sdk and Message
        /// all on black text. Indexing with (int)type throws IndexOutOfRangeException for a type
        /// that has no entry.
        /// </summary>
        public static readonly Color[] MessageTypeForeColor = { 
            Color.Black,     // trace
            Color.Black,    // info
            Color.White,  //warn    white on black background
            Color.Yellow,     //error
            Color.Black,

            Color.Black,
            Color.Black,
        };

        /// <summary>
        /// Parallel to MessageTypeForeColor. For example Error is index 3, which gives yellow text
        /// on red.
        /// </summary>
        public static readonly Color[] MessageTypeBackColor = {
            Color.White, 		// trace
            Color.PapayaWhip, 		// info
            Color.Black,   // warn, white on black background like console    
            Color.Red, 	    // error
            Color.Orange,

            Color.SpringGreen,
            Color.LightGray
        };

        private Color _backColor, _foreColor;

        // Time when message occurs (UTC)
        public DateTime Time { get; set; }

        // Thread ID 
        public int ThreadId { get; set; }

        // Type of message
        public MessageType Type { get; set; }

        // Message content
        public string Message { get; set; }


        // Back color for item background
        public Color BackColor { get { return this._backColor; } }

        public Color ForeColor { get { return this._foreColor; } }

        /// <summary>
        /// Leaves both colors at the default Color value. Only the constructor below and the
        /// four-argument CreateMessage fill them.
        /// </summary>
        public DiagnosticMessage()
        {
        }
        // Init a message with type and message content, time will be set to UTC now automatically
        public DiagnosticMessage(MessageType type, string message)
        {
            this.Time = DateTime.UtcNow;
            // Records the thread that builds the message, which for the factory methods is the
            // caller's thread.
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
            this.Type = type;
            this.Message = message;

            // Example: an Sdk message (index 5) built on the SDK thread gets black on spring
            // green, while one built on any other thread gets red on spring green.
            this._foreColor = type == MessageType.Sdk && !DALRONEXThreadingHelper.IsInSDKThread ? Color.Red : MessageTypeForeColor[(int)type];
            this._backColor = MessageTypeBackColor[(int)type];

        } // ctor

        public static DiagnosticMessage FrameworkMessage(string message)
        {
            return new DiagnosticMessage(MessageType.Framework, message);
        }

        public static DiagnosticMessage SdkMessage(string message)
        {
            return new DiagnosticMessage(MessageType.Sdk, message);
        }

        public static DiagnosticMessage CreateMessage(string message)
        {
            return new DiagnosticMessage(MessageType.Message, message);
        }
        public static DiagnosticMessage CreateMessage(MessageType type, string message)
        {
            return new DiagnosticMessage(type, message);
        }
        /// <summary>
        /// Rebuilds an entry with a given time and thread instead of the current ones. The color
        /// logic repeats the constructor's and has to be kept in step with it. The SDK-thread check
        /// still looks at the calling thread, not at threadId.
        /// </summary>
        public static DiagnosticMessage CreateMessage(DateTime time, int threadId, MessageType type, string message)
        {
            DiagnosticMessage m = new DiagnosticMessage()
            {
                Time = time,
                ThreadId = threadId,
                Type = type,
                Message = message
            };
            m._foreColor = type == MessageType.Sdk && !DALRONEXThreadingHelper.IsInSDKThread ? Color.Red : MessageTypeForeColor[(int)type];
            m._backColor = MessageTypeBackColor[(int)type];

            return m;
        }
        public static DiagnosticMessage Trace(string message)
        {
            return new DiagnosticMessage(MessageType.Trace, message);
        }

        public static DiagnosticMessage Info(string message)
        {
            return new DiagnosticMessage(MessageType.Info, message);
        }

        public static DiagnosticMessage Warn(string message)
        {
            return new DiagnosticMessage(MessageType.Warn, message);
        }

        public static DiagnosticMessage Error(string message)
        {
            return new DiagnosticMessage(MessageType.Error, message);
        }

    } // DiagnosticMessage

} // end of namespace
