/*
 * Shows a small dialog whose two radio buttons start from the protocol passed in. On OK it raises
 * ChangeNum with the chosen protocol and closes. Callers must subscribe before showing the form;
 * closing it any other way raises nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Offers the stream protocols (RTSP/RTP or MJPEG) and raises ChangeNum with the one chosen.
    /// </summary>
    public class StreamSelectForm : Form
    {
        private readonly RadioButton _rtspButton = new RadioButton();
        private readonly RadioButton _mjpegButton = new RadioButton();
        private readonly Button _okButton = new Button();

        /// <summary>
        /// Raised with the chosen protocol when the user confirms.
        /// </summary>
        public event Action<StreamProtocol> ChangeNum;

        public StreamSelectForm(StreamProtocol current)
        {
            Text = "Stream";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(200, 110);

            _rtspButton.Name = "rtspButton";
            _rtspButton.Text = "RTSP/RTP";
            _rtspButton.SetBounds(10, 10, 180, 24);
            // If current matches neither protocol, both buttons start unchecked, and OK then
            // reports RtspRtp because only the MJPEG button is tested.
            _rtspButton.Checked = current == StreamProtocol.RtspRtp;

            _mjpegButton.Name = "mjpegButton";
            _mjpegButton.Text = "MJPEG";
            _mjpegButton.SetBounds(10, 40, 180, 24);
            _mjpegButton.Checked = current == StreamProtocol.MJPEG;

            _okButton.Name = "okButton";
            _okButton.Text = "OK";
            _okButton.SetBounds(110, 74, 80, 28);
            _okButton.Click += OkClicked;
            // Makes Enter act as the OK button.
            AcceptButton = _okButton;

            Controls.AddRange(new Control[] { _rtspButton, _mjpegButton, _okButton });
        }

        private void OkClicked(object sender, EventArgs e)
        {
            // The null-conditional call means OK still closes the form when nothing is subscribed.
            ChangeNum?.Invoke(_mjpegButton.Checked ? StreamProtocol.MJPEG : StreamProtocol.RtspRtp);
            Close();
        }
    }
}
