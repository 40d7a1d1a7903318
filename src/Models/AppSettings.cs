namespace StageMonitor.Models;

/// <summary>
/// Everything the program keeps between runs. App.Current.Settings holds the loaded copy, the
/// settings screens edit it, and App.Current.SaveSettings writes it through SettingsStore.
/// </summary>
public class AppSettings
{
    /// <summary>The PDF script that the monitor's viewer loads.</summary>
    public string ScriptPath { get; set; } = "";

    public NdiFeedSettings NdiFeed { get; set; } = new();

    public SoundboardSettings Soundboard { get; set; } = new();
}

public class NdiFeedSettings
{
    /// <summary>The NDI source shown on the main monitor; empty for none.</summary>
    public string SourceName { get; set; } = "";
}

public class SoundboardSettings
{
    public string IpAddress { get; set; } = "";

    /// <summary>Starts empty; the Soundboard screen seeds ch/01 to ch/32 into an empty list.</summary>
    public List<SoundboardChannel> Channels { get; set; } = new();
}
