/*
 * Tests the Debug logger's console command, which sets the level for every logger or for loggers
 * matching a name, and its exception logging. They also test that DataStore values persist across
 * instances that share a store name. Capture collects console output, and level changes are undone
 * in a finally block because the levels outlive the test.
 */
using System;
using System.IO;
using Janus.Persist;
using Xunit;
using Debug = Janus.Debug.Debug;

public class DebugTests
{
    /// <summary>
    /// Swaps Console.Out for a StringWriter while the action runs and restores the previous writer
    /// even if the action throws, so later output goes to the real console again.
    /// </summary>
    static string Capture(Action action)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); } finally { Console.SetOut(old); }
        return writer.ToString();
    }

    [Fact]
    public void ConsoleCommandSetsTheLevelGloballyAndByName()
    {
        var log = new Debug("Tests.Sample.Logger");
        try
        {
            Assert.StartsWith("debug level: e", Debug.ConsoleCommand(new[] { "debug", "e" }));
            // With the global level at e, the warning is dropped and the error is printed with an
            // "[E]" prefix and the logger's full name.
            string quiet = Capture(() => { log.w("hidden"); log.e("shown"); });
            Assert.DoesNotContain("hidden", quiet);
            Assert.Contains("[E] Tests.Sample.Logger: shown", quiet);

            // A level given with a name applies to this logger but not to Tests.Other, which stays
            // at the global e level and so drops its d line.
            Assert.Contains("Sample.Logger: v", Debug.ConsoleCommand(new[] { "debug", "v", "Sample.Logger" }));
            Assert.Contains("[V] Tests.Sample.Logger: detail", Capture(() => log.v("detail")));
            Assert.DoesNotContain("other", Capture(() => new Debug("Tests.Other").d("other")));

            // A level word the command does not know returns the usage text instead of changing
            // anything.
            Assert.StartsWith("Usage", Debug.ConsoleCommand(new[] { "debug", "loud" }));
        }
        finally
        {
            // Levels are global state shared with other tests, so the named level is set back to w
            // and then the global level is too.
            Debug.ConsoleCommand(new[] { "debug", "w", "Sample.Logger" });
            Debug.ConsoleCommand(new[] { "debug", "w" });
        }
    }

    [Fact]
    public void LogExceptionWritesTheExceptionAtErrorLevel()
    {
        // The exception is logged at error level under the name "Exception", followed by its type
        // and message.
        string output = Capture(() => Debug.LogException(new InvalidOperationException("boom")));
        Assert.Contains("[E] Exception: System.InvalidOperationException: boom", output);
    }
}

public class DataStoreTests
{
    [Fact]
    public void ValuesSurviveANewStoreAndCanBeDeleted()
    {
        // A second DataStore built with the same name reads what the first wrote, which shows the
        // values are not held per instance.
        var first = new DataStore("TestStore");
        first.SetString("name", "kitchen");
        first.SetInt("count", 7);

        var second = new DataStore("TestStore");
        Assert.True(second.GetString("name", out string name));
        Assert.Equal("kitchen", name);
        Assert.True(second.GetInt("count", out int count));
        Assert.Equal(7, count);
        // A store with a different name does not see the value.
        Assert.False(new DataStore("OtherStore").GetString("name", out _));

        second.DeleteValue("name");
        // After DeleteValue, even a new instance reports the key as missing and sets the out value
        // to null.
        Assert.False(new DataStore("TestStore").GetString("name", out name));
        Assert.Null(name);
    }
}
