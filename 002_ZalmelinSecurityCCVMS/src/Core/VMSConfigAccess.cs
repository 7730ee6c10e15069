/*
 * Keeps settings as small XML files, each named after a settings name plus ".conf", in one
 * per-user folder. A default file is written once with a fixed set of elements under a settings
 * root. Typed readers then scan it for an element by name and fall back to a caller default. The
 * general and per-camera helpers load the whole document, add missing elements under the root and
 * save it back. Every public method swallows exceptions, so failures show only as defaults, nulls
 * or values that were not saved.
 */
using System;
using System.IO;
using System.Xml;

namespace Zalmelin.Security.CCVMS.Core {
    public static class VMSConfigAccess {
		/// <summary>
		/// These element names are used both to write the default file and to read it back, so
		/// renaming one makes existing files fall back to defaults for that setting.
		/// </summary>
		public const string PRE_TIME_NODE = "PreTime";
		public const string POST_TIME_NODE = "PostTime";
		public const string LOG_PATH_NODE = "LogPath";
		public const string LOG_VERBOSITY_NODE = "LogVerbosity";
		public const string DEFAULT_EVENT_NODE = "DefaultEventMode";
		public const string PTZ_SPEED_NODE = "PTZSpeedPercentage";
		public const string VIDEO_PROXY_NODE = "VideoProxyMode";
		public const string PROXY_IDLE_SHUTDOWN_NODE = "ProxyIdleShutdownTime";

		/// <summary>
		/// Rebuilt on each get from the current user's local application data folder. Only
		/// CreateDefaultConfigFileIfNotExists creates this folder.
		/// </summary>
		public static string SettingsFolder {
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalmelin", "Command Centre", "CCVMS", "Config"); }
		}

		/// <summary>
		/// A missing file, a missing node or malformed XML all give _default, while an element that
		/// exists but is empty returns an empty string.
		/// </summary>
		public static string ReadSettingFromConfigFile(string settingsFileName, string nodeName, string _default) {
			try {
				var val = InternalReadSettingFromConfigFile(settingsFileName, nodeName);
				if (val == null) {
					return _default;
				}
				return val;
			}
			catch { return _default; }
		}

		public static int ReadSettingFromConfigFile(string settingsFileName, string nodeName, int _default) {
			try {
				var val = InternalReadSettingFromConfigFile(settingsFileName, nodeName);
				if ( val == null ) {
					return _default;
				}

				int data = 0;
				// TryParse accepts surrounding whitespace and a sign, so " -5 " gives -5, while
				// "5.0" or an empty element falls back to _default.
				if ( int.TryParse( val, out data ) ) {
					return data;
				}

				return _default;
			}
			catch { return _default; }
		}

		/// <summary>
		/// Returns the text of the first node whose name matches anywhere in the file, at any
		/// depth, or null when the file or node is absent.
		/// </summary>
		private static string InternalReadSettingFromConfigFile( string settingsFileName, string nodeName ) {
			XmlReader reader = null;
			try {
				var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );

				if ( !File.Exists( filename ) ) {
					return null;
				}

				reader = XmlReader.Create( filename );
				while ( reader.Read() ) {
					// ReadElementContentAsString throws when the match has child elements. The
					// public callers turn that into their default, and the finally block still
					// closes the reader after the early return.
					if ( reader.Name == nodeName ) {
						return reader.ReadElementContentAsString();
					}
				}
			}
			finally {
				if ( reader != null ) {
					reader.Close();
				}
			}

			return null;
		}

