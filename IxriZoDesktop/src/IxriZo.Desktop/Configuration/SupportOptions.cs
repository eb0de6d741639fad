namespace IxriZo.Desktop.Configuration;

/// <summary>The "Support" section of appsettings.json. Nothing reads it yet.</summary>
public class SupportOptions
{
}
