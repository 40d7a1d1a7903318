using System.Runtime.InteropServices;

namespace StageMonitor.Services;

/// <summary>
/// Discovers the NDI sources on the network through the NDI runtime's finder, on one background
/// thread. Each new list is posted to the UI thread that called RefreshDiscovery, where Sources
/// changes and SourcesChanged is raised. Without the NDI runtime the list stays empty.
/// </summary>
public static class NdiService
{
    private const string NdiLibrary = "Processing.NDI.Lib.x64";
    private const uint WaitMilliseconds = 1000;

    private static readonly object StartLock = new();
    private static Thread? _thread;
    private static volatile bool _restart;
    private static volatile SynchronizationContext? _uiContext;
    private static volatile IReadOnlyList<string> _sources = Array.Empty<string>();

    /// <summary>The names that discovery lists now; the last list stays until the finder reports a new one.</summary>
    public static IReadOnlyList<string> Sources => _sources;

    /// <summary>Raised on the UI thread with each new list.</summary>
    public static event Action<IReadOnlyList<string>>? SourcesChanged;

    /// <summary>
    /// The first call starts discovery. A later call does nothing unless forceRestart is true, which
    /// makes the discovery thread replace its finder with a new one.
    /// </summary>
    public static void RefreshDiscovery(bool forceRestart)
    {
        lock (StartLock)
        {
            if (_thread != null && !forceRestart) return;
            _uiContext = SynchronizationContext.Current;
            if (_thread != null)
            {
                _restart = true;
                return;
            }
            _thread = new Thread(Discover) { IsBackground = true, Name = "NDI discovery" };
            _thread.Start();
        }
    }

    private static void Discover()
    {
        try
        {
            if (!NDIlib_initialize()) return;
        }
        catch (DllNotFoundException)
        {
            return;
        }

        while (true)
        {
            _restart = false;
            IntPtr finder = NDIlib_find_create_v2(IntPtr.Zero);
            if (finder == IntPtr.Zero) return;
            while (!_restart)
            {
                if (NDIlib_find_wait_for_sources(finder, WaitMilliseconds))
                    Publish(CurrentSources(finder));
            }
            NDIlib_find_destroy(finder);
        }
    }

    private static IReadOnlyList<string> CurrentSources(IntPtr finder)
    {
        IntPtr array = NDIlib_find_get_current_sources(finder, out uint count);
        var names = new string[count];
        // Each NDIlib_source_t holds two pointers: the source's name, then its address.
        for (int i = 0; i < count; i++)
            names[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(array, i * 2 * IntPtr.Size)) ?? "";
        return names;
    }

    private static void Publish(IReadOnlyList<string> sources)
    {
        void Raise(object? _)
        {
            _sources = sources;
            SourcesChanged?.Invoke(sources);
        }

        var context = _uiContext;
        if (context != null) context.Post(Raise, null);
        else Raise(null);
    }

    [DllImport(NdiLibrary)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool NDIlib_initialize();

    /// <summary>Null settings ask for the finder's defaults.</summary>
    [DllImport(NdiLibrary)]
    private static extern IntPtr NDIlib_find_create_v2(IntPtr settings);

    /// <summary>True when the list of sources has changed within the timeout.</summary>
    [DllImport(NdiLibrary)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool NDIlib_find_wait_for_sources(IntPtr finder, uint timeoutMilliseconds);

    [DllImport(NdiLibrary)]
    private static extern IntPtr NDIlib_find_get_current_sources(IntPtr finder, out uint count);

    [DllImport(NdiLibrary)]
    private static extern void NDIlib_find_destroy(IntPtr finder);
}
