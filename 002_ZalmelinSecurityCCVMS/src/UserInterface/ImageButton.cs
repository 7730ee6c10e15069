using System;
using System.Windows.Forms;
using System.Drawing;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Supports image buttons with the ability to be toggled 
    /// </summary>
    public class ImageButton : PictureBox
    {
        /// <summary>
        /// The hover state of the button
        /// </summary>
        private bool _hovering;
        /// <summary>
        /// The toggle state of the button
        /// </summary>
        private bool _selected;

        /// <summary>
        /// Gets or sets the button selection state
        /// </summary>
        /// <remarks>
        /// When selected, the button draws itself with an orange tinting to distinguish itself from a hover state
        /// </remarks>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                Invalidate();
            }
            }

        /// <summary>
        /// The colour to use when the button is under selection
        /// </summary>
        public Color SelectionColor
        {
            get { return Color.FromArgb(255, 153, 51); }
        }

        /// <summary>
        /// The colour to use when the button is under selection, and being hovered over
        /// </summary>
        public Color SelectionHoverColor
        {
            get { return Color.FromArgb(234, 117, 0); }
        }

        /// <summary>
        /// The colour to use when the button is under hover
        /// </summary>
        public Color HoverColor
        {
            get { return Color.DodgerBlue; }
        }

        /// <summary>
        /// Creates a new ImageButton instance
        /// </summary>
        public ImageButton()
            : base()
        {
        }

        /// <summary>
        /// Creates a new ImageButton instance with the specified icon
        /// </summary>
        /// <param name="icon">The icon to draw</param>
        public ImageButton(Image icon)
            : this()
        {
            Image = icon;
        }

        /// <summary>
        /// overrides the default size of a PictureBox
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                // A new button is 22 by 22 pixels unless its Size is set.
                return new Size(22, 22);
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Color.Empty means no tint. Selection takes priority over hover, and hovering only
            // darkens the selection colour.
            Color fill = Color.Empty;
            if ( Selected )
            {
                if ( _hovering )
                {
                    fill = SelectionHoverColor;
                }
                else
                {
                    fill = SelectionColor;
                }
            }
            else if ( _hovering )
            {
                fill = HoverColor;
            }

            // Nothing is painted when Image is null, and that includes the disabled overlay.
            if ( Image != null )
            {
                if ( fill != Color.Empty )
                {
                    // Pixels are written into a separate Bitmap so the Image property is never
                    // altered by tinting.
                    using ( Image temp = Image.Clone() as Image )
                    using ( Bitmap bmp = new Bitmap(temp) )
                    {
                        // colorize the icon
                        using ( Graphics g = Graphics.FromImage(bmp) )
                        {
                            // Every pixel is rewritten on each paint, so the cost grows with the
                            // icon's pixel count.
                            for ( int row = 0; row < bmp.Height; ++row )
                            {
                                for ( int col = 0; col < bmp.Width; ++col )
                                {
                                    Color pixel = bmp.GetPixel(col, row);
                                    // Only the alpha of each pixel is kept and its RGB is
                                    // replaced. The icon becomes a solid silhouette in the fill
                                    // colour. For example, a pixel (A=200, R=10, G=10, B=10) under
                                    // hover becomes (200, 30, 144, 255).
                                    bmp.SetPixel(col, row, Color.FromArgb(pixel.A, fill));
                                }
                            }
                            this.DrawImageCentered(pe.Graphics, bmp);
                        }

                    }
                }
                else
                {
                    DrawImageCentered(pe.Graphics, Image);
                }

                // A disabled button is dimmed by covering it with its BackColor at alpha 128,
                // which is about half opacity.
                if ( !Enabled )
                {
                    // draw over the button in a transparent colour
                    using ( Pen pen = new Pen(Color.FromArgb(128, BackColor)) )
                    {
                        pe.Graphics.FillRectangle(pen.Brush, new Rectangle(0, 0, this.Width, this.Height));
                    }
                }
            }
        }

        private void DrawImageCentered(Graphics g, Image img)
        {
            // Integer division rounds the offset down. A 16-pixel image in a 22-pixel control
            // starts at 3. An image larger than the control gets a negative offset and is clipped
            // evenly on both sides.
            g.DrawImage(img, (Width - img.Width) / 2, (Height - img.Height) / 2, img.Width, img.Height);
        }

        /// <summary>
        /// Overriden OnMouseEnter event handler. Sets the hover state and refreshes the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The hover flag only affects the tint chosen in OnPaint, so the control must repaint
            // after it changes.
            _hovering = true;
            Invalidate();
        }

        /// <summary>
        /// Overriden OnMouseLeave event handler. Sets the hover state and refreshes the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
    base.OnMouseLeave(e);
            _hovering = false;
            Invalidate();
        }
    }
}
