namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Pan and tilt speeds, each from -100 to 100.
    /// </summary>
    public class PanTilt
    {
        public double Pan { get; set; }
        public double Tilt { get; set; }
    }
}
