/// <summary>
/// Server site details from JSON, shown as site name and version in About.
/// </summary>
public class SiteDetails
{
    public string site_id { get; set; }
    public string site_name { get; set; }
    public string version { get; set; }
    public string time { get; set; }
    public string server_version { get; set; }
}
