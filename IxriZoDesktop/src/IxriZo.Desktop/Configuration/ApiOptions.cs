namespace IxriZo.Desktop.Configuration;

/// <summary>The "Api" section of appsettings.json: where the IxriZo portal server answers.</summary>
public class ApiOptions
{
    /// <summary>
    /// Empty unless the Api section sets it; there is no other default.
    /// </summary>
    public string BaseUrl { get; set; } = "";
}
