/*
 * Gives typed access to the embedded resources. A ResourceManager is created on first use, and
 * bitmaps are looked up by name for the Culture property; a null Culture leaves the choice to the
 * ResourceManager's own lookup.
 */
namespace Zalmelin.Security.CCVMS.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Properties/Resources.resx (embedded as
    /// Zalmelin.Security.CCVMS.Properties.Resources.resources).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Creation is not locked, so concurrent first calls may each build a manager;
                // whichever is stored last is the one kept.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Zalmelin.Security.CCVMS.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// A missing resource yields null. A resource that exists but is not a Bitmap throws
        /// InvalidCastException.
        /// </summary>
        internal static Bitmap DeleteIcon { get { return (Bitmap)ResourceManager.GetObject("DeleteIcon", Culture); } }

        internal static Bitmap NewIcon { get { return (Bitmap)ResourceManager.GetObject("NewIcon", Culture); } }

        internal static Bitmap SetLocationIcon { get { return (Bitmap)ResourceManager.GetObject("SetLocationIcon", Culture); } }
    }
}
