/*
 * Wraps a custom viewer action as a toolbar item. The public constructor takes a fresh item id
 * from a static counter, puts the action name in front of the caller's arguments, and binds the
 * item to the viewer's PerformActionAsync. The protected parameterless constructor lets subclasses
 * build their own ToolbarItem instead.
 */
using System;
using System.Drawing;
using Zalmelin.Security.CCVMS.UserInterface;

namespace Zalmelin.Security.CCVMS.Core {
	public class CustomActionButton {
		public VMSToolbarItem ToolbarItem { get; protected set; }
		public VmsToolbarItemId ToolbarItemID { get; protected set; }

		public Image Icon { get; protected set; }
		public string Tooltip { get; protected set; }
		internal Object[] Args { get; set; }

		public CustomActionButton( VMSViewerBase viewer,
								   string action, 
								   object[] args, 
								   Image icon,
								   string tooltip ) {
			ToolbarItemID = GenerateItemId();
            Icon = icon;
            Tooltip = tooltip;
            Args = GenerateArgs( action, args );
            ToolbarItem = new VMSToolbarItem( VmsToolbarId.CustomAction, 
											  ToolbarItemID,
											  VmsViewerAction.CustomAction, 
											  icon, 
											  new VMSDelegates.PerformActionDelegate( viewer.PerformActionAsync ),
											  tooltip, 
											  Args );
		}

		protected CustomActionButton() {
		}
		/// <summary>
		/// Shared by all instances and subclasses, with no locking; each GenerateItemId call
		/// returns the current value and then advances it by one.
		/// </summary>
		static VmsToolbarItemId NextAvailableItemId = VmsToolbarItemId.CustomButtonStart;
		protected static VmsToolbarItemId GenerateItemId() {
			var id = NextAvailableItemId;
			NextAvailableItemId = NextAvailableItemId + 1;
			return id;
		}

		/// <summary>
		/// Example: action "zoom" with args {1, 2} gives {"zoom", 1, 2}, and null args give
		/// {"zoom"}.
		/// </summary>
		protected Object[] GenerateArgs( string action, Object[] args ) {
            if( args == null ) {
				return new Object[] { action };
			}
			var result = new Object[ args.Length + 1 ];
			result[ 0 ] = action;
			Array.Copy( args, 0, result, 1, args.Length );
			return result;
		}
	}
}
