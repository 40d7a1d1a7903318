using System.Collections.Concurrent;
using StageMonitor.Services;

namespace StageMonitor.Tests;

/// <summary>
/// Runs discovery on the NDI runtime's stand-in (stubs/ndi), whose network is ndi-sources.txt in
/// the working directory. The test thread plays the UI thread: it runs what discovery posts.
/// </summary>
public class NdiServiceTests
{
    private sealed class UiThreadContext : SynchronizationContext
    {
        public readonly BlockingCollection<(SendOrPostCallback, object?)> Posted = new();

        public override void Post(SendOrPostCallback callback, object? state) => Posted.Add((callback, state));
    }

    private readonly UiThreadContext _ui = new();
    private readonly List<IReadOnlyList<string>> _pushed = new();

    /// <summary>Runs the next callback that discovery posts and returns the list it raised.</summary>
    private IReadOnlyList<string> NextPush()
    {
        Assert.True(_ui.Posted.TryTake(out var posted, TimeSpan.FromSeconds(10)), "discovery posted no list");
        posted.Item1(posted.Item2);
        return _pushed[^1];
    }

    [Fact]
    public void Discovery_lists_the_network_pushes_changes_and_goes_on_after_a_restart()
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(_ui);
        NdiService.SourcesChanged += _pushed.Add;
        try
        {
            File.WriteAllLines("ndi-sources.txt", ["STAGE (Camera 1)", "STAGE (Slides)"]);
            NdiService.RefreshDiscovery(forceRestart: false);
            Assert.Equal(["STAGE (Camera 1)", "STAGE (Slides)"], NextPush());
            Assert.Equal(["STAGE (Camera 1)", "STAGE (Slides)"], NdiService.Sources);

            File.WriteAllLines("ndi-sources.txt", ["STAGE (Slides)", "FOH (Wide)"]);
            Assert.Equal(["STAGE (Slides)", "FOH (Wide)"], NextPush());

            // The new finder reports the unchanged network again; until then the last list stays.
            NdiService.RefreshDiscovery(forceRestart: true);
            Assert.Equal(["STAGE (Slides)", "FOH (Wide)"], NdiService.Sources);
            Assert.Equal(["STAGE (Slides)", "FOH (Wide)"], NextPush());

            File.WriteAllLines("ndi-sources.txt", ["FOH (Wide)"]);
            Assert.Equal(["FOH (Wide)"], NextPush());
            Assert.Equal(["FOH (Wide)"], NdiService.Sources);
        }
        finally
        {
            NdiService.SourcesChanged -= _pushed.Add;
            SynchronizationContext.SetSynchronizationContext(previous);
            File.Delete("ndi-sources.txt");
        }
    }
}
