using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Zalmelin.Security.CCVMS.UserInterface
    {
    /// <summary>
    /// Two docked panels: _panel2 holds FixedPanel at the PanelDock edge with a size of
    /// FixedPanelSize, and _panel1 holds ResizingPanel in the rest. When the fixed panel is hidden
    /// or the control is below the minimum size, _panel1 fills everything.
    /// </summary>
    internal class DockableSplitPanel : System.Windows.Forms.UserControl
        {
        private System.Windows.Forms.Control _resizingPanel;
        private System.Windows.Forms.Control _fixedPanel;
        private System.Drawing.Color _panel1BackColor;
        private System.Drawing.Color _panel2BackColor;
        private int _fixedPanelSize;
        private PanelDockMode _panelDock;
        private bool _fixedPanelVisible;
        private int _fixedPanelMinWidth;
        private int _fixedPanelMinHeight;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel _panel1;
        private System.Windows.Forms.Panel _panel2;

        /// <summary>
        /// Gets/Sets the Control to place in the first panel (imaginatively named '_panel1').
        /// This property sets the containing panel to AutoFill. It removes any existing controls before adding the new one.
        /// </summary>
        public System.Windows.Forms.Control ResizingPanel
            {
            get
                {
                return _resizingPanel;
                }
            set
                {
                _resizingPanel = value;
                // Clear only removes the previous control and does not dispose it, so its owner
                // must do that. A null value throws when Dock is set below.
                _panel1.Controls.Clear();
                _panel1.Controls.Add( _resizingPanel );

                // Put it inside the panel
                _resizingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                _resizingPanel.Show();
                Invalidate();
                }
            }

        /// <summary>
        /// Gets/Sets the Control to place in the second panel (imaginatively named '_panel2').
        /// This property sets the Docking property to AutoFill and should be set after the PanelDock property.
        /// It removes any controls before adding the new one.
        /// </summary>
        public System.Windows.Forms.Control FixedPanel
            {
            get
                {
                return _fixedPanel;
                }
            set
                {
                _fixedPanel = value;
                // As with ResizingPanel, the old control is removed but not disposed, and null
                // throws.
                _panel2.Controls.Clear();
                _panel2.Controls.Add( _fixedPanel );

                // Put it inside the panel
                _fixedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                _fixedPanel.Show();
                Invalidate();
                }
            }

        /// <summary>
        /// Sets the backcolor for the first panel.
        /// </summary>
        public System.Drawing.Color Panel1BackColor
            {
            get
                {
                return _panel1BackColor;
                }
            set
                {
                _panel1BackColor = value;
                _panel1.BackColor = _panel1BackColor;
                }
            }

        /// <summary>
        /// Sets the backcolor for the second panel.
        /// </summary>
        public System.Drawing.Color Panel2BackColor
            {
            get
                {
                return _panel2BackColor;
                }
            set
                {
                _panel2BackColor = value;
                _panel2.BackColor = _panel2BackColor;
                }
            }

        /// <summary>
        /// Gets/Sets the width of the fixed panel (panel2) in pixels.
        /// </summary>
        public int FixedPanelSize
            {
            get
                {
                return _fixedPanelSize;
                }
            set
                {
                _fixedPanelSize = value;
                // Applied at once only while the fixed panel is shown; otherwise the value is kept
                // and used on the next resize.
                ResizePanels( false );
                Invalidate();
                }
            }

        /// <summary>
        /// Gets/Sets the dock mode of the internal panels
        /// </summary>
        public PanelDockMode PanelDock
            {
            get
                {
                return _panelDock;
                }
            set
                {
                _panelDock = value;
                RedockPanels();
                // Forced so the fixed panel gets its size on the new axis even while hidden: Top
                // and Bottom set Height, Left and Right set Width.
                ResizePanels( true );
                Invalidate();
                }
            }

        /// <summary>
        /// Gets/Sets the visibility of the Fixed Panel
        /// </summary>
        public bool FixedPanelVisible
            {
            get
                {
                return _fixedPanelVisible;
                }
            set
                {
                // The field must be set before ShowFixedPanel, because ResizePanels reads it and
                // would hide the panel again if it were still false.
                _fixedPanelVisible = value;
                if ( value )
                    {
                    ShowFixedPanel();
                    }
                else
                    {
                    HideFixedPanel();
                    }
                Invalidate();
                }
            }

        /// <summary>
        /// Gets/Sets the Minimum width that the user control must be to show the FixedPanel
        /// </summary>
        public int FixedPanelMinWidth
            {
            get
                {
                return _fixedPanelMinWidth;
                }
            set
                {
                // Only stored; the new minimum takes effect on the next resize or size or dock
                // change, not on Invalidate.
                _fixedPanelMinWidth = value;
                Invalidate();
                }
            }

        /// <summary>
        /// Gets/Sets the minimum height that the user control must be to show the FixedPanel
        /// </summary>
        public int FixedPanelMinHeight
            {
            get
                {
                return _fixedPanelMinHeight;
                }
            set
                {
                _fixedPanelMinHeight = value;
                Invalidate();
                }
            }

        public DockableSplitPanel()
            {
            SetStyle( ControlStyles.ResizeRedraw, true );

            _panel1 = new System.Windows.Forms.Panel();
            _panel2 = new System.Windows.Forms.Panel();
            _fixedPanelSize = 100;
            InitializeComponent();

            // Fields are set directly rather than through the properties, so construction triggers
            // no resize; Bottom matches the designer docking.
            _panelDock = PanelDockMode.Bottom;
            RedockPanels();
            _fixedPanelVisible = true;
            _fixedPanelMinWidth = 0;
            _fixedPanelMinHeight = 0;
            }

        /// <summary>
        /// Sets the dock properties of the internal panels. Does NOT suspend layout.
        /// </summary>
        private void RedockPanels()
            {
            // Which panel is fixed size
            switch ( _panelDock )
                {
                case PanelDockMode.Left:
                    _panel2.Dock = System.Windows.Forms.DockStyle.Left;
                    _panel1.Dock = System.Windows.Forms.DockStyle.Right;
                    break;

                case PanelDockMode.Top:
                    _panel2.Dock = System.Windows.Forms.DockStyle.Top;
                    _panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
                    break;

                case PanelDockMode.Right:
                    _panel2.Dock = System.Windows.Forms.DockStyle.Right;
                    _panel1.Dock = System.Windows.Forms.DockStyle.Left;
                    break;

                case PanelDockMode.Bottom:
                    _panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
                    _panel1.Dock = System.Windows.Forms.DockStyle.Top;
                    break;
                }
            }

        /// <summary>
        /// Resizes the child panels
        /// </summary>
        private void ResizePanels( bool forceResize = false )
            {
            // True only when the panel is wanted and the control is at least the minimum width and
            // height; with both minimums at 0 it always passes.
            bool resized = _fixedPanelVisible && CheckMinimumSize();

            if ( resized )
                {
                _panel2.Visible = true;
                // Restores the edge docking that the hidden branch replaced with Fill.
                RedockPanels();
                }
            else
                {
                _panel2.Visible = false;
                _panel1.Dock = System.Windows.Forms.DockStyle.Fill;
                }

            if ( _panelDock == PanelDockMode.Bottom || _panelDock == PanelDockMode.Top )
                {
                if ( resized | forceResize ) /// very dirty 'bool' fix
                    {
                    _panel2.Height = _fixedPanelSize;
                    // For example, Height 336 and size 100 give _panel1 a height of 236.
                    _panel1.Height = Height - _fixedPanelSize;
                    }
                else
                    _panel1.Height = Height;
                }
            else if ( resized | forceResize )
                {
                _panel2.Width = _fixedPanelSize;
                _panel1.Width = Width - _fixedPanelSize;
                }
            else
                _panel1.Width = Width;
            }

        /// <summary>
        /// Checks the minimum width/height to show the fixed panel
        /// </summary>
        /// <returns></returns>
        private bool CheckMinimumSize()
            {
            // Strict comparison: a size equal to the minimum still shows the fixed panel.
            if ( Width < _fixedPanelMinWidth || Height < _fixedPanelMinHeight )
                {
                return false;
                }

            return true;
            }

        /// <summary>
        /// Sets panel2's visibility to false.
        /// </summary>
        private void HideFixedPanel()
            {
            SuspendLayout();
            // Leaves _fixedPanelVisible alone; the FixedPanelVisible setter owns that flag.
            if ( _panel2.Visible )
                {
                _panel2.Visible = false;
                _panel1.Dock = System.Windows.Forms.DockStyle.Fill;
                }
            ResumeLayout();
            }

        /// <summary>
        /// Sets panel2's visibility to true and resets its position/sizes
        /// </summary>
        private void ShowFixedPanel()
            {
            SuspendLayout();
            if ( !_panel2.Visible )
                {
                _panel2.Visible = true;
                RedockPanels();
                // May hide the panel again if the control is below the minimum size.
                ResizePanels();
                }
            ResumeLayout();
            }

        /// <summary>
        /// Inherited event handler for "this" (other things use events like FixedPanelVisible)
        /// </summary>
        protected override void OnResize( EventArgs e )
            {
            base.OnResize( e );
            // Re-runs the minimum-size check on every resize, so the fixed panel collapses and
            // returns automatically as the control shrinks and grows.
            ResizePanels( false );
            }

        protected override void Dispose( bool disposing )
            {
            if ( disposing && ( components != null ) )
                {
                components.Dispose();
                }
            base.Dispose( disposing );
            }

        private void InitializeComponent()
            {
            _panel1 = new System.Windows.Forms.Panel();
            _panel2 = new System.Windows.Forms.Panel();
            SuspendLayout();
            // 
            // _panel1
            // 
            _panel1.Dock = System.Windows.Forms.DockStyle.Top;
            _panel1.Location = new System.Drawing.Point( 0, 0 );
            _panel1.Name = "_panel1";
            _panel1.Size = new System.Drawing.Size( 590, 100 );
            _panel1.TabIndex = 0;
            // 
            // _panel2
            // 
            _panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            _panel2.Location = new System.Drawing.Point( 0, 236 );
            _panel2.Name = "_panel2";
            _panel2.Size = new System.Drawing.Size( 590, 100 );
            _panel2.TabIndex = 1;
            // 
            // DockableSplitPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add( _panel2 );
            Controls.Add( _panel1 );
            Name = "DockableSplitPanel";
            Size = new System.Drawing.Size( 590, 336 );
            ResumeLayout( false );
            }
        }
    }
