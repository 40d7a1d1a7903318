namespace StageMonitor.Models;

/// <summary>One mixing desk channel: its id on the desk (such as "ch/07"), its label and whether it is shown.</summary>
public class SoundboardChannel
{
    public string ChannelId { get; set; } = "";

    public string Name { get; set; } = "";

    public bool Active { get; set; }
}
