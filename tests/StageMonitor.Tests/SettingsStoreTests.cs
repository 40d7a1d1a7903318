/*
 * Checks that settings saved to a JSON file come back unchanged at the next load, including the
 * channel list in order, and that loading where no file exists gives empty-string defaults and no
 * channels.
 */
using StageMonitor.Models;
using StageMonitor.Services;

namespace StageMonitor.Tests;

public class SettingsStoreTests
{
    /// <summary>
    /// Each test gets its own random directory under the temp folder, so runs never share a file;
    /// the directory is not created here.
    /// </summary>
    private static string NewPath() =>
        Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "StageMonitor", "settings.json");

    [Fact]
    public void What_is_saved_comes_back_at_the_next_load()
    {
        var path = NewPath();
        var saved = new AppSettings { ScriptPath = @"C:\Scripts\show.pdf" };
        saved.NdiFeed.SourceName = "STAGE (Camera 1)";
        saved.Soundboard.IpAddress = "mixer.local";
        saved.Soundboard.Channels.Add(new SoundboardChannel { ChannelId = "ch/01", Name = "Lead vocal", Active = true });
        saved.Soundboard.Channels.Add(new SoundboardChannel { ChannelId = "ch/02", Name = "Pastor", Active = false });

        SettingsStore.Save(saved, path);
        var loaded = SettingsStore.Load(path);

        Assert.Equal(saved.ScriptPath, loaded.ScriptPath);
        Assert.Equal(saved.NdiFeed.SourceName, loaded.NdiFeed.SourceName);
        Assert.Equal(saved.Soundboard.IpAddress, loaded.Soundboard.IpAddress);
        // Channels are compared as ordered tuples, so a reordered, dropped or altered channel
        // fails.
        Assert.Equal(
            new[] { ("ch/01", "Lead vocal", true), ("ch/02", "Pastor", false) },
            loaded.Soundboard.Channels.Select(c => (c.ChannelId, c.Name, c.Active)));
    }

    [Fact]
    public void A_missing_file_gives_the_defaults_with_no_channels()
    {
        // This path points into a directory that does not exist, so there is no file to read.
        var loaded = SettingsStore.Load(NewPath());

        Assert.Equal("", loaded.ScriptPath);
        Assert.Equal("", loaded.NdiFeed.SourceName);
        Assert.Equal("", loaded.Soundboard.IpAddress);
        Assert.Empty(loaded.Soundboard.Channels);
    }
}
