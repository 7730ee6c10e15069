using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    internal class VMSVideoStatusOverlay : UserControl
    {
        private IContainer components;

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="VMSVideoStatusOverlay" /> class.
        /// </summary>
        public VMSVideoStatusOverlay()
        {
            InitializeComponent();
            // Region.FromHrgn copies the native region. On Windows the handle is the caller's to
            // release; elsewhere NativeMethods keeps it until its next call.
            IntPtr regionHandle = NativeMethods.CreateRoundRectRgn(0, 0, Width, Height, CalculateBorderRadius(), CalculateBorderRadius());
            Region previousRegion = Region;
            Region = Region.FromHrgn(regionHandle);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) Region.ReleaseHrgn(regionHandle);
            if (previousRegion != null) previousRegion.Dispose();
        }

        #endregion

        #region Overrides of Control

        /// <summary>OnPaintBackground</summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do not run base so background is not erased and we can prevent flickering
        }

        /// <summary>OnPaint</summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The background is never erased elsewhere, so the whole surface is cleared here.
            e.Graphics.Clear(BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // The starting size is 80% of the width in pixels, at least 1. A width of 218 starts
            // at 174.4 px.
            var textFont = new Font("Trebuchet MS", Math.Max(0.8f * Width, 1), FontStyle.Regular, GraphicsUnit.Pixel);
            var textSize = e.Graphics.MeasureString(Text, textFont);
            // Shrinks one pixel per step until the text fits the width or the size reaches 2. The
            // loop runs only while the size is above 2, so a size above 2 on exit means the text
            // fits.
            while (textSize.Width > Width && textFont.Size > 2)
            {
                var previousSize = textFont.Size;
                textFont.Dispose();
                textFont = new Font("Trebuchet MS", previousSize - 1, FontStyle.Regular, GraphicsUnit.Pixel);
                textSize = e.Graphics.MeasureString(Text, textFont);
            }
            var relativeTextPosition = new PointF((Width - textSize.Width) / 2, (Height - textSize.Height) / 2);

            // Bitmap throws on a zero or negative size, so the font is released here before
            // returning.
            if (Width <= 0 || Height <= 0)
            {
                textFont.Dispose();
                return;
            }

            using (var offScreenBitmap = new Bitmap(Width, Height))
            {
                using (var offScreenGraphic = Graphics.FromImage(offScreenBitmap))
                {
                    using (var transparent = new Pen(BackColor))
                    {
                        // General contour
                        offScreenGraphic.FillRectangle(transparent.Brush, new Rectangle(0, 0, Width, Height));

                        // Text 
                        if (textFont.Size > 2)
                            offScreenGraphic.DrawString(Text, textFont, Brushes.White, relativeTextPosition);

                        //On screen
                        e.Graphics.DrawImageUnscaled(offScreenBitmap, 0, 0);
                    }
                }
            }
            textFont.Dispose();
        }

        /// <summary>OnResize</summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The region is fixed to the size it was built with, so it is rebuilt on every resize,
            // and the native handle and the replaced region are released as in the constructor.
            IntPtr regionHandle = NativeMethods.CreateRoundRectRgn(0, 0, Width, Height, CalculateBorderRadius(), CalculateBorderRadius());
            Region previousRegion = Region;
            Region = Region.FromHrgn(regionHandle);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) Region.ReleaseHrgn(regionHandle);
            if (previousRegion != null) previousRegion.Dispose();
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Other Methods

        private int CalculateBorderRadius()
        {
            const double fraction = 0.2;
            // Truncates, so a width of 218 gives 43.
            return (int)(fraction * Width);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlDarkDark;
            Name = "VMSVideoStatusOverlay";
            Size = new Size(218, 159);
            ResumeLayout(false);
        }

        #endregion
    }
}
