/*
 * Lets the user pick a time range and a target file for one camera. On Export it asks the camera's
 * system for an export address covering that range, downloads it with the session's username and
 * password, and writes the bytes to the file. SetVxCamera must run before Export is clicked,
 * because the click handler reads _camera to find the video source and send the request. All
 * results, good or bad, are reported in the status label rather than in dialogs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Exports the camera's recorded video between two times into a file: the system gives the
    /// export's address, which is downloaded with the camera's credentials.
    /// </summary>
    public class ExportManagerForm : Form
    {
        private readonly DateTimePicker _startPicker = new DateTimePicker();
        private readonly DateTimePicker _endPicker = new DateTimePicker();
        private readonly TextBox _fileBox = new TextBox();
        private readonly Button _browseButton = new Button();
        private readonly Button _exportButton = new Button();
        private readonly Label _statusLabel = new Label();
        /// <summary>
        /// Set by SetVxCamera. The export handler relies on it being set before it runs.
        /// </summary>
        private VxCamera _camera;

        public ExportManagerForm()
        {
            Text = "Export";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(400, 190);

            var startLabel = new Label { Text = "From", Bounds = new Rectangle(10, 14, 60, 20) };
            _startPicker.Name = "startPicker";
            _startPicker.Format = DateTimePickerFormat.Custom;
            // The custom format shows hours, minutes and seconds, so the range can be chosen to
            // the second. The picker's default long format shows the date only.
            _startPicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            _startPicker.SetBounds(80, 10, 200, 24);

            var endLabel = new Label { Text = "To", Bounds = new Rectangle(10, 44, 60, 20) };
            _endPicker.Name = "endPicker";
            _endPicker.Format = DateTimePickerFormat.Custom;
            _endPicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            _endPicker.SetBounds(80, 40, 200, 24);

            var fileLabel = new Label { Text = "File", Bounds = new Rectangle(10, 74, 60, 20) };
            _fileBox.Name = "fileBox";
            _fileBox.SetBounds(80, 70, 220, 24);
            _browseButton.Name = "browseButton";
            _browseButton.Text = "...";
            _browseButton.SetBounds(310, 70, 80, 24);
            _browseButton.Click += BrowseClicked;

            _exportButton.Name = "exportButton";
            _exportButton.Text = "Export";
            _exportButton.SetBounds(310, 110, 80, 30);
            _exportButton.Click += ExportClicked;

            _statusLabel.Name = "statusLabel";
            _statusLabel.SetBounds(10, 150, 380, 34);

            Controls.AddRange(new Control[] { startLabel, _startPicker, endLabel, _endPicker, fileLabel, _fileBox, _browseButton, _exportButton, _statusLabel });
        }

        /// <summary>
        /// The camera to export from; the range starts as the last ten minutes and the file as
        /// the camera's name in the documents folder.
        /// </summary>
        public void SetVxCamera(VxCamera camera)
        {
            _camera = camera;
            _endPicker.Value = DateTime.Now;
            // The start is derived from the end picker's value rather than from a second
            // DateTime.Now, so the range is exactly ten minutes. For example, an end of 14:30:00
            // gives a start of 14:20:00.
            _startPicker.Value = _endPicker.Value.AddMinutes(-10);
            _fileBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), camera.GetCamera().Name + ".mjpg");
        }

        private void BrowseClicked(object sender, EventArgs e)
        {
            // The dialog opens at the current path. Cancelling leaves the box unchanged, and the
            // using block disposes the dialog either way.
            using (var dialog = new SaveFileDialog { FileName = _fileBox.Text, Filter = "MJPEG video (*.mjpg)|*.mjpg" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _fileBox.Text = dialog.FileName;
                }
            }
        }

        private async void ExportClicked(object sender, EventArgs e)
        {
            // Equal times are rejected as well, so the range must be at least one second long.
            if (_endPicker.Value <= _startPicker.Value)
            {
                _statusLabel.Text = "The end time must be after the start time.";
                return;
            }
            // Only the first data source of type Video is exported; any other video sources are
            // ignored.
            var source = _camera.GetCamera().DataSources.FirstOrDefault(ds => ds.Type == DataSource.Types.Video);
            if (source == null)
            {
                _statusLabel.Text = "The camera has no video to export.";
                return;
            }

            // The button is disabled so that a second click cannot start an overlapping export
            // while the awaits are pending. The finally block re-enables it after success, a
            // non-OK status or an exception.
            _exportButton.Enabled = false;
            _statusLabel.Text = "Exporting...";
            try
            {
                // The pickers hold local times, so both ends are converted to UTC before the
                // export address is requested.
                var uri = _camera.GetVXSystem().GetExportEndpoint(source, _startPicker.Value.ToUniversalTime(), _endPicker.Value.ToUniversalTime());
                var response = await _camera.SendRequest(new Uri(uri), _camera.SessionInfo.Username, _camera.SessionInfo.Password);
                // Any status other than 200 counts as failure, including other 2xx codes.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _statusLabel.Text = string.Format("Export failed, server returned {0}.", response.StatusCode);
                    return;
                }
                // The whole export is buffered in memory before it is written, and WriteAllBytes
                // replaces any existing file.
                var data = await response.Content.ReadAsByteArrayAsync();
                // The path is read from the box after the download finishes. The UI stays
                // responsive during the awaits, so an edit made while waiting decides where the
                // file goes.
                File.WriteAllBytes(_fileBox.Text, data);
                _statusLabel.Text = "Exported to " + _fileBox.Text;
            }
            catch (Exception ex)
            {
                // Exceptions from the endpoint lookup, the request, the read and the file write
                // all end up here, with their message shown in the status label.
                _statusLabel.Text = "Export failed: " + ex.Message;
            }
            finally
            {
                _exportButton.Enabled = true;
            }
        }
    }
}
