// Stand-in for the VMS vendor's SDK (VxSdkNet): a data source's PTZ head with the presets and
// patterns the system file gives it. It keeps what the head is doing: moving at a speed,
// resting at a preset, or running a pattern.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VxSdkNet
{
    public class PtzController
    {
        public enum ZoomDirections { Zoom_In, Zoom_Out, Zoom_Stop }

        private readonly object _lock = new object();

        internal PtzController(XElement element)
        {
            Presets = element.Elements("Preset").Select(e => new Preset((string)e.Attribute("name"))).ToList();
            Patterns = element.Elements("Pattern").Select(e => new Pattern((string)e.Attribute("name"))).ToList();
            ZoomDirection = ZoomDirections.Zoom_Stop;
        }

        public List<Preset> Presets { get; }

        public List<Pattern> Patterns { get; }

        /// <summary>Current pan speed: positive pans right.</summary>
        public int PanSpeed { get; private set; }

        /// <summary>Current tilt speed: positive tilts up.</summary>
        public int TiltSpeed { get; private set; }

        public ZoomDirections ZoomDirection { get; private set; }

        /// <summary>The preset the head rests at, until it moves again.</summary>
        public Preset CurrentPreset { get; private set; }

        /// <summary>The pattern the head runs, until it is moved or sent to a preset.</summary>
        public Pattern RunningPattern { get; private set; }

        /// <summary>Moves at the speeds until the next move; all zero and Zoom_Stop stops.</summary>
        public void ContinuousMove(int panSpeed, int tiltSpeed, ZoomDirections zoom)
        {
            lock (_lock)
            {
                PanSpeed = panSpeed;
                TiltSpeed = tiltSpeed;
                ZoomDirection = zoom;
                RunningPattern = null;
                CurrentPreset = null;
            }
        }

        public void TriggerPreset(Preset preset)
        {
            lock (_lock)
            {
                if (!Presets.Contains(preset))
                {
                    throw new ArgumentException("Not a preset of this PTZ head.");
                }
                StopMoving();
                RunningPattern = null;
                CurrentPreset = preset;
            }
        }

        public void TriggerPattern(Pattern pattern)
        {
            lock (_lock)
            {
                if (!Patterns.Contains(pattern))
                {
                    throw new ArgumentException("Not a pattern of this PTZ head.");
                }
                StopMoving();
                CurrentPreset = null;
                RunningPattern = pattern;
            }
        }

        private void StopMoving()
        {
            PanSpeed = 0;
            TiltSpeed = 0;
            ZoomDirection = ZoomDirections.Zoom_Stop;
        }
    }

    public class Preset
    {
        internal Preset(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Pattern
    {
        internal Pattern(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
