using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// Tests share ports, the data store and the library's shared instance, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Support
{
    public static readonly string Root = FindRoot();
    public static readonly string Temp = Directory.CreateTempSubdirectory("janus-tests").FullName;

    [ModuleInitializer]
    internal static void Init()
    {
        // The Crestron stand-in keeps its data store here instead of beside the test binaries.
        Environment.SetEnvironmentVariable("CRESTRON_NVRAM", Path.Combine(Temp, "NVRAM"));
    }

    /// <summary>Polls until the condition holds or the time runs out; returns the condition.</summary>
    public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > milliseconds) return false;
            Thread.Sleep(50);
        }
        return true;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Integration.slnx"))) dir = dir.Parent;
        return dir.FullName;
    }
}

/// <summary>
/// Runs the cloud stand-in on 127.0.0.1:443 over a copy of the sample homes that a test may edit.
/// stubs/Cloud/setup.sh must have run (the README's test command runs it).
/// </summary>
public sealed class CloudFixture : IDisposable
{
    public readonly string HomesFile = Path.Combine(Support.Temp, "homes.json");
    readonly Process _process;

    public CloudFixture()
    {
        File.Copy(Path.Combine(Support.Root, "stubs/Cloud/homes.json"), HomesFile, true);
        string dll = Directory.GetFiles(Path.Combine(Support.Root, "stubs/Cloud/bin"), "Cloud.dll", SearchOption.AllDirectories).First();
        var start = new ProcessStartInfo("dotnet", new[] { dll, HomesFile }) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["CLOUD_TOKEN_LIFETIME"] = "3600";
        _process = Process.Start(start);
        bool listening = false;
        _process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("Now listening on")) listening = true; };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Assert.True(Support.WaitFor(() => listening || _process.HasExited, 20000) && listening, "cloud stand-in did not start (is another one on port 443?)");
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

[CollectionDefinition("Cloud")]
public class CloudCollection : ICollectionFixture<CloudFixture> { }
