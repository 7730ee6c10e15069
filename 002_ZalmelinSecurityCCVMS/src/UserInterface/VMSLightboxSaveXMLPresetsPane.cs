using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;

using System.Linq;

using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Lightbox pane for PTZ presets.
    /// </summary>
    internal partial class VMSLightboxSaveXMLPresetsPane : LightboxPaneBase
    {
        public override string TitleText
        {
            get { return "Adjust PTZ Presets"; }
        }

        public override System.Drawing.Size RequestedSize
        {
            get { return new System.Drawing.Size(345, 207); }
        }

        public override Control DefaultFocusedControl
        {
            get { return setPresetsControl; }
        }

        /// <summary>
        /// The camera's current configuration XML.
        /// </summary>
        public string CameraConfiguration { get; set; }

        // Map preset name to preset data.
        Dictionary<string, string> _presetPositions = new Dictionary<string, string>();

        const string ROOT_XML_ELEMENT = "Conf";
        const string PRESET_XML_ELEMENT = "Preset";
        const string PRESET_NAME_XML_ATTR = "Name";
        const string PRESET_DATA_XML_ATTR = "Data";

        XmlDocument _xmlConfig;
        VMSDelegates.SaveXMLConfig _saveXMLDel;

        VMSDelegates.AdjustPTZPreset _adjustPresetDel;
        string _presetsXMLElement;      // Defines the XML element under the root element.

        /// <summary>
        /// Pane that allows user to select a preset and when selected goes to that preset.
        /// </summary>
        VMSLightboxPresetsPane _gotoPresetPane;

        /// <summary>
        /// Handlers are attached before the configuration is loaded. Loading fills the goto pane,
        /// which is then switched to send preset data instead of names.
        /// </summary>
        public VMSLightboxSaveXMLPresetsPane(string cameraConfiguration,
            string integrationName, VMSDelegates.SaveXMLConfig saveXMLDel,
            VMSDelegates.AdjustPTZPreset adjustPresetDel, VMSLightboxPresetsPane gotoPresetPane)
        {
            InitializeComponent();

            _saveXMLDel = saveXMLDel;
            _adjustPresetDel = adjustPresetDel;
            // The presets element is named per integration, for example "Dome" gives
            // "DomePresets"; characters not allowed in a name are encoded.
            _presetsXMLElement = XmlConvert.EncodeLocalName(integrationName + "Presets");

            _gotoPresetPane = gotoPresetPane;

            setPresetsControl.OnPresetAdded += setPresetsControl_OnPresetAdded;
            setPresetsControl.OnPresetRemoved += setPresetsControl_OnPresetRemoved;
            setPresetsControl.OnPresetReplaced += setPresetsControl_OnPresetReplaced;
            setPresetsControl.OnPresetSetPosition += setPresetsControl_OnPresetSetPosition;

            // Malformed XML throws InvalidCameraXMLException. A null or empty configuration gives
            // an empty document and no presets.
            UpdateConfiguration(cameraConfiguration);

            gotoPresetPane.PresetTransmitType = VMSPresetTransmitType.Value;
        }

        /// <summary>
        /// Updates internal representation of the camera configuration and reloads the presets.
        /// </summary>
        /// <param name="cameraConfiguration"></param>
        public void UpdateConfiguration(string cameraConfiguration)
        {
            CameraConfiguration = cameraConfiguration;
            LoadPresetsFromXML(CameraConfiguration);
        }

        /// <summary>
        /// Sets preset to current camera position (pan, tilt, zoom).
        /// </summary>
        void setPresetsControl_OnPresetSetPosition(object sender, VMSSetPresetsControl.PresetSetPositionEventArgs e)
        {
            string newPresetConfig = null;
            // The delegate returns the new preset data through the out parameter. Data is stored
            // only on Succeeded with a non-null value.
            ActionResult result = _adjustPresetDel(AdjustPTZAction.SetToCurrentLocation, e.Name, out newPresetConfig);

            if (result == ActionResult.Succeeded && newPresetConfig != null)
            {
                _presetPositions[e.Name] = newPresetConfig;
                SaveConfigChanges();
                setPresetsControl.FlashSuccessMessage("Preset updated successfully");
            }
            else
                setPresetsControl.FlashErrorMessage("Preset failed to update");
        }

        void setPresetsControl_OnPresetReplaced(object sender, VMSSetPresetsControl.PresetReplacedEventArgs e)
        {
            // No need to set position for new name, since it replaces the old name in the list.
            _presetPositions[e.NewName] = _presetPositions[e.OldName];
            _presetPositions.Remove(e.OldName);

            SaveConfigChanges();
        }

        void setPresetsControl_OnPresetRemoved(object sender, VMSSetPresetsControl.PresetRemovedEventArgs e)
        {
            _presetPositions.Remove(e.Name);

            SaveConfigChanges();
        }

        void setPresetsControl_OnPresetAdded(object sender, VMSSetPresetsControl.PresetAddedEventArgs e)
        {
            // A new preset starts with empty data until a position is set for it.
            _presetPositions[e.Name] = "";

            SaveConfigChanges();
        }

        void LoadPresetsFromXML(string xmlString)
        {
            _xmlConfig = new XmlDocument();

            if (!String.IsNullOrEmpty(xmlString))
            {
                try
                {
                    _xmlConfig.LoadXml(xmlString);
                }
                catch
                {
                    throw new InvalidCameraXMLException();
                }
            }

            _presetPositions.Clear();

            // GetElementsByTagName matches Preset elements anywhere in the document. A repeated
            // name keeps the last data, and an element missing either attribute is skipped.
            XmlNodeList xmlPresetNodes = _xmlConfig.GetElementsByTagName(PRESET_XML_ELEMENT);
            for (int index = 0; index < xmlPresetNodes.Count; index++)
            {
                XmlAttribute presetNameAttr = xmlPresetNodes[index].Attributes[PRESET_NAME_XML_ATTR];
                XmlAttribute presetDataAttr = xmlPresetNodes[index].Attributes[PRESET_DATA_XML_ATTR];

                if (presetNameAttr != null && presetDataAttr != null)
                    _presetPositions[presetNameAttr.Value] = presetDataAttr.Value;
            }


            // The control's order comes from the dictionary's key order. Saving later writes
            // presets in the control's order.
            setPresetsControl.Items = _presetPositions.Keys.ToArray();

            // The goto pane shares this dictionary, so its lookups see later edits. Its list only
            // changes when the property is assigned again.
            _gotoPresetPane.PTZPresets = _presetPositions;
        }

        void SaveConfigChanges()
        {
            // Saving is queued to the UI thread, after the edit that asked for it. Saves then run
            // one at a time and read and rebuild the controls on their own thread.
            setPresetsControl.BeginInvoke(new MethodInvoker(SaveConfigChangesAsync));
        }

        /// <summary>
        /// Sets the changes made to presets to XML and then sends it to the client 
        /// to save to the host.
        /// </summary>
        void SaveConfigChangesAsync()
        {
            // The root element is created if the document has none, for example after an empty
            // configuration.
            XmlElement xmlConfigTag = _xmlConfig[ROOT_XML_ELEMENT];
            if (xmlConfigTag == null)
                xmlConfigTag = _xmlConfig.CreateElement(ROOT_XML_ELEMENT);

            // The list is live, so it is walked from the end and a removal skips no node.
            XmlNodeList xmlPresetNodes = xmlConfigTag.ChildNodes;
            for (int index = xmlPresetNodes.Count - 1; index >= 0; index--)
            {
                if (xmlPresetNodes[index].Name == _presetsXMLElement)
                    xmlConfigTag.RemoveChild(xmlPresetNodes[index]);
            }

            // Now we're done with this, create new one.
            XmlElement xmlPresets = _xmlConfig.CreateElement(_presetsXMLElement);
            xmlConfigTag.AppendChild(xmlPresets);

            // Sort from the UI control.

            var presets = setPresetsControl.Items;

            // Each name in the control must be a key in _presetPositions, or the indexer throws.
            foreach (var preset in presets)
            {
                XmlElement xmlPreset = _xmlConfig.CreateElement(PRESET_XML_ELEMENT);
                xmlPreset.SetAttribute(PRESET_NAME_XML_ATTR, preset);
                xmlPreset.SetAttribute(PRESET_DATA_XML_ATTR, _presetPositions[preset]);

                xmlPresets.AppendChild(xmlPreset);
            }

            // AppendChild moves a node that is already in the document, so an existing root stays
            // the document element. A newly created root becomes the document element.
            _xmlConfig.AppendChild(xmlConfigTag);

            try
            {
                // CameraConfiguration is updated only after the save delegate returns.
                _saveXMLDel(_xmlConfig.OuterXml);
                CameraConfiguration = _xmlConfig.OuterXml;

                // Reassigning the dictionary rebuilds the goto pane's sorted list.
                _gotoPresetPane.PTZPresets = _presetPositions;

                setPresetsControl.Invoke(new MethodInvoker(() => setPresetsControl.FlashSuccessMessage("Presets updated successfully")));
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                setPresetsControl.Invoke(new MethodInvoker(() => setPresetsControl.FlashErrorMessage(ex.Message)));
                // After a fault, a communication error or a timeout, the last configuration known
                // to be saved is reloaded, which discards the unsaved edits.
                LoadPresetsFromXML(CameraConfiguration);
            }
        }
    }
}
