/*
 * A horizontally scrolling video timeline whose centre pixel always stands for CentreTimeUTC, with
 * DateTimeToXPosition and XPositionToDateTime converting between times and pixels at 1024/Height
 * milliseconds per pixel. A 25 ms timer refreshes the current time on every tick. When no drag is
 * active it keeps the preview and centre locked to PlayTimeUTC. During a mouse or keyboard drag it
 * scrolls the centre at a speed that grows with the indicator's offset from the middle. Dropping a
 * drag, pressing the Ctrl hotkeys or clicking the edge arrow buttons raises DragCompleted with a
 * time to seek to and a go-live flag, after which the timer eases the indicator back to the
 * middle. Setting PlayTimeUTC reclassifies the time into a TrackbarPlayState and raises
 * ChangedState when that class changes. OnPaint redraws everything into an off-screen bitmap from
 * the same time state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Pixel x equals the strip's horizontal midpoint exactly when the time equals CentreTimeUTC.
    /// The indicator sits m_dragOffset pixels away from that midpoint, and PreviewTimeUTC is the
    /// time under the indicator's centre.
    /// </summary>
    internal class VMSTrackbar : UserControl
    {
        /// <summary>
        /// Width in pixels of the triangular buttons at each end of the strip. It sizes both the
        /// drawn triangles and the click zones tested in OnMouseClick.
        /// </summary>
        private const int EventButtonInset = 12;
        /// <summary>
        /// Horizontal distance in pixels within which hovering shows the event-time tooltip. When
        /// the marker is pinned to an edge, the distance is measured from that edge instead.
        /// </summary>
        private const int EventTooltipRange = 20;
        /// <summary>
        /// Number of timer ticks used to ease the drag offset back to zero after a drop. At 25 ms
        /// per tick this is about half a second.
        /// </summary>
        private const int DragReturnSteps = 20;
        /// <summary>
        /// When two times are within this many milliseconds of each other, the Tweaked* properties
        /// draw the preview time in place of the other time, so the two do not visibly separate by
        /// a few pixels.
        /// </summary>
        private const int LiveToleranceMilliseconds = 450;
        /// <summary>
        /// Added to m_speedup on each tick while the indicator touches an edge. It is also the
        /// pixel step that each keyboard drag press adds to the offset.
        /// </summary>
        private const int ExtraAccel = 20;

        /// <summary>
        /// Null means there is no event marker. The marker is then not drawn, and neither edge
        /// button shows.
        /// </summary>
        private DateTime? m_eventTimeUTC = null;
        /// <summary>
        /// Set only by OnMouseDown when the press lands inside IndicatorRect, and cleared on left
        /// mouse up.
        /// </summary>
        private bool m_mouseDragging = false;
        /// <summary>
        /// Set by the first Ctrl+comma or Ctrl+period press. It is cleared only in HideHotKeys, so
        /// a keyboard drag lasts until HotkeysVisible is set false.
        /// </summary>
        private bool m_keyDragging = false;
        /// <summary>
        /// True while the hotkey hints are shown; while it is true, OnMouseDown refuses to start a
        /// mouse drag.
        /// </summary>
        private bool m_hotkeyPreview = false;
        /// <summary>
        /// Accumulated keyboard drag offset, changed in ExtraAccel steps and copied into
        /// m_dragOffset after clamping.
        /// </summary>
        private int m_keyDragOffset = 0;
        /// <summary>
        /// Refreshed from DateTime.UtcNow on every tick; it is the live edge and the upper clamp
        /// for both the preview and the centre.
        /// </summary>
        private DateTime m_currentTimeUTC = DateTime.UtcNow;
        private DateTime m_centreTimeUTC = DateTime.UtcNow;
        /// <summary>
        /// MinValue here means no play time has been set yet. The getter then returns UtcNow, and
        /// hotkeys, clicks and mouse drags are ignored.
        /// </summary>
        private DateTime m_playTimeUTC = DateTime.MinValue;
        private DateTime m_previewTimeUTC = DateTime.UtcNow;
        private DateTime m_startOfRecordingTimeUTC = DateTime.MinValue;
        private TimeSpan m_preEventTime = new TimeSpan(0);
        private TimeSpan m_postEventTime = new TimeSpan(0);
        /// <summary>
        /// Pointer position at press time minus the offset already present. Subtracting the offset
        /// lets a press during the ease-back continue from where the indicator currently is.
        /// </summary>
        private Point m_dragOrigin;
        /// <summary>
        /// Signed pixel distance of the indicator from the strip midpoint, with positive values to
        /// the right; mouse and keyboard drags clamp it to half of the free width.
        /// </summary>
        private int m_dragOffset = 0;
        /// <summary>
        /// Extra pixels of virtual offset that keep growing while the indicator is held against an
        /// edge, so scrolling keeps accelerating there.
        /// </summary>
        private int m_speedup = 0;
        private int m_dragReturnSteps = 0;
        /// <summary>
        /// Timeline seconds that CentreTimeUTC moves on each tick during a drag; it is reset to
        /// zero while easing back.
        /// </summary>
        private double m_velocity = 0.0;
        /// <summary>
        /// Created lazily by CreateTimeTooltipIfRequired. It is shared by the drag preview tooltip
        /// and the event hover tooltip, which tell themselves apart by label colour.
        /// </summary>
        private TrackbarTooltip m_tooltip;
        private TrackbarPlayState m_playState = TrackbarPlayState.Unknown;
        /// <summary>
        /// Hosted inside m_tooltip. Because AutoSize is set true, the tooltip window is resized to
        /// the label after every text change.
        /// </summary>
        private Label m_label = new Label();
        /// <summary>
        /// The palette is read by index: 0 is the label background, 1 and 2 the orange gradient, 3
        /// and 4 the red event gradient, and 5 and 6 the blue live-arrow gradient. Any replacement
        /// array needs at least seven entries, because OnPaint reads index 6.
        /// </summary>
        private Color[] m_colourTheme = {
                                            Color.PeachPuff,
                                            Color.DarkOrange,
                                            Color.Chocolate,
                                            Color.Red,
                                            Color.Tomato,
                                            Color.CornflowerBlue,
                                            Color.RoyalBlue
                                        };
        /// <summary>
        /// When true, clicking an edge event button raises DragCompleted twice: first for the event
        /// time minus PreEventTime, then for the event time itself.
        /// </summary>
        public bool LimitedStreamingMode { get; set; }
        private bool m_leftEventMarkerTooltipDisplayed = false;
        private bool m_rightEventMarkerTooltipDisplayed = false;
        /// <summary>
        /// Four hint windows, one per hotkey handled in ProcessKeyDown. They are built once by
        /// CreateTooltips.
        /// </summary>
        private List<VMSToolTip> _tooltips = new List<VMSToolTip>();
        /// <summary>
        /// Raised with a target time, plus a flag saying whether playback should switch to live;
        /// the flag is true only for go-live actions and for drops within 1 s of the current time.
        /// </summary>
        public event EventHandler<DragCompletedEventArgs> DragCompleted;
        public event EventHandler<ChangedStateEventArgs> ChangedState;
        bool _tooltipsCreated;
        bool _hotkeysVisible;

        /// <summary>
        /// Owns the timer, the label and the tooltip window, so Dispose releases all of them
        /// together.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer mainTimer;

        /// <summary>
        /// InitializeComponent creates the timer already enabled, so ticking starts from
        /// construction. The label is added to components so that it is disposed with the control.
        /// </summary>
        public VMSTrackbar()
        {
            InitializeComponent();
            this.ForeColor = Color.DimGray;
            components.Add(m_label);
            SetStyle(ControlStyles.ResizeRedraw, true); // match Panel
        }

        /// <summary>
        /// Builds the shared tooltip window only on the first call; later calls return at once. The
        /// window is shown once without activation and hidden straight away, and focus is handed
        /// back to the trackbar.
        /// </summary>
        private void CreateTimeTooltipIfRequired()
        {
            if (m_tooltip != null)
                return;

            m_tooltip = new TrackbarTooltip();
            m_tooltip.TopMost = true;
            m_tooltip.ShowInTaskbar = false;
            m_tooltip.FormBorderStyle = FormBorderStyle.None;
            ShowInactiveWindow.ShowInactive(m_tooltip);
            m_tooltip.Hide();
            this.Focus();
            m_tooltip.Opacity = 0.75;

            // The label fills the window, so the window's size and colour follow the label's.
            // Adding the window to components ties its lifetime to the control.
            m_label.Parent = m_tooltip;
            m_label.Dock = DockStyle.Fill;
            m_label.BackColor = ThemeColor(0);
            components.Add(m_tooltip);
        }

        /// <summary>
        /// Creates the four hotkey hint windows only once, guarded by _tooltipsCreated, and then
        /// returns focus to the trackbar.
        /// </summary>
        private void CreateTooltips()
        {
            if (_tooltipsCreated)
                return;

            _tooltips.Add(VMSToolTip.CreateTooltipRelative("<", this, 45, 50));
            _tooltips.Add(VMSToolTip.CreateTooltipRelative(">", this, 55, 50));
            _tooltips.Add(VMSToolTip.CreateTooltipRelative("[", this, 5, 50));
            _tooltips.Add(VMSToolTip.CreateTooltipRelative("]", this, 95, 50));
            this.Focus();
            _tooltipsCreated = true;
        }

        /// <summary>
        /// Updated by the PlayTimeUTC setter, which raises ChangedState. A drag drop also assigns
        /// the state directly, and that path does not raise the event.
        /// </summary>
        public TrackbarPlayState PlayState
        {
            get { return m_playState; }
        }

        /// <summary>
        /// Start of the highlighted event window. The window's length is PreEventTime +
        /// PostEventTime, both in painting and in getPlayStateForTime.
        /// </summary>
        public DateTime? WindowDisplayTimeUTC { get; set; }

        /// <summary>
        /// The setter only acts on a real change. Turning the hints on shows them; turning them off
        /// hides them and ends any keyboard drag in progress.
        /// </summary>
        public bool HotkeysVisible
        {
            get
            {
                return _hotkeysVisible;
            }
            set
            {
                if (_hotkeysVisible == value)
                    return;

                _hotkeysVisible = value;
                if (_hotkeysVisible)
                {
                    ShowHotKeys();
                }
                else
                {
                    HideHotKeys();
                }
            }
        }

        /// <summary>
        /// If WindowDisplayTimeUTC is null, the lifted comparison on the first test is false, so
        /// only BeforeEvent or AtStartOfRecordingTime can result. For example, with a window at
        /// 10:00:00, 5 s before and 10 s after: 10:00:12 is Normal; 10:00:20 is AtLiveTime if it is
        /// at or past CurrentTimeUTC, otherwise AfterEvent; and 09:59:58 is BeforeEvent if it is
        /// later than StartOfRecordingTime. The Normal test comes first, so a time inside the
        /// window counts as Normal even at live.
        /// </summary>
        private TrackbarPlayState getPlayStateForTime(DateTime value)
        {
            TrackbarPlayState newState = TrackbarPlayState.Unknown;

            if (value >= WindowDisplayTimeUTC)
            {
                if (value <= WindowDisplayTimeUTC.Value + PreEventTime + PostEventTime)
                {
                    newState = TrackbarPlayState.Normal;
                }
                else if (value >= CurrentTimeUTC)
                {
                    newState = TrackbarPlayState.AtLiveTime;
                }
                else
                {
                    newState = TrackbarPlayState.AfterEvent;
                }
            }
            else if (value > StartOfRecordingTime)
            {
                newState = TrackbarPlayState.BeforeEvent;
            }
            else
            {
                newState = TrackbarPlayState.AtStartOfRecordingTime;
            }

            return newState;
        }

        public DateTime PlayTimeUTC
        {
            get
            {
                if (m_playTimeUTC == DateTime.MinValue)
                    return DateTime.UtcNow;
                return m_playTimeUTC;
            }

            set
            {
                // Positions come from the bounded conversion, so two times that are both off the
                // same edge compare equal. Moving between such times causes no repaint.
                if (DateTimeToXPosition(m_playTimeUTC) != DateTimeToXPosition(value))
                    Invalidate();

                // ChangedState receives the old state before m_playState is overwritten, and
                // handlers run before m_playTimeUTC takes the new value.
                TrackbarPlayState newState = getPlayStateForTime(value);

                if (m_playState != newState)
                {
                    if (ChangedState != null)
                        ChangedState(this, new ChangedStateEventArgs(m_playState, newState));
                    m_playState = newState;
                }

                m_playTimeUTC = value;
            }
        }

        /// <summary>
        /// The setter clamps the value into StartOfRecordingTime..CurrentTimeUTC. The upper clamp
        /// is applied last, so if the start is later than the current time, the current time wins.
        /// </summary>
        public DateTime PreviewTimeUTC
        {
            get { return m_previewTimeUTC; }
            private set
            {
                if (value < StartOfRecordingTime)
                    value = StartOfRecordingTime;
                if (value > CurrentTimeUTC)
                    value = CurrentTimeUTC;

                if (DateTimeToXPosition(m_previewTimeUTC) != DateTimeToXPosition(value))
                    Invalidate();
                m_previewTimeUTC = value;
            }
        }

        public DateTime StartOfRecordingTime
        {
            get
            {
                return m_startOfRecordingTimeUTC;
            }
            set
            {
                if (DateTimeToXPosition(m_startOfRecordingTimeUTC) != DateTimeToXPosition(value))
                    Invalidate();
                m_startOfRecordingTimeUTC = value;
            }
        }

        public TimeSpan PreEventTime
        {
            get
            {
                return m_preEventTime;
            }

            set
            {
                // The event window's width depends on this value, so the control repaints on every
                // set, even when the value is unchanged.
                Invalidate();
                m_preEventTime = value;
            }
        }

        public TimeSpan PostEventTime
        {
            get
            {
                return m_postEventTime;
            }

            set
            {
                Invalidate();
                m_postEventTime = value;
            }
        }

        private DateTime PreEventTimeUTC
        {
            get
            {
                if (m_eventTimeUTC.HasValue)
                    return m_eventTimeUTC.Value - m_preEventTime;
                return StartOfRecordingTime;
            }
        }

        private DateTime PostEventTimeUTC
        {
            get
            {
                if (m_eventTimeUTC.HasValue)
                    return m_eventTimeUTC.Value + m_postEventTime;
                return TweakedCurrentTimeUTC;
            }
        }

        /// <summary>
        /// The control repaints when the marker appears, disappears or moves to another pixel;
        /// setting an equal value does nothing.
        /// </summary>
        public DateTime? EventTimeUTC
        {
            get
            {
                return m_eventTimeUTC;
            }

            set
            {
                if (m_eventTimeUTC == value)
                    return;
                if (!m_eventTimeUTC.HasValue || !value.HasValue || DateTimeToXPosition(m_eventTimeUTC.Value) != DateTimeToXPosition(value.Value))
                    Invalidate();
                m_eventTimeUTC = value;
            }
        }

        /// <summary>
        /// The label background is refreshed at once because the label is not repainted by OnPaint.
        /// </summary>
        public Color[] ColourTheme
        {
            get
            {
                return m_colourTheme;
            }

            set
            {
                Invalidate();
                m_colourTheme = value;
                m_label.BackColor = ThemeColor(0);
            }
        }

        private DateTime CurrentTimeUTC
        {
            get { return m_currentTimeUTC; }
            set
            {
                if (DateTimeToXPosition(m_currentTimeUTC) != DateTimeToXPosition(value))
                    Invalidate();
                m_currentTimeUTC = value;
            }
        }

        /// <summary>
        /// Lets the boundary of the recorded region snap to the preview while they are close. For
        /// example, a preview at 12:00:00.100 against a current time of 12:00:00.400 differs by 300
        /// ms, which is under 450, so the preview is used.
        /// </summary>
        private DateTime TweakedCurrentTimeUTC
        {
            get
            {
                if (Math.Abs((PreviewTimeUTC - CurrentTimeUTC).TotalMilliseconds) < LiveToleranceMilliseconds)
                    return PreviewTimeUTC;
                return CurrentTimeUTC;
            }
        }

        /// <summary>
        /// Applies the same 450 ms snap to the play marker, so that while following live the play
        /// line sits exactly inside the indicator.
        /// </summary>
        private DateTime TweakedPlayTimeUTC
        {
            get
            {
                if (Math.Abs((PreviewTimeUTC - PlayTimeUTC).TotalMilliseconds) < LiveToleranceMilliseconds)
                    return PreviewTimeUTC;
                return PlayTimeUTC;
            }
        }

        /// <summary>
        /// The value is clamped like PreviewTimeUTC. The control repaints on any change rather than
        /// on a change of pixel, because moving the centre shifts every drawn element.
        /// </summary>
        private DateTime CentreTimeUTC
        {
            get { return m_centreTimeUTC; }
            set
            {
                if (value < StartOfRecordingTime)
                    value = StartOfRecordingTime;
                if (value > CurrentTimeUTC)
                    value = CurrentTimeUTC;

                if (m_centreTimeUTC != value)
                    Invalidate();
                m_centreTimeUTC = value;
            }
        }

        private int MillisecondsPerPixel
        {
            get
            {
                // At the default Height of 28, integer division gives 1024 / 28 = 36 ms per
                // pixel, so the default 398 px width spans about 14.3 s. Height must stay between
                // 1 and 1024, because DateTimeToXPosition divides by this value.
                return 1024 / Height;
            }
        }

        /// <summary>
        /// The whole client area; all pixel conversions use its left and right edges and its
        /// midpoint.
        /// </summary>
        private RectangleF FilmstripRect
        {
            get
            {
                return new RectangleF(0, 0, Width, Height);
            }
        }

        /// <summary>
        /// Pen width of the indicator outline; at the default height of 28 it is about 2.95 px.
        /// </summary>
        private float IndicatorThickness
        {
            get
            {
                return Height / 9.5f;
            }
        }

        /// <summary>
        /// A box covering one second of timeline centred on the preview time, computed unbounded
        /// and then slid back inside the strip if it overhangs. At 36 ms per pixel it is about 27.8
        /// px wide. Its top and bottom are inset by half the pen width so that the stroked outline
        /// stays visible.
        /// </summary>
        private RectangleF IndicatorRect
        {
            get
            {
                float left = DateTimeToXPosition(PreviewTimeUTC - TimeSpan.FromMilliseconds(500), false);
                float right = DateTimeToXPosition(PreviewTimeUTC + TimeSpan.FromMilliseconds(500), false);
                if (left < FilmstripRect.Left)
                {
                    right += FilmstripRect.Left - left;
                    left = FilmstripRect.Left;
                }
                if (right > FilmstripRect.Right)
                {
                    left += FilmstripRect.Right - right;
                    right = FilmstripRect.Right;
                }
                return new RectangleF(left, IndicatorThickness / 2 - 0.25f, right - left, Height - IndicatorThickness + 0.25f);
            }
        }

        /// <summary>
        /// Centres the tooltip above the indicator, keeps it within the strip's width, and lifts it
        /// by its own height plus a tenth of the control height. The result is in screen
        /// coordinates because the tooltip is a separate top-level window.
        /// </summary>
        private Point ToolTipPos
        {
            get
            {
                float pos = DateTimeToXPosition(PreviewTimeUTC) - m_label.Width / 2;
                if (pos < FilmstripRect.Left)
                    pos = FilmstripRect.Left;
                else if (pos > FilmstripRect.Right - m_label.Width)
                    pos = FilmstripRect.Right - m_label.Width;
                return PointToScreen(new Point((int)pos, -Height / 10 - m_label.Height));
            }
        }

        // Get the tooltip position for the mouse
        private Point EventToolTipPos
        {
            // Uses the same clamping and height as ToolTipPos, but centres on the mouse pointer
            // instead of the preview time.
            get
            {
                float pos = PointToClient(MousePosition).X - m_label.Width / 2;
                if (pos < FilmstripRect.Left)
                    pos = FilmstripRect.Left;
                else if (pos > FilmstripRect.Right - m_label.Width)
                    pos = FilmstripRect.Right - m_label.Width;
                return PointToScreen(new Point((int)pos, -Height / 10 - m_label.Height));
            }
        }

        /// <summary>
        /// When the control is disabled, the colour is first blended halfway toward BackColor, then
        /// each channel keeps 6/8 of itself plus 1/8 of each other channel. For example, red on a
        /// white BackColor becomes (255,127,127) and then (223,143,143).
        /// </summary>
        private Color ThemeColor(int index)
        {
            Color c = DrawnColor(m_colourTheme[index]);

            if (Enabled)
                return c;
            return Color.FromArgb(c.A, (c.R * 6 + c.G + c.B) / 8, (c.R + c.G * 6 + c.B) / 8, (c.R + c.G + c.B * 6) / 8);
        }

        /// <summary>
        /// Averages each channel with BackColor when disabled, which pales every drawn colour;
        /// alpha is kept as it is.
        /// </summary>
        private Color DrawnColor(Color initial)
        {
            if (Enabled)
                return initial;
            return Color.FromArgb(initial.A, (BackColor.R + initial.R) / 2, (BackColor.G + initial.G) / 2, (BackColor.B + initial.B) / 2);
        }

        #region CREATE HOTKEYS BEGIN

        /// <summary>
        /// The hints are created even before a play time exists, but they are shown only once
        /// m_playTimeUTC is set. Setting m_hotkeyPreview blocks new mouse drags while the hints are
        /// up.
        /// </summary>
        private void ShowHotKeys()
        {
            CreateTooltips();

            if (m_playTimeUTC == DateTime.MinValue)
                return;

            m_hotkeyPreview = true;
            PointToScreen(this.Location);
            for (int index = 0; index < _tooltips.Count; index++)
            {
                VMSToolTip toolTip = _tooltips[index];
                ShowInactiveWindow.ShowInactive(toolTip);
                toolTip.Reposition();
            }
        }

        /// <summary>
        /// Ending a keyboard drag mirrors OnMouseUp. It commits the time under the indicator,
        /// stores the play state without raising ChangedState, reports go-live if the time is
        /// within 1 s of now, and starts the ease-back.
        /// </summary>
        private void HideHotKeys()
        {
            m_hotkeyPreview = false;
            foreach (VMSToolTip toolTip in _tooltips)
            {
                toolTip.Hide();
            }

            if (m_keyDragging == true)
            {
                m_keyDragging = false;
                PreviewTimeUTC = XPositionToDateTime(DateTimeToXPosition(CentreTimeUTC) + m_dragOffset);
                m_playState = getPlayStateForTime(PreviewTimeUTC);
                if (DragCompleted != null)
                    DragCompleted(this, new DragCompletedEventArgs(PreviewTimeUTC, Math.Abs((PreviewTimeUTC - CurrentTimeUTC).TotalMilliseconds) < 1000 /* bit of leeway */));
                m_dragReturnSteps = DragReturnSteps;
            }

        }
        #endregion

        #region HOT KEYS
        /// <summary>
        /// Handle event controls (set to)[, set to], previous event, next event, live video.
        /// </summary>
        public void ProcessKeyDown(Keys keyData)
        {
            // Ctrl+[ is matched only while the left event button shows; otherwise it matches none
            // of the later branches and is ignored. Ctrl+] seeks to the event when the right event
            // button shows, otherwise it goes live if now lies at or beyond the right edge.
            // Ctrl+comma and Ctrl+period push a keyboard drag left or right.
            if (m_playTimeUTC == DateTime.MinValue)
                return;
            else if (LeftEventMarkerButtonShowing() == true && keyData == (Keys.OemOpenBrackets | Keys.Control))
            {
                if (DragCompleted != null)
                    DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
            }
            else if (keyData == (Keys.OemCloseBrackets | Keys.Control))
            {
                if (RightEventMarkerButtonShowing() == true)
                {
                    if (DragCompleted != null)
                        DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
                }
                else if (DateTimeToXPosition(DateTime.UtcNow) >= FilmstripRect.Right)
                {
                    if (DragCompleted != null)
                        DragCompleted(this, new DragCompletedEventArgs(CurrentTimeUTC, true));
                }
            }
            else if (keyData == (Keys.Oemcomma | Keys.Control))
            {
                InitiateKeyboardDrag(false);
            }
            else if (keyData == (Keys.OemPeriod | Keys.Control))
            {
                InitiateKeyboardDrag(true);
            }
        }

        /// <summary>
        /// The first press starts the drag from a zero offset and shows the preview tooltip. Each
        /// press then moves the offset 20 px toward the chosen side. For example, at width 398 with
        /// the indicator about 27.8 px wide, MaxOffset is 371 and the offset is capped at ±185, so
        /// the tenth press (200) is clamped. The timer then scrolls at a speed that depends on this
        /// offset.
        /// </summary>
        private void InitiateKeyboardDrag(bool right)
        {
            CreateTimeTooltipIfRequired();

            if (m_keyDragging == false)
            {
                m_keyDragging = true;
                m_keyDragOffset = 0;
                m_speedup = 0;
                m_dragOrigin = new Point(Width / 2, Height / 2);
                m_dragOrigin.X -= m_dragOffset;
                m_label.AutoSize = true;
                m_label.Text = PreviewTimeUTC.ToLocalTime().ToString();
                m_tooltip.Size = m_label.Size;
                m_tooltip.Location = ToolTipPos;
                ShowInactiveWindow.ShowInactive(m_tooltip);
            }

            m_keyDragOffset += (right == true ? ExtraAccel : -ExtraAccel);

            // Half the free width on either side of a centred indicator; the + 1.0F together with
            // truncation to int gives the maximum offset in whole pixels.
            int MaxOffset = (int)(FilmstripRect.Width - IndicatorRect.Width + 1.0F);
            if (m_keyDragOffset > MaxOffset / 2)
                m_keyDragOffset = MaxOffset / 2;
            if (m_keyDragOffset < -MaxOffset / 2)
                m_keyDragOffset = -MaxOffset / 2;
            if (m_dragOffset != m_keyDragOffset)
            {
                m_dragOffset = m_keyDragOffset;
                Invalidate();
            }
            m_tooltip.Location = ToolTipPos;
            UpdateDisplayedTooltips();
        }

        private void UpdateDisplayedTooltips()
        {
            if (!LeftEventMarkerButtonShowing() && m_leftEventMarkerTooltipDisplayed)
            {
                var toolTip = _tooltips.FirstOrDefault(x => x.GetText() == "[");
                toolTip.Hide();
                _tooltips.Remove(toolTip);
                m_leftEventMarkerTooltipDisplayed = false;
            }
            if (!RightEventMarkerButtonShowing())
            {
                if (!(DateTimeToXPosition(DateTime.UtcNow) >= FilmstripRect.Right) && m_rightEventMarkerTooltipDisplayed)
                {
                    var toolTip = _tooltips.FirstOrDefault(x => x.GetText() == "]");
                    toolTip.Hide();
                    _tooltips.Remove(toolTip);
                    m_rightEventMarkerTooltipDisplayed = false;
                }
            }

        }
        #endregion

        #region DRAG
        /// <summary>
        /// Runs every 25 ms and has three modes: dragging, easing back after a drop, or following
        /// PlayTimeUTC. CurrentTimeUTC is updated first, because it clamps the preview and centre
        /// setters used below.
        /// </summary>
        private void mainTimer_Tick(object sender, EventArgs e)
        {
            CurrentTimeUTC = DateTime.UtcNow;

            if (m_mouseDragging || m_keyDragging)
            {
                // Drag properties
                double units = Math.Pow((Math.Abs(m_dragOffset) + m_speedup), 1.25) / 1500;
                // units is the target speed in timeline seconds per tick, and acceleration is that
                // speed divided by the interval. For example, an offset of 100 px gives
                // 100^1.25/1500 ≈ 0.211 s per tick, about 8.4× real time, reached after about 25
                // ticks.
                double acceleration = units * Math.Sign(m_dragOffset) * (1.0 / mainTimer.Interval);

                // Are we at either end?
                if (IndicatorRect.Right + 0.5F >= FilmstripRect.Right || IndicatorRect.Left - 0.5F <= FilmstripRect.Left)
                    m_speedup += ExtraAccel;
                else
                    m_speedup = 0;

                // Change velocity towards the units we want
                if (Math.Abs(m_velocity + acceleration) <= units)
                    m_velocity += acceleration;
                else
                    m_velocity = units * Math.Sign(m_dragOffset);

                // Move at that rate
                CentreTimeUTC += TimeSpan.FromSeconds(m_velocity);

                // Mark the centre to go to when dropping
                PreviewTimeUTC = XPositionToDateTime(DateTimeToXPosition(CentreTimeUTC) + m_dragOffset);

                // Update the tooltip
                m_label.Text = PreviewTimeUTC.ToLocalTime().ToString();
                m_label.Font = Font;
                // The tooltip is resized on every tick because the auto-sized label's width
                // follows the length of the formatted time.
                m_tooltip.Size = m_label.Size;
                m_tooltip.Location = ToolTipPos;
            }
            else if (m_dragReturnSteps > 0)
            {
                // Currently returning to current-live time.

                // Modify the drag offset until it is back at 0
                int oldDragOffset = m_dragOffset;
                // Integer division over a shrinking step count makes the return linear and exact.
                // For example, 100 → 95 → 90 → … → 5 → 0, because the last step divides by 1 and
                // removes whatever remains.
                m_dragOffset -= m_dragOffset / m_dragReturnSteps;
                m_dragReturnSteps--;
                m_velocity = 0;

                // Roll to desired playing time
                TimeSpan targetOffset = PlayTimeUTC - PreviewTimeUTC;
                // After a drop the preview jumps to the play time, which the handler of
                // DragCompleted is expected to have moved; targetOffset records the size of that
                // jump.
                PreviewTimeUTC = PlayTimeUTC;
                // The centre moves by the preview's jump plus the pixels the indicator just
                // travelled back, so the indicator, at centre plus offset, stays over the play
                // time. The bounded conversion clamps this when the jump exceeds half the strip.
                CentreTimeUTC = XPositionToDateTime(DateTimeToXPosition(CentreTimeUTC + targetOffset) + oldDragOffset - m_dragOffset);

                // Last one, hide the tooltip
                if (m_dragReturnSteps == 0)
                    m_tooltip.Hide();
            }
            else
            {
                // Live mode - we will roll along at PlayTimeUTC
                PreviewTimeUTC = PlayTimeUTC;
                // Puts the indicator in the middle, tracking playback; near live, the centre is
                // capped at CurrentTimeUTC by its setter.
                CentreTimeUTC = PlayTimeUTC;
            }
        }
        #endregion

        /// <summary>
        /// For example, at the default 398×28 size the midpoint is x = 199 and each pixel is 36 ms,
        /// so x = 299 maps to the centre time plus 3600 ms.
        /// </summary>
        private DateTime XPositionToDateTime(float pos)
        {
            // Adjust to offset from centre
            pos -= (FilmstripRect.Left + FilmstripRect.Right) / 2.0f;
            return CentreTimeUTC + TimeSpan.FromMilliseconds((double)pos * MillisecondsPerPixel);
        }

        /// <summary>
        /// Inverse of XPositionToDateTime: a time 3600 ms after the centre gives 100 px and then x
        /// = 299. By default, results are clamped to the strip, so any off-screen time lands
        /// exactly on Left or Right; the unbounded form is used where geometry must extend past the
        /// edges.
        /// </summary>
        private float DateTimeToXPosition(DateTime dt, bool bounded = true)
        {
            double msxRelative = (dt - CentreTimeUTC).TotalMilliseconds / MillisecondsPerPixel;
            if (msxRelative < float.MinValue)
                return FilmstripRect.Left;
            if (msxRelative > float.MaxValue)
                return FilmstripRect.Right;

            float posInPixelsRelative = (float)(((FilmstripRect.Left + FilmstripRect.Right) / 2.0) + msxRelative);

            if (bounded == true)
            {
                if (posInPixelsRelative < FilmstripRect.Left)
                    return FilmstripRect.Left;
                else if (posInPixelsRelative > FilmstripRect.Right)
                    return FilmstripRect.Right;
            }
            return posInPixelsRelative;
        }

        /// <summary>
        /// Relies on the bounded conversion returning exactly FilmstripRect.Left for any time at or
        /// before the left edge, so this is true when the event lies off-screen to the left or
        /// exactly on the edge.
        /// </summary>
        private bool LeftEventMarkerButtonShowing()
        {
            if (EventTimeUTC.HasValue == false)
                return false;

            return DateTimeToXPosition(EventTimeUTC.Value) == FilmstripRect.Left;
        }

        /// <summary>
        /// The mirror of the left test: true when the event maps to exactly FilmstripRect.Right,
        /// meaning at or beyond the right edge.
        /// </summary>
        private bool RightEventMarkerButtonShowing()
        {
            if (EventTimeUTC.HasValue == false)
                return false;

            return DateTimeToXPosition(EventTimeUTC.Value) == FilmstripRect.Right;
        }

        /// <summary>
        /// Both ends are clamped to the strip, so a span lying wholly off one side becomes a
        /// zero-width rectangle and draws nothing.
        /// </summary>
        private RectangleF RectFromTimes(DateTime start, DateTime end)
        {
            float left = DateTimeToXPosition(start);
            return new RectangleF(left, FilmstripRect.Top, DateTimeToXPosition(end) - left, FilmstripRect.Height);
        }

        /// <summary>
        /// The test is half-open: a point on the right or bottom edge counts as outside.
        /// </summary>
        private static bool PointInRect(Point p, RectangleF r)
        {
            return (p.X >= r.Left && p.X < r.Right && p.Y >= r.Top && p.Y < r.Bottom);
        }

        #region MOUSE EVENTS
        /// <summary>
        /// A drag starts only for a left press inside the indicator, with no keyboard drag or hint
        /// preview active and a play time already set. It reuses the shared tooltip with the
        /// preview colour.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_keyDragging == true || m_hotkeyPreview == true)
                    return;
                if (m_playTimeUTC == DateTime.MinValue)
                    return;

                m_mouseDragging = PointInRect(e.Location, IndicatorRect);
                if (m_mouseDragging)
                {
                    // Setup the tooltip

                    CreateTimeTooltipIfRequired();

                    m_speedup = 0;
                    m_dragOrigin = e.Location;
                    m_dragOrigin.X -= m_dragOffset;
                    m_label.AutoSize = true;
                    m_label.Text = PreviewTimeUTC.ToLocalTime().ToString();
                    m_label.BackColor = ThemeColor(0);
                    m_tooltip.Size = m_label.Size;
                    m_tooltip.Location = ToolTipPos;
                    ShowInactiveWindow.ShowInactive(m_tooltip);
                }
            }
        }

        /// <summary>
        /// While dragging, the offset is the pointer's travel from the origin, clamped the same way
        /// as the keyboard offset. Otherwise, unless a keyboard drag owns the tooltip, hovering
        /// near the event marker, or near the edge it is pinned to, shows the event time.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_mouseDragging == true)
            {
                // Do a change in drag
                int newOffset = e.Location.X - m_dragOrigin.X;

                // Restrict the size of the offset
                int MaxOffset = (int)(FilmstripRect.Width - IndicatorRect.Width + 1.0F);
                if (newOffset > MaxOffset / 2)
                    newOffset = MaxOffset / 2;
                if (newOffset < -MaxOffset / 2)
                    newOffset = -MaxOffset / 2;
                if (m_dragOffset != newOffset)
                {
                    m_dragOffset = newOffset;
                    Invalidate();
                }

                m_tooltip.Location = ToolTipPos;
            }
            else if (m_keyDragging == false)
            {
                if (EventTimeUTC.HasValue == false)
                    return;

                float evPos = DateTimeToXPosition(EventTimeUTC.Value);
                bool withinRange = false;
                if (evPos == FilmstripRect.Left && e.X <= EventTooltipRange)
                    withinRange = true;
                else if (evPos == FilmstripRect.Right && e.X >= this.Width - EventTooltipRange)
                    withinRange = true;
                else if (e.X >= evPos - EventTooltipRange && e.X <= evPos + EventTooltipRange)
                    withinRange = true;

                if (withinRange)
                {
                    // There is a tooltip to show
                    CreateTimeTooltipIfRequired();
                    m_label.AutoSize = true;
                    m_label.Text = EventTimeUTC.Value.ToLocalTime().ToString();
                    m_label.Font = Font;
                    m_tooltip.Size = m_label.Size;
                    // Colour 3 marks the hover tooltip as the event time. OnMouseDown switches the
                    // colour back to 0 for the preview.
                    m_label.BackColor = ThemeColor(3);
                    m_tooltip.Location = EventToolTipPos;

                    if (m_tooltip.Visible == false)
                        ShowInactiveWindow.ShowInactive(m_tooltip);
                }
                else if (m_tooltip != null && m_tooltip.Visible == true)
                {
                    m_tooltip.Hide();
                }
            }
        }

        /// <summary>
        /// The hover tooltip is hidden on leaving, but not while a drag is still using it.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (m_tooltip != null && !m_mouseDragging && !m_keyDragging && m_tooltip.Visible == true)
            {
                m_tooltip.Hide();
            }
        }

        /// <summary>
        /// The drop commits the time under the indicator. The go-live flag is set when that time is
        /// within 1 s of the current time. The ease-back is then started, and the timer brings the
        /// offset back to zero.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_mouseDragging)
                {
                    m_mouseDragging = false;

                    PreviewTimeUTC = XPositionToDateTime(DateTimeToXPosition(CentreTimeUTC) + m_dragOffset);
                    m_playState = getPlayStateForTime(PreviewTimeUTC);

                    if (DragCompleted != null)
                        DragCompleted(this, new DragCompletedEventArgs(PreviewTimeUTC, Math.Abs((PreviewTimeUTC - CurrentTimeUTC).TotalMilliseconds) < 1000 /* bit of leeway */));

                    m_dragReturnSteps = DragReturnSteps;
                }
            }
        }

        /// <summary>
        /// Clicks within 12 px of the left edge seek to an off-screen-left event. Clicks within 12
        /// px of the right edge seek to an off-screen-right event. When no right event button
        /// shows, a click in that right-hand zone asks to go live with the current time.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (m_playTimeUTC == DateTime.MinValue)
                return;
            else if (e.Button == MouseButtons.Left)
            {
                if (LeftEventMarkerButtonShowing() == true)
                {
                    if (e.X < FilmstripRect.Left + EventButtonInset)
                    {
                        if (DragCompleted != null)
                        {
                            if (LimitedStreamingMode)
                            {
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value.Subtract(PreEventTime), false));
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
                            }
                            else
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
                        }
                    }
                }
                if (RightEventMarkerButtonShowing() == true)
                {
                    if (e.X > FilmstripRect.Right - EventButtonInset)
                    {
                        if (DragCompleted != null)
                        {
                            if (LimitedStreamingMode)
                            {
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value.Subtract(PreEventTime), false));
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
                            }
                            else
                                DragCompleted(this, new DragCompletedEventArgs(m_eventTimeUTC.Value, false));
                        }
                    }
                }
                else if (RightEventMarkerButtonShowing() == false)
                {
                    if (e.X > FilmstripRect.Right - EventButtonInset)
                    {
                        if (DragCompleted != null)
                            DragCompleted(this, new DragCompletedEventArgs(CurrentTimeUTC, true));
                    }
                }
            }
        }
        #endregion

        #region DISPLAY

        /// <summary>
        /// The time is relabelled as UTC while keeping its ticks; no time-zone conversion is done.
        /// </summary>
        internal class DragCompletedEventArgs : EventArgs
        {
            public DateTime TimeUTC { get; private set; }
            public bool GotoLiveMode { get; private set; }
            public DragCompletedEventArgs(DateTime timeUTC, bool gotoLiveMode)
            {
                TimeUTC = new DateTime(timeUTC.Ticks, DateTimeKind.Utc);
                GotoLiveMode = gotoLiveMode;
            }
        }

        internal class ChangedStateEventArgs : EventArgs
        {
            public TrackbarPlayState oldState { get; private set; }
            public TrackbarPlayState newState { get; private set; }
            public ChangedStateEventArgs(TrackbarPlayState theOldState, TrackbarPlayState theNewState)
            {
                oldState = theOldState;
                newState = theNewState;
            }
        }

        /// <summary>
        /// Unknown is only the initial value; getPlayStateForTime always returns one of the other
        /// five.
        /// </summary>
        internal enum TrackbarPlayState
        {
            Unknown = 0,
            AtStartOfRecordingTime = 1,
            BeforeEvent = 2,
            Normal = 3,
            AfterEvent = 4,
            AtLiveTime = 5
        };
                
        /// <summary>
        /// Left empty because OnPaint covers every pixel with a full-size bitmap, so erasing the
        /// background first is not needed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// The zero-size check comes first because a Bitmap cannot be created with a zero
        /// dimension. The drawing order puts the shaded regions at the back, then the edge bands,
        /// second ticks, event window brackets, event marker and arrows, play marker, and the
        /// indicator on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (Width == 0 || Height == 0)
                return;

            using (Bitmap bmp = new Bitmap(Width, Height))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen backInvisiblePen = new Pen(this.BackColor))
            using (Pen foreColorPen = new Pen(DrawnColor(ForeColor)))
            using (LinearGradientBrush darkOpacityBrush = new LinearGradientBrush(FilmstripRect, DrawnColor(Color.DarkGray), DrawnColor(Color.DimGray), 90.0F))
            using (LinearGradientBrush lightOpacityBrush = new LinearGradientBrush(FilmstripRect, DrawnColor(Color.LightGray), DrawnColor(Color.DarkGray), 90.0F))
            using (LinearGradientBrush whiteBrush = new LinearGradientBrush(FilmstripRect, DrawnColor(Color.White), DrawnColor(Color.LightGray), 90.0F))
            using (LinearGradientBrush redBrush = new LinearGradientBrush(FilmstripRect, ThemeColor(3), ThemeColor(4), 90.0F))
            using (LinearGradientBrush orangeBrush = new LinearGradientBrush(FilmstripRect, ThemeColor(1), ThemeColor(2), 90.0F))
            using (LinearGradientBrush blueBrush = new LinearGradientBrush(FilmstripRect, ThemeColor(5), ThemeColor(6), 90.0F))
            using (Pen indicatorPen = new Pen(orangeBrush, IndicatorThickness))
            {
                RectangleF filmstripRect = FilmstripRect;
                RectangleF indicatorRect = IndicatorRect;

                // The background is dark before the recording starts, light from the start up to
                // now, white over the event window, and dark again for the future. The
                // DateTime.MinValue and MaxValue ends are clamped to the strip by the bounded
                // conversion.
                g.FillRectangle(darkOpacityBrush, RectFromTimes(DateTime.MinValue, StartOfRecordingTime));
                g.FillRectangle(lightOpacityBrush, RectFromTimes(StartOfRecordingTime, TweakedCurrentTimeUTC));

                if (WindowDisplayTimeUTC.HasValue)
                    g.FillRectangle(whiteBrush, RectFromTimes(WindowDisplayTimeUTC.Value, WindowDisplayTimeUTC.Value + PreEventTime + PostEventTime));

                g.FillRectangle(darkOpacityBrush, RectFromTimes(TweakedCurrentTimeUTC, DateTime.MaxValue));

                // Top/bottom background
                float EdgeThickness = 0.5f + filmstripRect.Height / 6;
                // At height 28 each band is 0.5 + 28/6 ≈ 5.17 px thick; the bottom band is drawn 1
                // px taller.
                RectangleF top = new RectangleF(filmstripRect.Left, filmstripRect.Top, filmstripRect.Width, EdgeThickness);
                RectangleF bottom = new RectangleF(filmstripRect.Left, filmstripRect.Bottom - EdgeThickness - 1.0f, filmstripRect.Width, EdgeThickness + 1.0f);
                g.FillRectangle(foreColorPen.Brush, top);
                g.FillRectangle(foreColorPen.Brush, bottom);

                // Draw the minor tab markers at 1s intervals (hairline)
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                DateTime currentOneSecond = XPositionToDateTime(filmstripRect.Left);
                DateTime lastOneSecond = XPositionToDateTime(filmstripRect.Right);
                // Starts at the whole second at or before the left edge's time, so the first tick
                // may lie just off-screen.
                currentOneSecond = currentOneSecond.AddMilliseconds(-currentOneSecond.Millisecond);

                // Both stroke thickness and length changes proportionately with the control's height.
                // Maximum limit of frames is set at 8 for optimal user experience and visibility.
                int maxFrames = Math.Min((this.Height / 9) + 3, 8);

                // At height 28, maxFrames is min(28/9 + 3, 8) = 6, the notches are 2 px square and
                // are inset 1 px; from height 45 upward, maxFrames stays at 8.
                int tabLengthAndThickness = 2 + this.Height / 30;
                int tabBottomOffset = this.Height / 18;
                // Position of the second before the first tick, computed unbounded so that the
                // first interval's width is defined.
                float lastSecond = DateTimeToXPosition(currentOneSecond - TimeSpan.FromSeconds(1), false);

                while (currentOneSecond <= lastOneSecond)
                {
                    float position = DateTimeToXPosition(currentOneSecond, false);
                    // The pixel gap between consecutive seconds, 1000/MillisecondsPerPixel; at 36
                    // ms per pixel it is about 27.8 px.
                    float frameDuration = position - lastSecond;

                    // Minor/grey line
                    g.FillRectangle(foreColorPen.Brush, position, filmstripRect.Top, (float)(this.Height / 32) + 1, filmstripRect.Height);

                    currentOneSecond = currentOneSecond.AddSeconds(1);

                    for (int i = 0; i < maxFrames; i++)
                    {
                        // Places the notches at the centres of maxFrames equal slices following
                        // this tick. For example, with a gap of 27.8 px and 6 frames, the centres
                        // fall at 2.3, 6.9, 11.6 … px, each then shifted left by half the notch
                        // size.
                        float currentPosition = position + ((i * 2 + 1) * frameDuration) / (maxFrames * 2) - tabLengthAndThickness / 2;
                        RectangleF tabRect1 = new RectangleF(currentPosition, filmstripRect.Top + tabBottomOffset - (tabLengthAndThickness / 2) + 1.5f, tabLengthAndThickness, tabLengthAndThickness);
                        RectangleF tabRect2 = new RectangleF(currentPosition, filmstripRect.Bottom - tabBottomOffset - (tabLengthAndThickness / 2) - 1.75f, tabLengthAndThickness, tabLengthAndThickness);
                        // The notches are filled with BackColor, so they appear punched through
                        // the top and bottom bands.
                        g.FillRectangle(backInvisiblePen.Brush, tabRect1);
                        g.FillRectangle(backInvisiblePen.Brush, tabRect2);
                    }

                    lastSecond = position;
                }

                if (WindowDisplayTimeUTC.HasValue)
                {

                    // Draw the event stuff
                    float SquareX = DateTimeToXPosition(WindowDisplayTimeUTC.Value, false);
                    // Integer division: at height 28 the bracket arms are 9 px long and 2 px
                    // thick.
                    float edgeLength = (float)(this.Height / 3);
                    float innerThickness = (float)(this.Height / 14);
                    // The opening bracket is drawn only when the window start is on or right of
                    // the left edge. The closing bracket below is drawn only when the window end
                    // is on or left of the right edge, with its horizontal arms extending left
                    // from the vertical bar.
                    if (SquareX >= filmstripRect.Left)
                    {
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Top, edgeLength, innerThickness);
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Bottom - innerThickness, edgeLength, innerThickness);
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Top, innerThickness, edgeLength);
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Bottom - edgeLength, innerThickness, edgeLength);
                    }

                    SquareX = DateTimeToXPosition(WindowDisplayTimeUTC.Value + PreEventTime + PostEventTime, false);
                    if (SquareX <= filmstripRect.Right)
                    {
                        g.FillRectangle(orangeBrush, SquareX - edgeLength + innerThickness, filmstripRect.Top, edgeLength, innerThickness);
                        g.FillRectangle(orangeBrush, SquareX - edgeLength + innerThickness, filmstripRect.Bottom - innerThickness, edgeLength, innerThickness);
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Top, innerThickness, edgeLength);
                        g.FillRectangle(orangeBrush, SquareX, filmstripRect.Bottom - edgeLength, innerThickness, edgeLength);
                    }
                }

                // Half-height of the edge triangles; at height 28 it is 6 px.
                int triLength = (this.Height / 10) + 4;
                // Only one event mark is drawn: a red left-pointing button, a red right-pointing
                // button, or a 3 px line at the on-screen event position.
                if (LeftEventMarkerButtonShowing() == true)
                {

                    g.FillPolygon(redBrush, new[] {
                        new Point((int)filmstripRect.Left + 1, this.Height / 2),
                        new Point((int)filmstripRect.Left + EventButtonInset - 1, this.Height / 2 - triLength),
                        new Point((int)filmstripRect.Left + EventButtonInset - 1, this.Height / 2 + triLength)
                    });
                }
                else if (RightEventMarkerButtonShowing() == true)
                {
                    g.FillPolygon(redBrush, new[] {
                        new Point((int)filmstripRect.Right - 1, this.Height / 2),
                        new Point((int)filmstripRect.Right - EventButtonInset + 1, this.Height / 2 - triLength),
                        new Point((int)filmstripRect.Right - EventButtonInset + 1, this.Height / 2 + triLength)
                    });
                }
                else if (EventTimeUTC.HasValue)
                {
                    // Thick event line
                    float position = DateTimeToXPosition(EventTimeUTC.Value);

                    g.FillRectangle(redBrush, new RectangleF(position, 0, 3, Height));
                }

                // The blue live arrow uses the same test as the go-live branch of Ctrl+]: no red
                // right button, and the current time at or past the right edge.
                if (RightEventMarkerButtonShowing() == false && DateTimeToXPosition(DateTime.UtcNow) >= filmstripRect.Right)
                {
                    g.FillPolygon(blueBrush,
                    new[]
                    {
                        new Point((int)filmstripRect.Right - 1, this.Height / 2),
                        new Point((int)filmstripRect.Right - EventButtonInset + 1, this.Height / 2 - triLength),
                        new Point((int)filmstripRect.Right - EventButtonInset + 1, this.Height / 2 + triLength)
                    });
                }

                // Anti-aliasing is switched off so the play triangles are drawn on whole pixels.
                g.PixelOffsetMode = PixelOffsetMode.None;
                g.SmoothingMode = SmoothingMode.None;

                // Draw the play-rectF
                int PlayRectX = (int)DateTimeToXPosition(TweakedPlayTimeUTC, false);
                // At height 28, halfSize is 6, giving two inward-pointing triangles at the top and
                // bottom of the indicator that mark the play time.
                int halfSize = this.Height / 7 + 2;
                if (PlayRectX >= filmstripRect.Left && PlayRectX <= filmstripRect.Right)
                {
                    // Draw the play point
                    g.FillPolygon(orangeBrush, new[] {
                        new Point(PlayRectX, (int)indicatorRect.Top + halfSize + 1),
                        new Point(PlayRectX - halfSize + 1, (int)indicatorRect.Top + 1),
                        new Point(PlayRectX + halfSize, (int)indicatorRect.Top + 1)
                    });

                    g.FillPolygon(orangeBrush, new[] {
                        new Point(PlayRectX, (int)indicatorRect.Bottom - halfSize),
                        new Point(PlayRectX - halfSize, (int)indicatorRect.Bottom + 1),
                        new Point(PlayRectX + halfSize, (int)indicatorRect.Bottom + 1)
                    });


                    // Draw the play line (anti-aliased, and exactly at PlayRectF since PenOffsets are being rendered)
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // A half-pixel-wide line drawn with half-pixel offset and anti-aliasing, so it
                    // shows as a faint line through the whole height.
                    g.FillRectangle(orangeBrush, PlayRectX + 0.25F, filmstripRect.Top, 0.5F, Height);
                }

                // Draw the indicator rectF
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Drawn last so that the indicator's outline stays on top of the play marker and
                // the ticks.
                g.DrawRectangles(indicatorPen, new[] { indicatorRect });

                // Write to the actual control
                e.Graphics.DrawImage(bmp, 0, 0, Width, Height);
            }
        }
        #endregion

        /// <summary>
        /// Disposing components releases the timer, the label and the time tooltip window together.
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
        /// The timer starts enabled at a 25 ms interval. The default 398×28 size gives 36 ms per
        /// pixel, a span of about 14.3 s.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mainTimer
            // 
            this.mainTimer.Enabled = true;
            this.mainTimer.Interval = 25;
            this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // 
            // VMSTrackbar
            // 
            this.Name = "VMSTrackbar";
            this.Size = new System.Drawing.Size(398, 28);
            this.ResumeLayout(false);
        }
    }
}
