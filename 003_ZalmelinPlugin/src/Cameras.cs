/*
 * Data classes filled by JSON deserialization of the server's camera list. A response holds
 * cameras, and each camera has an optional PTZ block, live feeds and review tracks.
 */
using System.Collections.Generic;

public class CameraResponse
{
    public List<Camera> cameras { get; set; }
}

public class Camera
{
    /// <summary>
    /// Matched against the first colon-separated part of the session's camera id.
    /// </summary>
    public string id { get; set; }
    public string name { get; set; }
    public string audio_access { get; set; }
    public string server_internal_ip { get; set; }
    public string server_camera_id { get; set; }
    public string user_assigned_id { get; set; }

    public Ptz ptz { get; set; }
    public List<LiveFeed> live_feeds { get; set; }
    public List<ReviewTrack> review_tracks { get; set; }
}

public class LiveFeed
{
    public string uri { get; set; }
    public string description { get; set; }
    public string resolution { get; set; }
    public string format { get; set; }
}

public class ReviewTrack
{
    public string uri { get; set; }
    public string description { get; set; }
}

public class Ptz
{
    public string basic_access { get; set; }
    public string set_preset_access { get; set; }
    public int num_patterns { get; set; }
    public int num_presets { get; set; }
    public List<PtzPreset> named_presets { get; set; }
}

public class PtzPreset
{
    public string name { get; set; }
    /// <summary>
    /// Preset numbers are 1-based; listing ignores ids outside 1..num_presets.
    /// </summary>
    public uint id { get; set; }
}
