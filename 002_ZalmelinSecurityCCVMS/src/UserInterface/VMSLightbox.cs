using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Lighbox control shown in the application
    /// </summary>
    internal class VMSLightbox : UserControl
    {
        /// <summary>
        /// Only ShowWithAnimation and HideWithAnimation use this, for the per-frame increments.
        /// </summary>
        private const int ANIMATION_FRAMES = 40;
        /// <summary>
        /// Size follows elapsed time, not tick count. At a 15 ms interval about 14 ticks fit in 200
        /// ms, and a late tick simply jumps further.
        /// </summary>
        private const double ANIMATION_MILLI = 200.0;

        private LightboxPaneBase _pane;
        private readonly VMSLightboxContainer _paneContainer;

        private int _widthAnimationInc;
        private int _heightAnimationInc;
        private Stopwatch _animationSw;
        private Timer _animationTimer;

        private readonly int _finalWidth;
        private readonly int _finalHeight;
        private Control _parent;

        private System.ComponentModel.IContainer components;
        private SaveFileDialog logPathSelector;

        /// <summary>
        /// Constructor, intialise all components
        /// </summary>
        /// <param name="pane"></param>
        /// <param name="parent"></param>
        /// <param name="perfActionCB"></param>
        /// <param name="closeLightboxCB"></param>
        public VMSLightbox(LightboxPaneBase pane, Control parent, VMSDelegates.PerformActionDelegate perfActionCB, VMSDelegates.CloseLightbox closeLightboxCB)
        {
            InitializeComponent();

            _pane = pane;
            _parent = parent;

            // fill the screen
            Dock = DockStyle.Fill;

            // The container starts at 0x0 and hidden; the first animate-in tick makes it visible.
            _paneContainer = new VMSLightboxContainer(closeLightboxCB, perfActionCB);
            _paneContainer.Width = 0;
            _paneContainer.Height = 0;
            _paneContainer.Visible = false;

            // the final width and height of the lightbox pane
            _finalWidth = pane.RequestedSize.Width + 7;
            _finalHeight = pane.RequestedSize.Height + 75;

            if (_finalWidth > parent.Width)
            {
                _finalWidth = parent.Width;
            }
            if (_finalHeight > parent.Height)
            {
                _finalHeight = parent.Height;
            }


            Controls.Add(_paneContainer);

            _animationSw = new Stopwatch();
        }

        /// <summary>
        /// Read/write whether hotkeys are visible - Pass through to the pane
        /// </summary>
        public bool HotkeysVisible
        {
            get
            {
                return _pane.HotkeysVisible;
            }
            set
            {
                _pane.HotkeysVisible = value;
            }
        }

        /// <summary>
        /// Show the lightbox onscreen with animation
        /// </summary>
        public void ShowWithAnimation()
        {

            _widthAnimationInc = _pane.Width / ANIMATION_FRAMES;
            _heightAnimationInc = _pane.Height / ANIMATION_FRAMES;


            // Each call creates its own Timer. Restarting the stopwatch measures elapsed time from
            // this call.
            _animationTimer = new Timer();
            _animationTimer.Tick += AnimateInTimer_Tick;
            _animationTimer.Interval = 15;
            _animationSw.Restart();
            _animationTimer.Enabled = true;
        }

        /// <summary>
        /// Hide the lightbox offscreen underneeth the lightbox lighting with animation
        /// </summary>
        public void HideWithAnimation()
        {
            _widthAnimationInc = _paneContainer.Width / ANIMATION_FRAMES;
            _heightAnimationInc = _paneContainer.Height / ANIMATION_FRAMES;

            // The pane leaves the container before the shrink begins, so only the empty container
            // animates.
            _paneContainer.UnloadPane();

            // A show or hide animation still running is stopped first, so its tick can neither
            // stop the new timer nor go on loading the pane.
            if (_animationTimer != null)
            {
                _animationTimer.Enabled = false;
            }

            _animationTimer = new Timer();
            _animationTimer.Tick += AnimateOutTimer_Tick;
            _animationTimer.Interval = 15;
            _animationSw.Restart();
            _animationTimer.Enabled = true;
        }

        /// <summary>
        /// Accept the lightbox if "ok" or "register" buttons are pressed. Eg: create a window based on the values in the lightbox settings pane.
        /// Also triggers the lightbox to close.
        /// </summary>
        public void CloseViaAcceptButton()
        {
            // trigger the action to perform
            if (_pane.OnLightboxCommandButtonClicked != null)
            {
                // The accept action runs before HideWithAnimation unloads the pane, so it still
                // sees the pane's values.
                _pane.OnLightboxCommandButtonClicked(this, new EventArgs());
            }

            // Present close animation
            HideWithAnimation();
        }

        /// <summary>
        /// Animates the lightbox onscreen. Triggered by an animation timer interval.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimateInTimer_Tick(object sender, EventArgs e)
        {
            var elapsedMillis = _animationSw.ElapsedMilliseconds;
            SuspendLayout();

            int finalWidth = 0;
            int finalHeight = 0;


            // On the first tick at or after 200 ms, the exact target size is applied. Only then is
            // the pane loaded at 0,0, given focus, and the timer stopped.
            if (elapsedMillis >= ANIMATION_MILLI)
            {
                finalWidth = _finalWidth;
                finalHeight = _finalHeight;
                _pane.Left = 0;
                _pane.Top = 0;
                _paneContainer.LoadPane(_pane);
                _pane.DefaultFocusedControl.Focus();


                _animationTimer.Enabled = false;
            }
            else
            {
                // Linear growth. At 100 ms with a target width of 407, the width is (100 / 200) *
                // 407 = 203.
                finalWidth = (int)((elapsedMillis / ANIMATION_MILLI) * _finalWidth);
                finalHeight = (int)((elapsedMillis / ANIMATION_MILLI) * _finalHeight);
            }
            // the pane position sits inside the container.
            _paneContainer.Left = (Width - finalWidth) / 2;
            _paneContainer.Top = (Height - finalHeight) / 2;

            _paneContainer.Width = finalWidth;
            _paneContainer.Height = finalHeight;
            _paneContainer.Visible = true;

            ResumeLayout(false);
            // Only the container's area is repainted, not the whole dimmed overlay.
            Invalidate(new Rectangle(_paneContainer.Left, _paneContainer.Top, _paneContainer.DisplayRectangle.Width, _paneContainer.DisplayRectangle.Height));
        }

        /// <summary>
        /// Called when the lightbox is hidden on screen, underneeth the lightbox blacken.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimateOutTimer_Tick(object sender, EventArgs e)
        {
            long elapsedMillis = _animationSw.ElapsedMilliseconds;
            SuspendLayout();

            int finalWidth = 0;
            int finalHeight = 0;
         
            // Once 200 ms have passed, the overlay is hidden and the container is set to 0x0
            // below.
            if (elapsedMillis >= ANIMATION_MILLI)
            {                
                Hide();             
                _animationTimer.Enabled = false;
            }
            else
            {
                // Shrinks linearly from the pane size. For example, width 400 at 50 ms gives 400 -
                // 100 = 300.
                finalWidth = _pane.Width - (int)((elapsedMillis / ANIMATION_MILLI) * _pane.Width);
                finalHeight = _pane.Height - (int)((elapsedMillis / ANIMATION_MILLI) * _pane.Height);
            }
            
            // Captured before resizing, so the larger area the container covered last tick gets
            // repainted.
            var oldRectangle = new Rectangle(_paneContainer.Left, _paneContainer.Top, _paneContainer.DisplayRectangle.Width, _paneContainer.DisplayRectangle.Height);

            _paneContainer.Width = finalWidth;
            _paneContainer.Height = finalHeight;
            _paneContainer.Left = (Width - finalWidth) / 2;
            _paneContainer.Top = (Height - finalHeight) / 2;
            
            ResumeLayout(false);
            Invalidate(oldRectangle);
        }

        /// <summary>
        /// Called by an animation timer. Simply forces the UI of the lightbox to repaint.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Aligns the lightbox horizontally and vertically in the center of the screen
        /// </summary>
        private void RepositionPane()
        {
            if (_pane == null)
            {
                return;
            }
            _paneContainer.Left = (Width - _paneContainer.Width) / 2;
            _paneContainer.Top = (Height - _paneContainer.Height) / 2;
        }

        /// <summary>
        /// Called when the control is resized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            RepositionPane();

            // The null check guards _pane.RequestedSize below.
            if (_pane == null)
            {
                return;
            }

            //the final width and height of the lightbox pane
            int finalWidth = _pane.RequestedSize.Width + 7;
            int finalHeight = _pane.RequestedSize.Height + 75;

            if (finalWidth > _parent.Width)
            {
                finalWidth = _parent.Width;
            }
            if (finalHeight > _parent.Height)
            {
                finalHeight = _parent.Height;
            }

            _paneContainer.Width = finalWidth;
            _paneContainer.Height = finalHeight;

            Invalidate();
        }


        /// <summary>
        /// Prevent the background from repainting because the flicker is rediculous
        /// </summary>
        /// <param name="e"></param> 
        protected override void OnPaintBackground(PaintEventArgs e)
        {
           
        }

        /// <summary>
        /// This control is transparent, so paint background controls from the cover flow.
        /// It uses a strange form of double buffering such that only rectangles which require an update are changed.
        /// 
        /// This does not work perfectly with overlapping control heirarchies.
        /// </summary>
        /// <param name="e"></param>
        private void PaintParentBackground(PaintEventArgs e)
        {
            //if there is a parentc control, draw it to this lightbox's graphics              
            if (Parent == null)
            {
                return;
            }

            //initalise an empty graphics offset
            float xOffset = -Left;
            float yOffset = -Top;

            //get the index of this control within the parent
            var thisPos = Parent.Controls.GetChildIndex(this);

            //get this lightbox as its own rectangle            
            var thisRectangle = new Rectangle(Left, Top, Width, Height);

            // get a list of all controls above top-down but underneeth
            // the lightbox in the parent control heirarchy
            for (int i = Parent.Controls.Count - 1; i > thisPos; i--)
            {
                //get the source parent image
                var parentCtl = Parent.Controls[i];

                // the control must be visible and not 0,0 size. Then it must overlap the lightbox.
                if (!parentCtl.Visible || parentCtl.Width == 0 || parentCtl.Height == 0 ||
                    !thisRectangle.IntersectsWith(new Rectangle(parentCtl.Left, parentCtl.Top, parentCtl.Width, parentCtl.Height)))
                {
                    // Skip siblings that are hidden, have zero size, or do not overlap the
                    // lightbox. A zero size would also make the Bitmap constructor throw.
                    continue;
                }

                // Each sibling is rendered with DrawToBitmap and drawn at its offset from the
                // lightbox, so the overlay shows what lies beneath it.
                using (var parentImage = new Bitmap(parentCtl.Width, parentCtl.Height, e.Graphics))
                {
                    //draw the control's background to this rectangle                  
                    parentCtl.DrawToBitmap(parentImage, new Rectangle(0, 0, parentCtl.Width, parentCtl.Height));

                    // Need to work out the X, Y offset
                    xOffset = parentCtl.Left - Left;
                    yOffset = parentCtl.Top - Top;

                    // blacken the image
                    using (var pen = new Pen(Color.FromArgb(128, Color.Black)))
                    {
                        // Alpha 128 out of 255 lays roughly half-strength black over the copy,
                        // giving the dimmed backdrop.
                        using (var g = Graphics.FromImage(parentImage))
                        using (var brush = pen.Brush)
                        {
                            // The clip rectangle is in lightbox coordinates, so it is moved onto
                            // the sibling's image.
                            g.TranslateTransform(-xOffset, -yOffset);
                            g.FillRectangle(brush, e.ClipRectangle);
                        }
                    }
                    // The transform is undone after drawing so later painting uses untranslated
                    // coordinates.
                    e.Graphics.TranslateTransform(xOffset, yOffset);
                    e.Graphics.DrawImageUnscaled(parentImage, new Point(0, 0));
                    e.Graphics.TranslateTransform(-xOffset, -yOffset);
                }
            }
        }

        /// <summary>
        /// Paint the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The dimmed backdrop is painted before base.OnPaint so anything the base draws lands
            // on top of it.
            PaintParentBackground(e);
            base.OnPaint(e);
        }

        private void cmdBrowse_Click(object sender, EventArgs e)
        {
            logPathSelector.ShowDialog();
        }

        /// <summary>
        /// Required by VS designer
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Create required components
        /// </summary>
        private void InitializeComponent()
        {
            this.logPathSelector = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // VMSLightbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "VMSLightbox";
            this.Size = new System.Drawing.Size(254, 151);
            this.ResumeLayout(false);

        }
    }
}
