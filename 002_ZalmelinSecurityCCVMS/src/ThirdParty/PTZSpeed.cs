/*
 * Holds pan, tilt and zoom values as one mutable object with value equality, so a newly computed
 * speed can be compared with the last one sent; the direction helpers compare signs rather than
 * magnitudes.
 */
namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// Pan, tilt and zoom speed of a camera.
    /// </summary>
    public sealed class PTZSpeed
    {
        /// <summary>Pan speed.</summary>
        public int Pan { get; internal set; }
        /// <summary>Tilt speed.</summary>
        public int Tilt { get; internal set; }
        /// <summary>Zoom speed.</summary>
        public int Zoom { get; internal set; }

        public PTZSpeed()
        {
            Pan = 0;
            Tilt = 0;
            Zoom = 0;
        }

        public PTZSpeed(int speed)
        {
            Pan = speed;
            Tilt = speed;
            Zoom = speed;
        }

        /// <summary>
        /// Copies each field, so later changes to the source do not affect the copy; a null
        /// argument throws.
        /// </summary>
        public PTZSpeed(PTZSpeed speed)
        {
            Pan = speed.Pan;
            Tilt = speed.Tilt;
            Zoom = speed.Zoom;
        }

        public PTZSpeed(int pan, int tilt)
        {
            Pan = pan;
            Tilt = tilt;
            Zoom = 0;
        }

        public PTZSpeed(int pan, int tilt, int zoom)
        {
            Pan = pan;
            Tilt = tilt;
            Zoom = zoom;
        }

        public override bool Equals(object obj)
        {
            PTZSpeed other = obj as PTZSpeed;
            if (other == null)
            {
                return false;
            }
            return Pan == other.Pan && Tilt == other.Tilt && Zoom == other.Zoom;
        }

        /// <summary>
        /// True if pan or tilt differs from the given speed.
        /// </summary>
        public bool ComparePanTiltTo(PTZSpeed panTilt)
        {
            return panTilt.Pan != Pan || panTilt.Tilt != Tilt;
        }

        /// <summary>
        /// True if zoom differs from the given speed.
        /// </summary>
        public bool CompareZoomTo(PTZSpeed speed)
        {
            return Zoom != speed.Zoom;
        }

        public override int GetHashCode()
        {
            // XOR of the three values keeps the hash consistent with Equals; reordered values
            // collide, e.g. (1,2,0) and (2,1,0) both hash to 3.
            return Pan.GetHashCode() ^ Tilt.GetHashCode() ^ Zoom.GetHashCode();
        }

        public bool HasSamePanDirectionTo(PTZSpeed speed)
        {
            if (Pan == 0 && speed.Pan == 0)
            {
                return true;
            }
            // A positive product means both have the same sign: pans 3 and 5 give 15, so true; 3
            // and -5 give -15, so false; one zero and one nonzero give 0, so false.
            return speed.Pan * Pan > 0;
        }

        public bool HasSameTiltDirectionTo(PTZSpeed speed)
        {
            if (Tilt == 0 && speed.Tilt == 0)
            {
                return true;
            }
            // Same sign rule as for pan, applied to tilt.
            return speed.Tilt * Tilt > 0;
        }

        public override string ToString()
        {
            return string.Format("PTZSpeed({0}, {1}, {2})", Pan, Tilt, Zoom);
        }
    }
}
