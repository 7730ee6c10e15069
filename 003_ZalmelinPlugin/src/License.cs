/*
 * JSON targets for the server's license list; count stays text until parsed.
 */
using System.Collections.Generic;

public class License
{
    public string type { get; set; }
    public string count { get; set; }
}

public class LicenseResponse
{
    public List<License> licenses { get; set; }
}
