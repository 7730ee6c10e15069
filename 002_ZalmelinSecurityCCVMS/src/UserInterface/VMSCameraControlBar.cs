using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// The control bar at the bottom of every viewer: a trackbar of the play position above a row
    /// of buttons. Date selection and PTZ presets sit on the left, the playback buttons in the
    /// middle, and the advanced options pin, the settings button and the expander on the right.
    /// Buttons and the trackbar send their viewer actions through the perform-action delegate.
    /// </summary>
    public partial class VMSCameraControlBar : UserControl
    {
        private VMSDelegates.PerformActionDelegate _performAction;
        private Func<bool> _isLive;
        private Func<VmsPlaySpeed> _getPlaySpeed;
        private MouseEventHandler _settingsButtonClicked;
        private VmsEventPlaybackMode _eventPlaybackMode;
        private bool _inErrorState;
        private bool _frameSteppingEnabled;
        private bool _slowPlayEnabled;
        private bool _advancedToolbarActive;
        private bool _hotkeysVisible;
        /// <summary>
        /// The buttons the viewer addresses by id. The step buttons share the StepControls id.
        /// </summary>
        private VMSToolbarItem[] _buttons;
        /// <summary>
        /// Ctrl+letter for each button. The letters follow the keyboard row left to right under the
        /// playback buttons, and avoid the advanced options' Q W E Y U I O P and the trackbar's
        /// , . [ ]. Each letter must equal its Keys name so ProcessKeyDown can match it.
        /// </summary>
        private Dictionary<Control, string> _hotkeys;
        private Dictionary<Control, VMSToolTip> _hotkeyTooltips = new Dictionary<Control, VMSToolTip>();

        public VMSCameraControlBar()
        {
            InitializeComponent();

            _buttons = new VMSToolbarItem[] {
                _dateSelectionButton, _ptzPresetsButton, _stepBackwardsButton, _fastRewindButton, _playBackwardsButton, _slowRewindButton,
                _pauseButton, _slowPlayButton, _playButton, _fastForwardButton, _stepForwardsButton, _unpinButton };

            _hotkeys = new Dictionary<Control, string> {
                { _stepBackwardsButton, "A" }, { _fastRewindButton, "S" }, { _playBackwardsButton, "D" },
                { _slowRewindButton, "F" }, { _pauseButton, "G" }, { _slowPlayButton, "H" },
                { _playButton, "J" }, { _fastForwardButton, "K" }, { _stepForwardsButton, "L" },
                { _ptzPresetsButton, "R" }, { _dateSelectionButton, "T" }, { _unpinButton, "N" }, { _expanderButton, "M" } };

            UpdateButtonVisibility();
        }

        /// <summary>
        /// Plain blank placeholder for button art that does not exist.
        /// </summary>
        private static Image PlaceholderImage()
        {
            Bitmap image = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.DimGray);
            }
            return image;
        }

        #region Properties

        /// <summary>
        /// Shows the step backward and step forward buttons. The viewer may set this from a
        /// thread-pool thread.
        /// </summary>
        public bool FrameSteppingEnabled
        {
            get { return _frameSteppingEnabled; }
            set
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)(() => { FrameSteppingEnabled = value; }));
                    return;
                }
                _frameSteppingEnabled = value;
                UpdateButtonVisibility();
            }
        }

        /// <summary>
        /// Shows the slow rewind and slow play buttons. The viewer may set this from a thread-pool
        /// thread.
        /// </summary>
        public bool SlowPlayEnabled
        {
            get { return _slowPlayEnabled; }
            set
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)(() => { SlowPlayEnabled = value; }));
                    return;
                }
                _slowPlayEnabled = value;
                UpdateButtonVisibility();
            }
        }

        /// <summary>
        /// Returns the last value set; the viewer reads it to stop its startup. While true the
        /// trackbar and every button that sends a viewer action are disabled. The settings button
        /// and the expander do not go through the viewer's actions and stay usable.
        /// </summary>
        public bool InErrorState
        {
            get { return _inErrorState; }
            set
            {
                _inErrorState = value;
                _trackbar.Enabled = !value;
                _leftButtons.Enabled = !value;
                _playbackButtons.Enabled = !value;
                _unpinButton.Enabled = !value;
            }
        }

        public bool LimitedStreamingMode
        {
            get { return _trackbar.LimitedStreamingMode; }
            set { _trackbar.LimitedStreamingMode = value; }
        }

        /// <summary>
        /// Shows or hides the Ctrl hotkey hints of the visible buttons and of the trackbar. Hiding
        /// them ends a keyboard drag of the trackbar.
        /// </summary>
        public bool HotkeysVisible
        {
            get { return _hotkeysVisible; }
            set
            {
                if (_hotkeysVisible == value)
                    return;

                _hotkeysVisible = value;
                if (_hotkeysVisible)
                    ShowHotKeys();
                else
                    HideHotKeys();
                _trackbar.HotkeysVisible = value;
            }
        }

        #endregion

        #region Viewer callbacks

        public void SetPerformActionDelegate(VMSDelegates.PerformActionDelegate performAction)
        {
            _performAction = performAction;
            foreach (VMSToolbarItem button in _buttons)
            {
                button.PerformActionCallback = performAction;
            }
        }

        public void SetIsLiveDelegate(Func<bool> isLive)
        {
            _isLive = isLive;
        }

        public void SetGetCurrentPlaybackSpeedDelegate(Func<VmsPlaySpeed> getPlaySpeed)
        {
            _getPlaySpeed = getPlaySpeed;
        }

        /// <summary>
        /// The settings button calls this directly, not through a viewer action.
        /// </summary>
        public void SetSettingsButtonClickedDelegate(MouseEventHandler settingsButtonClicked)
        {
            _settingsButtonClicked = settingsButtonClicked;
        }

        public void SetAdvancedOptionsExpandedCB(EventHandler<EventArgs> expanded)
        {
            _expanderButton.OnExpanded = expanded;
        }

        public void SetAdvancedOptionsCollapsedCB(EventHandler<EventArgs> collapsed)
        {
            _expanderButton.OnCollapsed = collapsed;
        }

        /// <summary>
        /// Called when a button is added to the advanced options, which makes the expander and the
        /// pin button available.
        /// </summary>
        public void ActivateAdvancedToolbar()
        {
            _advancedToolbarActive = true;
            UpdateButtonVisibility();
        }

        public void SetEventPlaybackMode(VmsEventPlaybackMode mode)
        {
            _eventPlaybackMode = mode;
        }

        #endregion

        #region Buttons

        public void SetButtonEnabledState(VmsToolbarItemId id, bool enabled)
        {
            foreach (VMSToolbarItem button in _buttons.Where(x => x.Id == id))
            {
                button.Enabled = enabled;
            }
        }

        /// <summary>
        /// The viewer's choice is kept in AvailableForUse, since the step and slow buttons are
        /// also shown only as FrameSteppingEnabled and SlowPlayEnabled say.
        /// </summary>
        public void SetButtonVisibleState(VmsToolbarItemId id, bool visible)
        {
            foreach (VMSToolbarItem button in _buttons.Where(x => x.Id == id))
            {
                button.AvailableForUse = visible;
            }
            UpdateButtonVisibility();
        }

        public void SetButtonHighlightState(VmsToolbarItemId id, bool highlighted)
        {
            foreach (VMSToolbarItem button in _buttons.Where(x => x.Id == id))
            {
                button.Selected = highlighted;
            }
        }

        private void UpdateButtonVisibility()
        {
            foreach (VMSToolbarItem button in _buttons)
            {
                bool visible = button.AvailableForUse;
                if (button.Id == VmsToolbarItemId.StepControls)
                    visible = visible && _frameSteppingEnabled;
                else if (button.Id == VmsToolbarItemId.SlowRewind || button.Id == VmsToolbarItemId.SlowPlay)
                    visible = visible && _slowPlayEnabled;
                else if (button.Id == VmsToolbarItemId.Unpin)
                    visible = visible && _advancedToolbarActive;
                button.Visible = visible;
            }
            _expanderButton.Visible = _advancedToolbarActive;
        }

        private void SettingsButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (_settingsButtonClicked != null)
                _settingsButtonClicked(sender, e);
        }

        #endregion

        #region Hotkeys

        private void ShowHotKeys()
        {
            foreach (var hotkey in _hotkeys.Where(x => x.Key.Visible))
            {
                VMSToolTip toolTip;
                if (!_hotkeyTooltips.TryGetValue(hotkey.Key, out toolTip))
                {
                    toolTip = VMSToolTip.CreateTooltipAbsolute(hotkey.Value, hotkey.Key, this, 0, 0);
                    _hotkeyTooltips.Add(hotkey.Key, toolTip);
                    components.Add(toolTip);
                }
                ShowInactiveWindow.ShowInactive(toolTip);
                toolTip.Reposition();
            }
        }

        private void HideHotKeys()
        {
            foreach (VMSToolTip toolTip in _hotkeyTooltips.Values)
            {
                toolTip.Hide();
            }
        }

        /// <summary>
        /// Handles Ctrl+key: the trackbar takes Ctrl+, Ctrl+. Ctrl+[ and Ctrl+], and a letter
        /// clicks its button when the button is visible and enabled. As in the advanced options,
        /// a held key clicks again on each repeat, so a held step key keeps stepping.
        /// </summary>
        public void ProcessKeyDown(Keys keyData, bool held)
        {
            _trackbar.ProcessKeyDown(keyData);

            string keyPressed = (keyData ^ Keys.Control).ToString();
            Control button = _hotkeys.Where(x => x.Value == keyPressed && x.Key.Visible).Select(x => x.Key).FirstOrDefault();
            if (button == null || !button.Enabled)
                return;

            VMSToolbarTapItem tapItem = button as VMSToolbarTapItem;
            if (tapItem != null)
            {
                // A tap item acts on press and release rather than on click, so the key stands
                // for both.
                if (tapItem.PerformActionCallback != null)
                {
                    tapItem.PerformActionCallback(tapItem.Action);
                    tapItem.PerformActionCallback(tapItem.ReleaseAction);
                }
            }
            else if (button is VMSToolbarItem)
            {
                ((VMSToolbarItem)button).PerformClick();
            }
            else
            {
                ((ExpanderButton)button).PerformClick();
            }
        }

        #endregion

        #region Trackbar

        /// <summary>
        /// Moves the trackbar to the time of the frame on show. Frame times arrive on the SDK's
        /// threads, so the trackbar is updated on the UI thread without holding them up.
        /// </summary>
        public void SetFrameTime(DateTime frameTimeUTC)
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke((MethodInvoker)(() => { SetFrameTime(frameTimeUTC); }));
                return;
            }
            _trackbar.PlayTimeUTC = frameTimeUTC;
        }

        /// <summary>
        /// The play position, or now before any frame time has arrived.
        /// </summary>
        public DateTime GetFrameTimeUTC()
        {
            return _trackbar.PlayTimeUTC;
        }

        /// <summary>
        /// Marks the event and its window, from preSeconds before it to postSeconds after it. The
        /// event time is taken as UTC, as viewStored does with the same value.
        /// </summary>
        public void SetEventInformation(DateTime eventTime, int preSeconds, int postSeconds)
        {
            DateTime eventTimeUTC = new DateTime(eventTime.Ticks, DateTimeKind.Utc);
            SetPrePostTime(preSeconds, postSeconds);
            _trackbar.EventTimeUTC = eventTimeUTC;
            _trackbar.WindowDisplayTimeUTC = eventTimeUTC - _trackbar.PreEventTime;
        }

        /// <summary>
        /// Sets the length of the window before and after the event. The viewer calls this from
        /// its action thread.
        /// </summary>
        public void SetPrePostTime(int preSeconds, int postSeconds)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => { SetPrePostTime(preSeconds, postSeconds); }));
                return;
            }
            _trackbar.PreEventTime = TimeSpan.FromSeconds(preSeconds);
            _trackbar.PostEventTime = TimeSpan.FromSeconds(postSeconds);
        }

        /// <summary>
        /// Sets the start of the window shown on the trackbar. The viewer calls this from its
        /// action thread.
        /// </summary>
        public void SetTrackbarWindowDisplayTime(DateTime windowStartUTC)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => { SetTrackbarWindowDisplayTime(windowStartUTC); }));
                return;
            }
            _trackbar.WindowDisplayTimeUTC = windowStartUTC;
        }

        /// <summary>
        /// A drop near the live edge goes live, unless the video is live already; any other drop
        /// plays stored video from the dropped time.
        /// </summary>
        private void Trackbar_DragCompleted(object sender, VMSTrackbar.DragCompletedEventArgs e)
        {
            if (_performAction == null)
                return;

            if (e.GotoLiveMode)
            {
                if (_isLive == null || !_isLive())
                    _performAction(VmsViewerAction.PlayLive);
            }
            else
            {
                _performAction(VmsViewerAction.PlayStored, e.TimeUTC);
            }
        }

        /// <summary>
        /// When playback runs out of the event window (forwards past its end, or backwards past
        /// its start) the event playback mode decides: Loop plays the window again from the edge
        /// it was entered at, Pause pauses, and Continue plays on. A drop on the trackbar sets the
        /// trackbar's state without raising ChangedState, so dragging out of the window does not
        /// count; a jump out of it from the time jump lightbox does.
        /// </summary>
        private void Trackbar_ChangedState(object sender, VMSTrackbar.ChangedStateEventArgs e)
        {
            if (_performAction == null || _eventPlaybackMode == VmsEventPlaybackMode.Continue)
                return;
            if (e.oldState != VMSTrackbar.TrackbarPlayState.Normal || !_trackbar.WindowDisplayTimeUTC.HasValue)
                return;

            VmsPlaySpeed speed = _getPlaySpeed != null ? _getPlaySpeed() : VmsPlaySpeed.Forward;
            bool leftForwards = e.newState == VMSTrackbar.TrackbarPlayState.AfterEvent && speed > VmsPlaySpeed.Pause;
            bool leftBackwards = e.newState == VMSTrackbar.TrackbarPlayState.BeforeEvent && speed < VmsPlaySpeed.Pause && speed != VmsPlaySpeed.None;
            if (!leftForwards && !leftBackwards)
                return;

            if (_eventPlaybackMode == VmsEventPlaybackMode.Pause)
            {
                _performAction(VmsViewerAction.PausePlay);
            }
            else
            {
                DateTime windowStartUTC = _trackbar.WindowDisplayTimeUTC.Value;
                _performAction(VmsViewerAction.PlayStored, leftForwards ? windowStartUTC : windowStartUTC + _trackbar.PreEventTime + _trackbar.PostEventTime);
            }
        }

        #endregion
    }
}
