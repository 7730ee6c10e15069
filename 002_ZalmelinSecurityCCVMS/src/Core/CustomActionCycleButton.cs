/*
 * Merges two or more existing custom buttons into one cycling toolbar item. The first button
 * supplies the id, icon, tooltip and arguments of the starting state, and the remaining buttons'
 * toolbar items become the cycle's further entries.
 */
using System;
using System.Collections.Generic;
using Zalmelin.Security.CCVMS.UserInterface;

namespace Zalmelin.Security.CCVMS.Core {
	public sealed class CustomActionCycleButton : CustomActionButton {
		public CustomActionCycleButton( VMSViewerBase viewer, CustomActionButton[] cycleItems ) {
			if( cycleItems == null || cycleItems.Length < 2 ) {
				throw new ArgumentException( "At least two buttons must be supplied for a cycle button" );
			}

			var items = new List<VMSToolbarItem>();
			// Starts at 1 because index 0 is already the starting state.
			for( int i = 1; i < cycleItems.Length; i++ ) {
				items.Add( cycleItems[ i ].ToolbarItem );
			}

			var init = cycleItems[ 0 ];
			ToolbarItem = new VMSToolbarCycleItem( VmsToolbarId.CustomAction,
												   init.ToolbarItemID,
												   VmsViewerAction.CustomAction,
												   init.Icon,
												   new VMSDelegates.PerformActionDelegate( viewer.PerformActionAsync ),
												   init.Tooltip,
												   items.ToArray(),
												   init.Args );
		}
	}
}
