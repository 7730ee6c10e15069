/*
 * Plugin entry class, exposed to COM under a fixed GUID. It gives the base viewer an SDKProcessor
 * that creates cameras, and limits playback speeds to pause and forward. It adds an About toolbar
 * button and hides toolbar items the cameras do not serve. The constructor appends the assembly's
 * folder to the process PATH and loads the button icon from that folder.
 */
using System;
using System.IO;
using System.Timers;
using Newtonsoft.Json;
using Zalmelin.Security.CCVMS.ThirdParty;
using Zalmelin.Security.CCVMS.Core;

namespace ZalmelinPlugin
{
    [System.Runtime.InteropServices.Guid("6CE0CE7B-E131-4F12-873E-89624DE5E42A")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class JalsavexZalmelinPlugin : VMSViewerBase
    {
        private static readonly VmsPlaySpeed[] _supportedPlaySpeeds = new[] { VmsPlaySpeed.Pause, VmsPlaySpeed.Forward };

        private CustomActionButton d_about_button;

        public JalsavexZalmelinPlugin() : base(new SDKProcessor(), _supportedPlaySpeeds, LicensingInfo.ThirdPartyInfo)
        {
            // The running assembly's folder, taken from its code base URI; it is used for both the
            // icon file and PATH.
            String imagePath = new FileInfo(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath).Directory.FullName;

            String path = System.Environment.GetEnvironmentVariable("PATH");
            // Any later load that searches PATH will also look in the assembly's folder.
            System.Environment.SetEnvironmentVariable("PATH", path + ";" + imagePath);

            // The "About" action name is the one SDKCamera.DoCustomAction handles.
            d_about_button = new CustomActionButton(this, "About", new object[] { (int)Iris.OpenStart }, System.Drawing.Image.FromFile(Path.Combine(imagePath, "information.png")), "About Jalsavex Zalmelin Plugin");
            this.AddCustomActionButton(d_about_button);
        }

        protected override string LoggerFileName => "jalsavex_log.txt";
        protected override string SettingsFileName => "jalsavex_settings.txt";

        protected override bool IsButtonEnabled(VmsToolbarItemId id)
        {
            if (id == d_about_button.ToolbarItemID)
                return true;

            return base.IsButtonEnabled(id);
        }

        protected override bool IsButtonVisible(VmsToolbarItemId id)
        {
            // Hidden items are checked first, so they stay hidden whatever the base class would
            // say.
            if ((id == VmsToolbarItemId.Zoom) ||
                (id == VmsToolbarItemId.Ptz) ||
                (id == VmsToolbarItemId.DateTimeControl) ||
                (id == VmsToolbarItemId.StepControls) ||
                (id == VmsToolbarItemId.PlaySpeed)
            )
                return false;

            if (id == d_about_button.ToolbarItemID)
                return true;

            return base.IsButtonVisible(id);
        }
    }
}
