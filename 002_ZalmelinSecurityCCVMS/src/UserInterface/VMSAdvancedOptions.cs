/*
 * Hosts a draggable toolbar of VMSToolbarItem buttons that floats inside its parent and snaps to
 * an edge. Buttons enter through AddButton, which takes a one-letter hotkey from a fixed pool,
 * records the button by Id and places it in the left or right container; Initialize must run first
 * so the default Snapshot button gets the action delegate. The mouse handlers on both containers
 * share the drag state, and PerformDock and PerformUndock swap the control between its saved
 * floating bounds and a 31-pixel strip along an edge. ProcessKeyDown clicks the button whose
 * tooltip text matches the key pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
    {
    /// <summary>
    /// Advanced control panel for VMS layout tools (fullscreen, PTZ, etc).
    /// </summary>
    internal class VMSAdvancedOptions : System.Windows.Forms.UserControl
        {
        #region Designer
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Sized to its contents and docked to the right, so its width is whatever the right-hand
        /// buttons need and flowLayoutLeft takes the rest.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flowLayoutRight;
        private VMSToolbarContainer flowLayoutLeft;

        /// <summary>
        /// Releases the designer container, then lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose( bool disposing )
            {
            if ( disposing && ( components != null ) )
                {
                components.Dispose();
                }
            base.Dispose( disposing );
            }

        /// <summary>
        /// Both containers send their mouse events to the same three handlers, so a drag can start
        /// on either one. flowLayoutRight is added last, and WinForms docks later-added controls
        /// first, so it claims its edge before flowLayoutLeft fills what remains.
        /// </summary>
        private void InitializeComponent()
            {
            this.flowLayoutRight = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutLeft = new VMSToolbarContainer();
            this.SuspendLayout();
            // 
            // flowLayoutRight
            // 
            this.flowLayoutRight.AutoSize = true;
            this.flowLayoutRight.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.flowLayoutRight.Location = new System.Drawing.Point( 372, 0 );
            this.flowLayoutRight.Name = "flowLayoutRight";
            this.flowLayoutRight.Size = new System.Drawing.Size( 0, 165 );
            this.flowLayoutRight.TabIndex = 0;
            this.flowLayoutRight.MouseDown += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseDown );
            this.flowLayoutRight.MouseMove += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseMove );
            this.flowLayoutRight.MouseUp += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseUp );
            // 
            // flowLayoutLeft
            // 
            this.flowLayoutLeft.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutLeft.Location = new System.Drawing.Point( 0, 0 );
            this.flowLayoutLeft.Name = "flowLayoutLeft";
            this.flowLayoutLeft.Size = new System.Drawing.Size( 372, 165 );
            this.flowLayoutLeft.TabIndex = 1;
            this.flowLayoutLeft.MouseDown += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseDown );
            this.flowLayoutLeft.MouseMove += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseMove );
            this.flowLayoutLeft.MouseUp += new System.Windows.Forms.MouseEventHandler( Layout_OnMouseUp );
            // 
            // VMSAdvancedOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.Controls.Add( this.flowLayoutLeft );
            this.Controls.Add( this.flowLayoutRight );
            this.Name = "VMSAdvancedOptions";
            this.Size = new System.Drawing.Size( 372, 165 );
            this.ResumeLayout( false );
            this.PerformLayout();
            }
        #endregion

        /// <summary>Show or hide the shortcuts that can be used to active this control (and their toolbox buttons)</summary>
        public bool HotkeysVisible
            {
            get
                {
                return _hotkeysVisible;
                }
            set
                {
                // Tooltips are shown or hidden only when the value actually changes.
                if ( _hotkeysVisible == value )
                    {
                    return;
                    }

                _hotkeysVisible = value;
                if ( _hotkeysVisible )
                    {
                    ShowHotKeys();
                    }
                else
                    HideHotKeys();
                }
            }

        public bool InErrorState
            {
            get
                {
                return _inErrorState;
                }
            set
                {
                // Setting Enabled on this control also disables or enables every child button,
                // because WinForms cascades Enabled to children.
                _inErrorState = value;
                // indicates user can't see cameras or do anything.
                if ( _inErrorState )
                    {
                    // disable all child controls (with Security)
                    Enabled = false;
                    }
                else
                    {
                    // enabled all child controls (with Security) 
                    Enabled = true;
                    }
                }
            }

        /// <summary>
        /// Delegate passed to each default button so that clicking it reports its VmsViewerAction;
        /// set by Initialize.
        /// </summary>
        private VMSDelegates.PerformActionDelegate _perfAction;
        /// <summary>
        /// Thickness of the strip when snapped to the left or right edge, and also how close to
        /// that edge the pointer must be for the snap to happen.
        /// </summary>
        private const int DOCKED_WIDTH = 31;
        /// <summary>
        /// Same role as DOCKED_WIDTH for the top and bottom edges.
        /// </summary>
        private const int DOCKED_HEIGHT = 31;
        /// <summary>
        /// True only between a mouse down while Dock is None and the next mouse up.
        /// </summary>
        private bool _dragging;
        private bool _docked;
        /// <summary>
        /// These four hold the floating bounds saved by PerformDock so PerformUndock can put the
        /// toolbar back where it was.
        /// </summary>
        private int _undockedWidth;
        private int _undockedHeight;
        private int _undockedTop;
        private int _undockedLeft;
        private DockDirection _currDock;
        /// <summary>
        /// Hotkeys are handed out from the front of this list, so the first eight buttons get Q, W,
        /// E, Y, U, I, O, P in that order and later buttons get no tooltip.
        /// </summary>
        private List<String> _availableHotkeys = new List<String> { "Q", "W", "E", "Y", "U", "I", "O", "P" };
        /// <summary>
        /// Keyed by item Id; adding a second item with the same Id makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<VmsToolbarItemId, VMSToolbarItem> _installedButtons = new Dictionary<VmsToolbarItemId, VMSToolbarItem>();
        private Point _dragOffset;
        /// <summary>
        /// Set by Pin to remember that flowLayoutRight was stacked top-down, so UnPin can restore
        /// that layout.
        /// </summary>
        private bool _dockUpdownOnUnpin;
        private bool _hotkeysVisible;
        private bool _inErrorState;

        /// <summary>
        /// Constructor
        /// </summary>
        public VMSAdvancedOptions()
            {
            InitializeComponent();
            }

        private void ShowHotKeys()
            {
            // Tooltips are shown and then repositioned so each one sits against its button's
            // current location.
            foreach ( var item in _installedButtons.Values )
                {
                if ( item.Tooltip != null )
                    {
                    // only show if there is something to show.
                    ShowInactiveWindow.ShowInactive( item.Tooltip );
                    item.Tooltip.Reposition();
                    }
                }
            }

        private void HideHotKeys()
            {
            foreach ( var item in _installedButtons.Values )
                {
                if ( item.Tooltip != null )
                    item.Tooltip.Hide();
                }
            }

        public void ProcessKeyDown( Keys keyData, bool held )
            {
            //ctrl+X
            string keyPressed = ( keyData ^ Keys.Control ).ToString();
            var toolbutton = _installedButtons.Values.FirstOrDefault( x => x.Tooltip != null ? x.Tooltip.GetText() == keyPressed : false );
            if ( toolbutton != null )
                toolbutton.PerformClick();
            }

        /// <summary>
        /// Initializes the toolbar by setting the action delegate.
        /// </summary>
        public void Initialize( VMSDelegates.PerformActionDelegate perfAction )
            {
            // The delegate must be stored before the default buttons are built, because each
            // button is constructed with it; calling Initialize twice adds the Snapshot Id again
            // and the dictionary throws.
            _perfAction = perfAction;
            InstallDefaultToolbars();
            }

        private void InstallDefaultToolbars()
            {
            // Loads the button image from this control's own resources under the key
            // Action.CreateSnapshot.
            ComponentResourceManager resources = new ComponentResourceManager( typeof( VMSAdvancedOptions ) );
            AddButton(
                new VMSToolbarItem(
                    VmsToolbarId.Snapshot,
                    VmsToolbarItemId.Snapshot,
                    VmsViewerAction.TakeSnapshot,
                    (Image)resources.GetObject( "Action.CreateSnapshot" ),
                    _perfAction,
                    "Take Snapshot",
                    null ),
                ButtonDockStyle.Left );
            }

        /// <summary>
        /// Adds a toolbar button with the specified action and image.
        /// If tooltip is not null, tooltip will display instead of an image.
        /// This method can be used to add additional plugins or actions.
        /// </summary>
        public void AddButton( VMSToolbarItem item, ButtonDockStyle dockStyle = ButtonDockStyle.Left )
            {
            // Once the eight hotkeys are used up, buttons are still installed but have no tooltip
            // and cannot be reached by ProcessKeyDown.
            if ( _availableHotkeys.Count > 0 )
                {
                // assign a tool tip to the item.
                String assignedHotkey = _availableHotkeys[0];
                _availableHotkeys.RemoveAt( 0 );
                // The tooltip is placed 20 pixels above the item.
                item.Tooltip = VMSToolTip.CreateTooltipAbsolute( assignedHotkey, item, this, 0, -20 );
                }// end if(we have hotkeys)

            // The button is registered before the dock style is checked, so an unsupported style
            // throws NotImplementedException after the hotkey has been taken and the item
            // recorded.
            _installedButtons.Add( item.Id, item );
            switch ( dockStyle )
                {
                case ButtonDockStyle.Left:
                    // Left buttons go through the toolbar container's own method rather than
                    // Controls.Add, which lets it arrange them with LayoutItems.
                    flowLayoutLeft.AddToolbarItem( item );
                    break;
                case ButtonDockStyle.Right:
                    flowLayoutRight.Controls.Add( item );
                    break;
                default: throw new NotImplementedException();
                }
            item.Show();
            }

        /// <summary>
        /// Returns an array of the installed toolbars (without buttons).
        /// </summary>
        public VmsToolbarId[] GetInstalledToolbars()
            {
            // One entry per toolbar: two buttons on the Snapshot toolbar yield a single Snapshot
            // id.
            return _installedButtons.Values.Select( x => x.ToolbarId ).Distinct().ToArray();
            }

        /// <summary>
        /// Returns each button installed with the specified toolbar id.
        /// </summary>
        public VmsToolbarItemId[] GetButtonsInToolbar( VmsToolbarId id )
            {
            return _installedButtons.Values.Where( x => x.ToolbarId == id ).Select( x => x.Id ).ToArray();
            }

        /// <summary>
        /// Sets the enabled/disabled state of each button in the specified toolbar.
        /// </summary>
        public void SetToolbarEnabledState( VmsToolbarId id, bool enabled )
            {
            foreach ( var item in _installedButtons.Values )
                {
                if ( item.ToolbarId == id )
                    {
                    item.Enabled = enabled;
                    }
                }
            }

        /// <summary>
        /// Sets the button's enabled/disabled state.
        /// </summary>
        public void SetToolbarItemEnabledState( VmsToolbarItemId id, bool enabled )
            {
            // Unknown ids are ignored rather than raising an error.
            if ( !_installedButtons.ContainsKey( id ) ) return;
            _installedButtons[id].Enabled = enabled;
            }

        /// <summary>
        /// Sets each button in the specified toolbar visible/hidden state.
        /// </summary>
        public void SetToolbarVisibleState( VmsToolbarId id, bool visible )
            {
            foreach ( var item in _installedButtons.Values )
                {
                if ( item.ToolbarId == id )
                    {
                    item.Visible = visible;
                    }
                }

            // The left container is asked to rearrange so hidden buttons no longer take up space.
            flowLayoutLeft.LayoutItems();
            }

        /// <summary>
        /// Sets the button's visible/hidden state.
        /// </summary>
        public void SetToolbarItemVisibleState( VmsToolbarItemId id, bool visible )
            {
            if ( !_installedButtons.ContainsKey( id ) ) return;
            _installedButtons[id].Visible = visible;
            flowLayoutLeft.LayoutItems();
            }

        protected override void OnResize( EventArgs e )
            {
            base.OnResize( e );
            // When the left container is docked Left its width gets what flowLayoutRight leaves;
            // otherwise its height does, for example 165 minus the right panel's height.
            if ( flowLayoutLeft.Dock == DockStyle.Left )
                flowLayoutLeft.Width = Width - flowLayoutRight.Width;
            else
                flowLayoutLeft.Height = Height - flowLayoutRight.Height;
            }

        /// <summary>
        /// Background painting is skipped because OnPaint fills the whole display rectangle itself.
        /// </summary>
        protected override void OnPaintBackground( PaintEventArgs e )
            {
            // do nothing!! might be why pause flickers less now
            }

        protected override void OnPaint( PaintEventArgs e )
            {
            // At an angle of 270 degrees the gradient runs upward, from the darker grey at the
            // bottom to the lighter grey at the top.
            using ( var brush = new LinearGradientBrush( this.DisplayRectangle, Color.FromArgb( 103, 106, 109 ), Color.FromArgb( 159, 163, 166 ), 270f ) )
                {
                e.Graphics.FillRectangle( brush, DisplayRectangle );
                }
            base.OnPaint( e );
            }

        private void Layout_OnMouseDown( object sender, MouseEventArgs e )
            {
            base.OnMouseDown( e );
            // Dragging starts only while the control is not docked by WinForms. The snap state in
            // _docked is separate and is set by PerformDock. The grab point is kept in the
            // coordinates the move handler reads e in, so the toolbar keeps it under the pointer.
            if ( Dock == DockStyle.None )
                {
                _dragging = true;
                _dragOffset = new Point( e.X, e.Y );
                }
            }

        protected void Layout_OnMouseUp( object sender, MouseEventArgs e )
            {
            // Ends any drag; docking state is left as it was.
            base.OnMouseUp( e );
            _dragging = false;
            }

        protected void Layout_OnMouseMove( object sender, MouseEventArgs e )
            {
            var control = sender as Control;
            // Shows the diagonal resize cursor only while floating and within 5 pixels of the
            // bottom-right corner; the sender's Left and Top convert the event point into this
            // control's coordinates, so with Width 372 the pointer must pass x 367.
            if ( !_docked && ( Dock != DockStyle.Fill )
                && ( e.X + control.Left > Width - 5 ) )
                {

                if ( e.Y + control.Top > Height - 5 )
                    {
                    Cursor = Cursors.SizeNWSE;
                    }
                else
                    Cursor = Cursors.Default;
                }
            else
                Cursor = Cursors.Default;

            base.OnMouseMove( e );
            if ( !_dragging )
                return;

            SuspendLayout();
            // The pointer is converted to the parent's client coordinates because Left and Top are
            // expressed there.
            var formLoc = PointToScreen( new Point( e.X, e.Y ) );
            Point mouseLocInSplit = Parent.PointToClient( formLoc );

            if ( _docked )
                {
                PerformUndock( mouseLocInSplit );
                }
            else
                {
                // The new Left is the pointer minus the grab offset, so the grabbed point stays
                // under the cursor.
                int dragOffsetX = mouseLocInSplit.X - _dragOffset.X;
                // Pushing past the left edge clamps Left to 0 and tries a left snap; with
                // Parent.Width 800 and Width 372, anything past 428 clamps to 428 and tries a
                // right snap.
                if ( dragOffsetX < 0 )
                    {
                    dragOffsetX = 0;
                    PerformDock( DockDirection.Left, mouseLocInSplit );
                    }
                else if ( dragOffsetX > ( Parent.Width - Width ) )
                    {
                    dragOffsetX = Parent.Width - Width;
                    PerformDock( DockDirection.Right, mouseLocInSplit );
                    }

                // Vertical clamping and snapping are only tried if no horizontal snap happened.
                if ( !_docked )
                    {
                    int dragOffsetY = mouseLocInSplit.Y - _dragOffset.Y;
                    if ( dragOffsetY < 0 )
                        {
                        dragOffsetY = 0;
                        PerformDock( DockDirection.Top, mouseLocInSplit );
                        }
                    else if ( dragOffsetY > ( Parent.Height - Height ) )
                        {
                        dragOffsetY = Parent.Height - Height;
                        PerformDock( DockDirection.Bottom, mouseLocInSplit );
                        }

                    // The floating position is applied only when no snap occurred, since a snap
                    // already set the bounds.
                    if ( !_docked )
                        {
                        Left = dragOffsetX;
                        Top = dragOffsetY;
                        }
                    }
                }
            ResumeLayout();
            }

        /// <summary>
        /// Docks the user control to the specified direction.
        /// </summary>
        private void PerformDock( DockDirection dir, Point pt )
            {
            // Floating bounds are saved before the distance check, so a refused snap simply
            // records the current bounds again.
            _undockedWidth = Width;
            _undockedHeight = Height;
            _undockedLeft = Left;
            _undockedTop = Top;

            switch ( dir )
                {
                case DockDirection.Left:
                    // Each case docks only when the pointer is within DOCKED_WIDTH or
                    // DOCKED_HEIGHT of that edge; with Parent.Width 800 a right snap needs pt.X of
                    // at least 769.
                    if ( pt.X > DOCKED_WIDTH )
                        return;
                    Left = 0;
                    Top = 0;
                    Height = Parent.Height;
                    Width = DOCKED_WIDTH;
                    // A side strip is tall and narrow, so the right-hand buttons are stacked below
                    // the left ones.
                    DockFlowPanelsUpDown();
                    break;

                case DockDirection.Right:
                    if ( pt.X < Parent.Width - DOCKED_WIDTH )
                        return;
                    Left = Parent.Width - DOCKED_WIDTH;
                    Top = 0;
                    Height = Parent.Height;
                    Width = DOCKED_WIDTH;
                    DockFlowPanelsUpDown();
                    break;

                case DockDirection.Top:
                    if ( pt.Y > DOCKED_HEIGHT )
                        return;
                    Left = 0;
                    Top = 0;
                    Height = DOCKED_HEIGHT;
                    Width = Parent.Width;
                    DockFlowPanelsLeftRight();
                    break;

                case DockDirection.Bottom:
                    if ( pt.Y < Parent.Height - DOCKED_HEIGHT )
                        return;
                    Left = 0;
                    Top = Parent.Height - DOCKED_HEIGHT;
                    Height = DOCKED_HEIGHT;
                    Width = Parent.Width;
                    DockFlowPanelsLeftRight();
                    break;
                }

            // Reached only when a case actually docked; an early return leaves _docked false.
            _docked = true;
            _currDock = dir;
            }

        /// <summary>
        /// Undocks the user control from the specified parent.
        /// </summary>
        private void PerformUndock( Point mouseLoc )
            {
            // While the pointer is still over the docked strip nothing happens, so a small
            // movement does not tear the toolbar off.
            if ( mouseLoc.X >= Left && mouseLoc.X <= ( Left + Width )
                && mouseLoc.Y >= Top && mouseLoc.Y <= ( Top + Height ) )
                {
                return; // mouse isn't close to end, don't undock.
                }

            // Probably won't run, but just incase
            if ( mouseLoc.X < 0 || mouseLoc.X > Parent.Width
                || mouseLoc.Y < 0 || mouseLoc.Y > Parent.Height )
                {
                return;
                }

            // Restores the saved floating size and position, then clamps them so the whole toolbar
            // lies inside the parent even if the parent has shrunk since.
            Width = _undockedWidth;
            Height = _undockedHeight;
            Left = _undockedLeft;
            Top = _undockedTop;

            if ( Left < 0 )
                Left = 0;
            if ( Left > ( Parent.Width - Width ) )
                Left = Parent.Width - Width;
            if ( Top < 0 )
                Top = 0;
            if ( Top > ( Parent.Height - Height ) )
                Top = Parent.Height - Height;

            _docked = false;

            // Floating always uses the horizontal layout, whichever edge the toolbar left.
            DockFlowPanelsLeftRight();
            }

        private void DockFlowPanelsLeftRight()
            {
            // Right buttons sit at the right end in a row, and the left container's width is what
            // remains.
            flowLayoutRight.Dock = DockStyle.Right;
            flowLayoutRight.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutLeft.Width = Width - flowLayoutRight.Width;
            }

        private void DockFlowPanelsUpDown()
            {
            // Right buttons move to the bottom in a top-down column, and the left container's
            // height is what remains.
            flowLayoutRight.Dock = DockStyle.Bottom;
            flowLayoutRight.FlowDirection = FlowDirection.TopDown;
            flowLayoutLeft.Height = Height - flowLayoutRight.Height;
            }

        /// <summary>
        /// 'Pins' docks panel right.
        /// </summary>
        public void Pin()
            {
            // saves state before pinning
            _dockUpdownOnUnpin = flowLayoutRight.Dock == DockStyle.Bottom;
            // Always switches to the horizontal layout regardless of the saved state.
            DockFlowPanelsLeftRight();
            }

        /// <summary>
        /// 'Unpins' docks panel right.
        /// </summary>
        public void UnPin()
            {
            // only restores state if was up-down
            if ( _dockUpdownOnUnpin )
                DockFlowPanelsUpDown();
            }
        }
    }
