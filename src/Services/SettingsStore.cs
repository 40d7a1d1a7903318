using System.IO;
using System.Text.Json;
using StageMonitor.Models;

namespace StageMonitor.Services;

/// <summary>
/// Loads and saves the settings as JSON. It uses no WPF type, so App and the tests share it.
/// </summary>
public static class SettingsStore
{
    /// <summary>StageMonitor/settings.json under the user's application data folder.</summary>
    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StageMonitor", "settings.json");

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>A missing file gives the defaults.</summary>
    public static AppSettings Load(string path) =>
        File.Exists(path)
            ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), Options) ?? new AppSettings()
            : new AppSettings();

    /// <summary>Makes the folder when it is missing and replaces the file.</summary>
    public static void Save(AppSettings settings, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(settings, Options));
    }
}
