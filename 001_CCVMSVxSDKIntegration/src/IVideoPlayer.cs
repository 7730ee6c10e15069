using System;
using System.Windows.Forms;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// Speeds are in 1/120ths of normal rate, so 120 plays at normal speed, 60 at half and 240 at
    /// double. Being IDisposable, a player is owned by whoever creates it and must be disposed by
    /// that owner.
    /// </summary>
    public interface IVideoPlayer : IDisposable
    {
        /// <summary>
        /// The pane that the player is rendering to.
        /// </summary>
        Panel VideoPane { get; }

        /// <summary>
        /// Time stamp of the most recent frame.
        /// </summary>
        DateTime TimeStamp { get; }

        /// <summary>
        /// Start playing video content.
        /// </summary>
        /// <param name="speed">Play speed in 120ths</param>
        void Play(int speed);

        /// <summary>
        /// Stop playing, close the video content and release resources.
        /// </summary>
        void Stop();

        /// <summary>
        /// Move to the specified time.
        /// </summary>
        /// <param name="timeUtc">Time-date to move to.</param>
        /// <param name="speed">Play speed in 1/120th.</param>
        void Seek(DateTime timeUtc, int speed);

        /// <summary>
        /// Pause playback of any video.
        /// </summary>
        void Pause();

        /// <summary>
        /// Get the URL of the snapshot at a specific time.
        /// </summary>
        /// <param name="time">The desired time.</param>
        /// <returns>The downloadable snapshot URL.</returns>
        string GetSnapshotUrl(DateTime time);

    }
}
