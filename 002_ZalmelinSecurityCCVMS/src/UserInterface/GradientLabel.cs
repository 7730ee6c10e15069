/*
 * Paints a label's background as a vertical gradient between two settable colours in place of a
 * flat back colour, while the base Label still draws the text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    class GradientLabel : Label
    {
        private System.ComponentModel.IContainer components = null;

        public Color Gradient1 { get; set; }

        public Color Gradient2 { get; set; }

        public GradientLabel()
        {
            InitializeComponent();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // At 90 degrees the blend runs from Gradient1 at the top edge to Gradient2 at the
            // bottom; the base background paint is never called, so BackColor goes unused.
            using (Brush b = new LinearGradientBrush(this.ClientRectangle, Gradient1, Gradient2, 90f))
            {
                pevent.Graphics.FillRectangle(b, this.ClientRectangle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