		/// <summary>
		/// Writes the file only when it does not exist yet, so existing values are never
		/// overwritten. Any error, such as an unwritable folder, is silently ignored.
		/// </summary>
		public static void CreateDefaultConfigFileIfNotExists( string settingsFileName,
                                                               int preTime,
                                                               int postTime,
                                                               string logPath,
                                                               string verbosity,
                                                               string evMode,
                                                               int ptzSpeed,
                                                               string proxyMode,
                                                               int proxyIdleTimeout ) {
			try {
				var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );

				if ( File.Exists( filename ) ) {
					return;
				}
            
				var xmlDoc = new XmlDocument();
				var newRoot = xmlDoc.CreateXmlDeclaration( "1.0", "UTF-8", null );
				var xmlElem = xmlDoc.DocumentElement;
				// DocumentElement is still null here, so InsertBefore with a null reference node
				// makes the declaration the document's first child.
				xmlDoc.InsertBefore( newRoot, xmlElem );
            
				var node = xmlDoc.CreateElement( string.Empty, "settings", string.Empty );
				xmlDoc.AppendChild( node );

				var preNode = xmlDoc.CreateElement( string.Empty, PRE_TIME_NODE, string.Empty );
				preNode.AppendChild( xmlDoc.CreateTextNode( preTime.ToString() ) );
				node.AppendChild( preNode );

				var postNode = xmlDoc.CreateElement( string.Empty, POST_TIME_NODE, string.Empty );
				postNode.AppendChild( xmlDoc.CreateTextNode( postTime.ToString() ) );
				node.AppendChild( postNode );

				var logNode = xmlDoc.CreateElement( string.Empty, LOG_PATH_NODE, string.Empty );
				logNode.AppendChild( xmlDoc.CreateTextNode( logPath ) );
				node.AppendChild( logNode );

				var verbosityNode = xmlDoc.CreateElement( string.Empty, LOG_VERBOSITY_NODE, string.Empty );
				verbosityNode.AppendChild( xmlDoc.CreateTextNode( verbosity ) );
				node.AppendChild( verbosityNode );

				var evModeNode = xmlDoc.CreateElement( string.Empty, DEFAULT_EVENT_NODE, string.Empty );
				evModeNode.AppendChild( xmlDoc.CreateTextNode( evMode ) );
				node.AppendChild( evModeNode );

				var ptzNode = xmlDoc.CreateElement( string.Empty, PTZ_SPEED_NODE, string.Empty );
				ptzNode.AppendChild( xmlDoc.CreateTextNode( ptzSpeed.ToString() ) );
				node.AppendChild( ptzNode );

				var proxyModeNode = xmlDoc.CreateElement( string.Empty, VIDEO_PROXY_NODE, string.Empty );
				proxyModeNode.AppendChild( xmlDoc.CreateTextNode( proxyMode ) );
				node.AppendChild( proxyModeNode );

				var proxyShutdownNode = xmlDoc.CreateElement( string.Empty, PROXY_IDLE_SHUTDOWN_NODE, string.Empty );
				proxyShutdownNode.AppendChild( xmlDoc.CreateTextNode( proxyIdleTimeout.ToString() ) );
				node.AppendChild( proxyShutdownNode );

				// Creates the folder and any missing parents, which Save needs; this does nothing
				// if the folder already exists.
				Directory.CreateDirectory( Path.GetDirectoryName( filename ) );

				xmlDoc.Save( filename );
			}
			catch {
			}
		}

        /// <summary>
        /// Only updates a file that already exists. The setting becomes, or replaces, a direct
        /// child of the settings root. An invalid XML name, or a root not named settings, makes a
        /// call throw, and then nothing is saved.
        /// </summary>
        public static void SaveGeneralCustomSetting(string settingsFileName, string settingName, string value)
        {
		    try {
                var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );
                
                if (!File.Exists(filename))
                    return;
            
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch any external DTD or entity the file
                // refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);
		        
                var root = xmlDoc.SelectSingleNode("settings");
                
                if(root.SelectSingleNode(settingName) == null)
                {
                    var preNode = xmlDoc.CreateElement( string.Empty, settingName, string.Empty );
                    // Appended to DocumentElement, which is the same node as root whenever the
                    // file's root element is settings.
                    xmlDoc.DocumentElement.AppendChild( preNode );
                }
                
                // The value is stored as text, so angle brackets and ampersands are escaped.
                root.SelectSingleNode(settingName).InnerText = value;
                
                xmlDoc.Save( filename );
                   
    		} catch {
            }  
		}

        /// <summary>
        /// Returns null when the file, the settings root or the named child is absent, the last two
        /// through a caught NullReferenceException; otherwise returns the element's full text.
        /// </summary>
        public static string ReadGeneralCustomSetting(string settingsFileName, string settingName)
        {
            try {
                var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );
                
                if (!File.Exists(filename))
                    return null;
            
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);
                
                var root = xmlDoc.SelectSingleNode("settings");
                return root.SelectSingleNode(settingName).InnerText;
    		} catch {
            return null;
    		}  
		}
        
		/// <summary>
		/// Stores the value at settings, then settingName, then the encoded camera name, creating
		/// either level when missing. For example, setting "Preset" for camera "Gate 1" ends up in
		/// element Gate_x0020_1 inside element Preset.
		/// </summary>
		public static void SavePerCameraCustomSetting(string settingsFileName, string settingName, string cameraName, string value)
        {
		    try {
                var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );

                if (!File.Exists(filename))
                    return;    
                    
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);
                
                // EncodeName turns any camera name into a valid element name: a space becomes
                // _x0020_ and a leading "1" becomes _x0031_. The reader applies the same encoding,
                // so lookups match.
                cameraName = XmlConvert.EncodeName(cameraName);
                
                var root = xmlDoc.SelectSingleNode("settings");
                
                if(root.SelectSingleNode(settingName) == null)
                {
                    var setting = xmlDoc.CreateElement( string.Empty, settingName, string.Empty );
                    xmlDoc.DocumentElement.AppendChild( setting );
                }
                
                if(root.SelectSingleNode(settingName).SelectSingleNode(cameraName) == null)
                {
                    var camera = xmlDoc.CreateElement( string.Empty, cameraName, string.Empty );                    	
                    root.SelectSingleNode(settingName).AppendChild(camera);
                }
                
                root.SelectSingleNode(settingName).SelectSingleNode(cameraName).InnerText = value;
                
                xmlDoc.Save( filename );
                  
    		} catch {
            }  
		}

        public static string ReadPerCameraCustomSetting(string settingsFileName, string settingName, string cameraName)
        {
            try {
                var filename = Path.Combine( SettingsFolder, settingsFileName + ".conf" );
                
                if (!File.Exists(filename))
                    return null;
            
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);
                
                cameraName = XmlConvert.EncodeName(cameraName);
                
                var root = xmlDoc.SelectSingleNode("settings");
                
                // A missing settings, setting or camera level throws NullReferenceException, which
                // the catch turns into null.
                return root.SelectSingleNode(settingName).SelectSingleNode(cameraName).InnerText;
    		} catch {
            return null;
    		}  
		}        
	}
}
