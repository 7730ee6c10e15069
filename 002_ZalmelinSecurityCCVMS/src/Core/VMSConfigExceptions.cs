/*
 * A message-carrying exception base with two subclasses whose fixed messages report invalid camera
 * XML configuration and failure to reach an initial preset.
 */
using System;

namespace Zalmelin.Security.CCVMS.Core {
    class VMSException : Exception {
        public VMSException( string message ) : base( message ) { }
    }

    class InvalidCameraXMLException : VMSException {
        public InvalidCameraXMLException() : base( "Camera XML Configuration is invalid" ) { }

	}

	class InitialPresetNotFoundException : VMSException {
		public InitialPresetNotFoundException() : base( "Failed to go to specified initial preset position" ) {}
	}
}
