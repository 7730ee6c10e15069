/*
 * Creates shared Font objects once, as static fields, so callers reuse the same Segoe UI and
 * Microsoft Sans Serif instances.
 */
using System.Drawing;

namespace Zalmelin.Security.CCVMS.Core
{
    internal static class VMSFonts
    {
        /// <summary>
        /// Sizes are in points, the default unit when no GraphicsUnit is given.
        /// </summary>
        public static Font Segoe_10_Regular = new Font("Segoe UI", 10F, FontStyle.Regular);
        public static Font Segoe_12_Bold = new Font("Segoe UI", 12F, FontStyle.Bold);
        public static Font Segoe_9_Regular = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public static Font SansSerif_12_Regular = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
    }
}
