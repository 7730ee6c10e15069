/*
 * Hosts a diagnostic log view below a tabbed panel and lets the user edit the two filters that
 * view holds. The constructor builds the log view in the lower split panel, fills the filter
 * controls and wires their events. The Show Matched and Delete Matched radio buttons pick which of
 * the two filters is being edited: LoadFilter copies that filter into the controls, and Apply
 * builds a new filter from the controls and stores it back in the same slot. PopulateSession fills
 * the Information and Configuration tabs from a session and an optional camera. The Log helpers
 * format text and append it to the log view as typed messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty.Utils;
using System.IO;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    partial class RemoteDiagnosticControl : UserControl
    {
        /// <summary>
        /// Log view created in the constructor; it holds both the show-matched and delete-matched
        /// filters and receives every message appended through Log.
        /// </summary>
        DiagnosticMessageControl _loggerControl;

        /// <summary>
        /// Working set of types for the next Apply. It starts with every type, is set to the types
        /// LoadFilter shows, and is changed by the Add and Remove buttons.
        /// </summary>
        HashSet<DiagnosticMessage.MessageType> _messageTypes = new HashSet<DiagnosticMessage.MessageType>();

        public RemoteDiagnosticControl()
        {
            InitializeComponent();

            textSdkThreadId.Text = DALRONEXThreadingHelper.SDKThreadId.ToString();

            _loggerControl = new DiagnosticMessageControl();
            splitContainer.Panel2.Controls.Add(_loggerControl);
            _loggerControl.Dock = DockStyle.Fill;
            _loggerControl.Location = new System.Drawing.Point(0, 0);
            _loggerControl.Name = "listviewLog";
            _loggerControl.Size = new System.Drawing.Size(604, 211);
            _loggerControl.TabIndex = 0;
            _loggerControl.UseCompatibleStateImageBehavior = false;
            _loggerControl.FullRowSelect = true;
            // Create runs only after the docking, size and row-selection settings above have been
            // applied.
            _loggerControl.Create();

            // Index 0 is the " - All - " entry, so the enum names start at index 1. The Add
            // handler subtracts 1 to get a value back, which matches only while the enum values
            // run 0, 1, 2 in order; for example, picking index 3 adds (MessageType)2.
            cmbMessageTypes.Items.Add(" - All - ");
            cmbMessageTypes.Items.AddRange(Enum.GetNames(typeof(DiagnosticMessage.MessageType)));
            cmbMessageTypes.SelectedIndex = 0;

            // Fills the working set and list with every type. Checking Delete Matched at the end
            // of the constructor runs LoadFilter, which replaces both.
            foreach (DiagnosticMessage.MessageType type in Enum.GetValues(typeof(DiagnosticMessage.MessageType)))
            {
                _messageTypes.Add(type);
                listMessageTypes.Items.Add(type);
            }

            // "All" adds every type. The HashSet ignores types that are already present, and the
            // list is rebuilt from the set, so it never shows a type twice.
            btnAddMessageType.Click += (sender, e)=>
            {
                int index = cmbMessageTypes.SelectedIndex;

                if (index == 0)
                {
                    foreach (DiagnosticMessage.MessageType type in Enum.GetValues(typeof(DiagnosticMessage.MessageType)))
                    {
                        _messageTypes.Add(type);
                    }
                }else
                {
                    _messageTypes.Add((DiagnosticMessage.MessageType)(index - 1));
                }

                listMessageTypes.Items.Clear();
                foreach (DiagnosticMessage.MessageType type in _messageTypes)
                {
                    listMessageTypes.Items.Add(type);
                }
            };

            // Removes only the selected entry from both the set and the list; nothing happens when
            // no entry is selected.
            btnRemoveMessageType.Click += (sender, e) =>
            {
                var type = listMessageTypes.SelectedItem;
                if (type == null) return;

                _messageTypes.Remove((DiagnosticMessage.MessageType)type);
                listMessageTypes.Items.Remove(type);
            };

            // The positions Before = 0, Occur = 1 and After = 2 are the indexes that LoadFilter
            // sets and btnApplyFilter_Click reads, so reordering these entries changes which time
            // field is used.
            cmbTimeType.Items.Add("Before");
            cmbTimeType.Items.Add("Occur");
            cmbTimeType.Items.Add("After");
            cmbTimeType.SelectedIndex = 2;

            // LoadFilter uses (int)filter.Operator as the index here, so Include must stay at 0
            // and Exclude at 1 to match the KeywordOperator values.
            cmbKeywordOperator.Items.Add("Include");
            cmbKeywordOperator.Items.Add("Exclude");
            cmbKeywordOperator.SelectedIndex = 0;

            // While paused, the button reads "Reload". Pressing it again unpauses the view and
            // calls ReloadMessages.
            btnPause.Click += (s, e) =>
            {
                _loggerControl.Pause = !_loggerControl.Pause;
                btnPause.Text = _loggerControl.Pause ? "Reload" : "Pause";

                if (!_loggerControl.Pause)
                {
                    _loggerControl.ReloadMessages();
                }
            };

            btnApplyFilter.Click += btnApplyFilter_Click;

            // Each section checkbox enables its own inputs, and btnApplyFilter_Click reads the
            // same checkbox to decide whether that section goes into the filter.
            ckbMessageTypes.CheckedChanged += (s, e) =>
            {
                listMessageTypes.Enabled = ckbMessageTypes.Checked;
                cmbMessageTypes.Enabled = ckbMessageTypes.Checked;
                btnAddMessageType.Enabled = ckbMessageTypes.Checked;
                btnRemoveMessageType.Enabled = ckbMessageTypes.Checked;
            };

            ckbMessageTime.CheckedChanged += (s, e) =>
            {
                cmbTimeType.Enabled = ckbMessageTime.Checked;
                dtpTime.Enabled = ckbMessageTime.Checked;
            };

            ckbMessageKeywords.CheckedChanged += (s, e) =>
            {
                cmbKeywordOperator.Enabled = ckbMessageKeywords.Checked;
                textKeywords.Enabled = ckbMessageKeywords.Checked;
            };

            //default
            EnableTab(tabVideo, true);
            // Disables every direct child of the Information and Configuration tabs, which makes
            // their fields read-only views; the tab pages themselves can still be selected.
            EnableTab(tabInfo, false);
            EnableTab(tabConfig, false); 

            // Builds the default delete filter, keyword "IsPtzEnable" limited to Framework
            // messages, before the radio handlers are attached.
            var filterDeleteMatched = new MessageFilter();
            filterDeleteMatched.SetKeywords("IsPtzEnable");
            filterDeleteMatched.Types = new List<DiagnosticMessage.MessageType>();
            filterDeleteMatched.Types.Add(DiagnosticMessage.MessageType.Framework);
            _loggerControl.FilterDeleteMatched = filterDeleteMatched;

            rbtnFilterShow.CheckedChanged += OnFilterShowChanged;
            rbtnFilterDelete.CheckedChanged += OnFilterDeleteChanged;

            // Handlers are already attached, so this change runs OnFilterDeleteChanged and loads
            // the default delete filter into the controls.
            rbtnFilterDelete.Checked = true;
        }

        void OnFilterShowChanged(object sender, EventArgs e)
        {
            LoadFilter(_loggerControl.FilterShowMatched);
        }

        void OnFilterDeleteChanged(object sender, EventArgs e)
        {
            LoadFilter(_loggerControl.FilterDeleteMatched);
        }

        /// <summary>
        /// Copies one filter into the controls. A null filter unchecks all three sections and
        /// resets them: every type is listed, the time is After and now, and the keyword section is
        /// Include with empty text. Setting each checkbox also runs its CheckedChanged handler,
        /// which enables or disables the section's inputs.
        /// </summary>
        void LoadFilter(MessageFilter filter)
        {
            cmbMessageTypes.SelectedIndex = 0;

            ckbMessageTypes.Checked = filter == null ? false : filter.HasTypes;
            listMessageTypes.Items.Clear();
            _messageTypes.Clear();

            if (ckbMessageTypes.Checked)
            {
                // Only a filter with HasTypes reaches this branch, so Types is read only when the
                // filter reports it has types.
                filter.Types.ForEach(type =>
                {
                    _messageTypes.Add(type);
                    listMessageTypes.Items.Add(type);
                });
            }else
            {
                foreach (DiagnosticMessage.MessageType type in Enum.GetValues(typeof(DiagnosticMessage.MessageType)))
                {
                    _messageTypes.Add(type);
                    listMessageTypes.Items.Add(type);
                }
            }
            

            ckbMessageTime.Checked = filter == null ? false : filter.HasTimes;
            if (ckbMessageTime.Checked)
            {
                // Only one time can be shown. The first of Before, Occur and After that is not
                // DateTime.MinValue wins; for example, if Before is MinValue and Occur is set,
                // index 1 is chosen. Times are stored in UTC and converted to local time for
                // display.
                if(filter.BeforeTime != DateTime.MinValue)
                {
                    cmbTimeType.SelectedIndex = 0;
                    dtpTime.Value = filter.BeforeTime.ToLocalTime();
                }else if(filter.OccurTime != DateTime.MinValue)
                {
                    cmbTimeType.SelectedIndex = 1;
                    dtpTime.Value = filter.OccurTime.ToLocalTime();
                }else if(filter.AfterTime != DateTime.MinValue)
                {
                    cmbTimeType.SelectedIndex = 2;
                    dtpTime.Value = filter.AfterTime.ToLocalTime();
                }
            }else
            {
                cmbTimeType.SelectedIndex = 2;
                dtpTime.Value = DateTime.Now;
            }

            ckbMessageKeywords.Checked = filter == null ? false : filter.HasKeywords;
            if(ckbMessageKeywords.Checked)
            {
                cmbKeywordOperator.SelectedIndex = (int)filter.Operator;
                textKeywords.Text = filter.KeywordPattern;
            }else
            {
                cmbKeywordOperator.SelectedIndex = 0;
                textKeywords.Text = "";
            }
        }

        /// <summary>
        /// Builds a fresh filter from the controls. With Types checked but the working set empty,
        /// Types is left at whatever MessageFilter sets by default. The picked time is converted to
        /// UTC and fills exactly one of the three time fields. Empty keyword text skips
        /// SetKeywords.
        /// </summary>
        void btnApplyFilter_Click(object sender, EventArgs e)
        {
            MessageFilter filter = new MessageFilter();

            if (ckbMessageTypes.Checked)
            {
                if(_messageTypes.Count > 0)
                    filter.Types = _messageTypes.ToList();
            }else
            {
                filter.Types = null;
            }

            if (ckbMessageTime.Checked)
            {
                int index = cmbTimeType.SelectedIndex;

                if (index == 0)
                {
                    filter.BeforeTime = dtpTime.Value.ToUniversalTime();
                }else if (index == 1)
                {
                    filter.OccurTime = dtpTime.Value.ToUniversalTime();
                }else if (index == 2)
                {
                    filter.AfterTime = dtpTime.Value.ToUniversalTime();
                }
            }else
            {
                filter.BeforeTime = DateTime.MinValue;
                filter.OccurTime = DateTime.MinValue;
                filter.AfterTime = DateTime.MinValue;
            }

            if (ckbMessageKeywords.Checked)
            {
                filter.Operator = cmbKeywordOperator.SelectedIndex == 0 ? 
                    MessageFilter.KeywordOperator.Include : MessageFilter.KeywordOperator.Exclude;

                if (!String.IsNullOrEmpty(textKeywords.Text))
                {
                    filter.SetKeywords(textKeywords.Text);
                }
            }else
            {
                filter.SetKeywords(null);
            }

            // The filter goes to the slot picked by the radio buttons. If neither is checked,
            // nothing is stored, but ApplyFilter still runs with the existing filters.
            if (rbtnFilterShow.Checked)
            {
                _loggerControl.FilterShowMatched = filter;
            }else
            {
                if(rbtnFilterDelete.Checked)
                    _loggerControl.FilterDeleteMatched = filter;
            }

            _loggerControl.ApplyFilter();
        }

        /// <summary>
        /// Changes only the direct children of the page; controls nested inside those children
        /// follow their parent's Enabled state.
        /// </summary>
        static void EnableTab(TabPage page, bool enable)
        {
            foreach (var control in page.Controls)
            {
                ((Control)control).Enabled = enable;
            }
        }

        /// <summary>
        /// Expects a non-null sessionInfo. When camera is null, the HWND and PTZ fields keep their
        /// previous values. Window handles are shown in hex, so 6699 appears as "1A2B".
        /// </summary>
        public void PopulateSession(SessionInfo sessionInfo, CameraBase camera)
        {
            textSessionToken.Text = sessionInfo.Token;
            textDvrSystemId.Text = sessionInfo.SystemId;
            textDvrUsername.Text = sessionInfo.Username;
            textDvrPassword.Text = sessionInfo.Password;
            textCameraId.Text = sessionInfo.CameraId;
            textDvrServerAddress.Text = sessionInfo.DVRServerAddress;
            if (camera != null)
            {
                textLiveHwnd.Text = camera.GetLiveVideoWindow().ToString("X");
                textStoredHwnd.Text = camera.GetStoredVideoWindow().ToString("X");
                ckbIsPtz.Checked = camera.IsPTZSupported;
                ckbPtzEnabled.Checked = camera.IsPtzEnabledInternal();
                ckbHasPtzPrivilege.Checked = sessionInfo.Privileges.Contains(VMSPrivilege.PTZ);
            }
            // The actions list is cleared first and then refilled by asking the SDK processor
            // about each SupportedFeature value. With no processor, the list stays empty.
            listActionsSupport.Items.Clear();
            ISDKProcessor processor = VideoSessionManager.Instance.SDKProcessor;
            if (processor != null)
            {
                foreach (SupportedFeature feature in Enum.GetValues(typeof(SupportedFeature)))
                {
                    bool supported;
                    processor.IsFeatureSupported(feature, out supported);
                    if (supported)
                    {
                        listActionsSupport.Items.Add(feature.ToString());
                    }
                }
            }
            textCameraConfiguration.Text = sessionInfo.CameraConfigurationXML;
            textDVRConfiguration.Text = sessionInfo.DVRSystemConfigurationXML;
        }

        /// <summary>
        /// Formats with string.Format, so args must match the placeholders in format; for example,
        /// Info("cam {0}", 5) appends "cam 5" with type Info.
        /// </summary>
        public void Log(DiagnosticMessage.MessageType type, string format, params object[] args)
        {
            _loggerControl.Append(DiagnosticMessage.CreateMessage(type, string.Format(format, args)));
        }

        /// <summary>
        /// This and the wrappers below call Log with a fixed message type and pass format and args
        /// through unchanged.
        /// </summary>
        public void Trace(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Trace, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Info, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Warn, format, args);
        }

        public void Error(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Error, format, args);
        }

        public void Framework(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Framework, format, args);
        }

        public void Sdk(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Sdk, format, args);
        }

        public void Message(string format, params object[] args)
        {
            Log(DiagnosticMessage.MessageType.Message, format, args);
        }
    }
}
