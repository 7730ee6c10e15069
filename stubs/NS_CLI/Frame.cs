// Stand-in for NS_CLI.Frame of the native RTSP client library: one decoded picture and the
// recorder time it was taken at.
using System;
using System.Drawing;

namespace NS_CLI
{
    public class Frame
    {
        public Frame(Image image, DateTime time)
        {
            this.image = image;
            this.time = time;
        }

        /// <summary>
        /// The picture; whoever takes the frame from the streamer owns it and disposes it.
        /// </summary>
        public Image image { get; private set; }

        /// <summary>
        /// Recorder local time of the picture.
        /// </summary>
        public DateTime time { get; private set; }
    }
}
