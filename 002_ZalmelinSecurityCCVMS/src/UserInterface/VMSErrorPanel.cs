/*
 * Builds a control that shows a picture beside a text message. The constructor picks the picture
 * from this control's own resources by the requested image kind, and Message reads and writes the
 * label text.
 */
using System;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// A user control which displays an error image and accompanying message.
    /// </summary>
    internal partial class VMSErrorPanel : System.Windows.Forms.UserControl
    {
        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public VMSErrorPanel(VMSErrorPaneImage image)
        {
            InitializeComponent();

            string resourceString = null;
            switch (image)
            {
                case VMSErrorPaneImage.Error:
                    resourceString = "pictureBox1.Image";
                    break;

                case VMSErrorPaneImage.Loading:
                    resourceString = "loading_icon";
                    break;

                // Any image kind other than Error or Loading throws here, before any resource is
                // looked up.
                default:
                    throw new NotImplementedException();
            }

            // The chosen name is looked up in the resources tied to this control type.
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(VMSErrorPanel));
            errorImage.Image = (System.Drawing.Image)resources.GetObject(resourceString);
        }
    }
}
