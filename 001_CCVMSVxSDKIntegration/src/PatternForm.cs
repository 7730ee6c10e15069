using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Lists the PTZ patterns of the camera and runs the chosen one on its PTZ controller.
    /// </summary>
    public class PatternForm : Form
    {
        private readonly ListBox _patternList = new ListBox();
        private readonly Button _runButton = new Button();
        private readonly Button _stopButton = new Button();
        private PtzController _ptzController;

        public PatternForm()
        {
            Text = "Patterns";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(260, 220);

            _patternList.Name = "patternList";
            _patternList.SetBounds(10, 10, 240, 160);
            _patternList.DoubleClick += RunSelectedPattern;

            _runButton.Name = "runButton";
            _runButton.Text = "Run";
            _runButton.SetBounds(10, 180, 115, 30);
            _runButton.Click += RunSelectedPattern;

            _stopButton.Name = "stopButton";
            _stopButton.Text = "Stop";
            _stopButton.SetBounds(135, 180, 115, 30);
            _stopButton.Click += StopPattern;

            Controls.AddRange(new Control[] { _patternList, _runButton, _stopButton });
        }

        /// <summary>
        /// Shows the pattern names and selects the first.
        /// </summary>
        public void updateListBox(string[] names)
        {
            _patternList.Items.Clear();
            _patternList.Items.AddRange(names);
            if (_patternList.Items.Count > 0)
            {
                _patternList.SelectedIndex = 0;
            }
        }

        public void SetPTZController(PtzController controller)
        {
            _ptzController = controller;
        }

        /// <summary>
        /// Runs the pattern with the selected name; "No Pattern" (shown when the camera has
        /// none) matches no pattern and runs nothing.
        /// </summary>
        private void RunSelectedPattern(object sender, EventArgs e)
        {
            var name = _patternList.SelectedItem as string;
            var pattern = _ptzController.Patterns.FirstOrDefault(p => p.Name == name);
            if (pattern != null)
            {
                _ptzController.TriggerPattern(pattern);
            }
        }

        /// <summary>
        /// Stops the camera, which ends a running pattern.
        /// </summary>
        private void StopPattern(object sender, EventArgs e)
        {
            _ptzController.ContinuousMove(0, 0, PtzController.ZoomDirections.Zoom_Stop);
        }
    }
}
