/*
 * Unit tests for the Janus library pieces: the one-shot and repeating timer, the prioritised poll
 * queue, the level handler with its scaling, feedback throttle and ramp, the locked list, string
 * encryption, range parsing, maths helpers and processor network details. Timing tests sleep or
 * poll through Support.WaitFor, with margins around each timer and throttle period. Poller tests
 * turn the order of polls into one string of tags, so each expected sequence is a single literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Crestron.SimplSharp;
using Janus.Components;
using Janus.Crestron;
using Janus.Poller;
using Janus.ThreadSafe;
using Janus.Timer;
using Janus.Utils;
using Xunit;

public class AsyncTimerTests
{
    [Fact]
    public void OneShotFiresOnceAndAStartBeforeItFiresResetsTheDelay()
    {
        int fired = 0;
        var timer = new AsyncTimer("test");
        timer.Start(10);
        Assert.False(timer.Running); // no callback: nothing starts
        timer.Callback = t => fired++;
        timer.Start(400);
        Thread.Sleep(200);
        // Trace: the timer is started at 0 ms for 400 ms and restarted at about 200 ms, so at
        // about 500 ms the first deadline has passed with no fire, which shows the restart pushed
        // the fire back to about 600 ms.
        timer.Start(400);
        Assert.True(timer.Running);
        Thread.Sleep(300);
        Assert.Equal(0, fired);
        Assert.True(Support.WaitFor(() => fired == 1));
        // Another 500 ms with still one fire shows that Start(int) fires once, after which Running
        // is false again.
        Thread.Sleep(500);
        Assert.Equal(1, fired);
        Assert.False(timer.Running);
        timer.Dispose();
    }

    [Fact]
    public void RepeatingTimerKeepsFiringThroughACallbackThatThrowsUntilStopped()
    {
        int fired = 0;
        // The callback throws on every call, so reaching three fires shows that an exception does
        // not end the repeating schedule.
        var timer = new AsyncTimer { Callback = t => { fired++; throw new InvalidOperationException("callback fault"); } };
        timer.CreateTimerWithRepeat(50, 50);
        Assert.True(Support.WaitFor(() => fired >= 3));
        timer.Stop();
        // The first sleep lets a fire that is already under way finish before the count is taken,
        // and the count must then hold for 300 ms.
        Thread.Sleep(100);
        int stopped = fired;
        Thread.Sleep(300);
        Assert.Equal(stopped, fired);
        timer.Dispose();
    }
}

public class PollerTests
{
    /// <summary>The tags of the next polls, "|" after a poll that completed a cycle, "-" for no poll.</summary>
    static string Polls(Poller poller, int count)
    {
        var tags = new List<string>();
        for (int i = 0; i < count; i++)
        {
            PollMessageItem item = poller.GetNextPollMessage();
            // PollCycleComplete is read after each GetNextPollMessage, so the bar marks the poll
            // that ended the cycle.
            tags.Add((item == null ? "-" : item.Tag) + (poller.PollCycleComplete() ? "|" : ""));
        }
        return string.Join(" ", tags);
    }

    [Fact]
    public void HighPriorityIsPolledByTheWeightingOnceTheFirstCycleIsDone()
    {
        var poller = new Poller(2, 1);
        foreach (string tag in new[] { "H1", "H2" }) poller.Add(null, tag, Poller.PRIORITY_HIGH, Poller.POLL_REPEAT);
        foreach (string tag in new[] { "L1", "L2" }) poller.Add(null, tag, Poller.PRIORITY_LOW, Poller.POLL_REPEAT);
        // Traced from the expected string: the first cycle alternates H and L, and after it two H
        // polls come before each L poll, matching the 2 and 1 given to the constructor. A cycle
        // ends once both L tags have been polled.
        Assert.Equal("H1 L1 H2 L2| H1 H2 L1 H1 H2 L2|", Polls(poller, 10));
    }

    [Fact]
    public void SingleIsPolledOnceDisabledNeverAndModeChangesAndRemovalsApply()
    {
        var poller = new Poller();
        poller.Add(null, "S", Poller.PRIORITY_HIGH, Poller.POLL_SINGLE);
        poller.Add(null, "D", -1, Poller.POLL_DISABLE);
        poller.Add(null, "R", 9, Poller.POLL_REPEAT);
        Assert.Equal(2, poller.HighPriorityQueueCount());
        // Traced: S is polled once and then gone, D is never polled, and after that R alone
        // completes each cycle.
        Assert.Equal("S R| R|", Polls(poller, 3));

        Assert.True(poller.ChangeMessageRepeatMode("D", Poller.POLL_REPEAT));
        Assert.False(poller.ChangeMessageRepeatMode("X", Poller.POLL_REPEAT));
        // Once switched to repeat, D takes both of the next polls, and neither of them ends a
        // cycle.
        Assert.Equal("D D", Polls(poller, 2));
        poller.Remove("D");
        Assert.Equal("R| R|", Polls(poller, 2));
        // Remove(null) empties the poller, and with nothing queued the next poll is null while the
        // cycle still reads as complete.
        poller.Remove(null);
        Assert.Equal(0, poller.Count);
        Assert.Equal("-|", Polls(poller, 1));
    }

    [Fact]
    public void ReAddingAPolledTagKeepsTheRoundsPlaceAndChangesFromAnotherThreadAreSafe()
    {
        var poller = new Poller();
        foreach (string tag in new[] { "A", "B", "C" }) poller.Add(null, tag, Poller.PRIORITY_HIGH, Poller.POLL_REPEAT);
        Assert.Equal("A B", Polls(poller, 2));
        poller.Add(null, "A", Poller.PRIORITY_HIGH, Poller.POLL_REPEAT); // moves to the end: B C A
        // So the running round goes on with C and then A before it completes, and the next round
        // runs B C A.
        Assert.Equal("C A| B C A|", Polls(poller, 5));

        bool done = false;
        // A second thread adds and removes X for as long as the main thread polls, and each of the
        // 200000 polls must still return an item, since A, B and C stay queued throughout.
        var changer = new Thread(() => { while (!Volatile.Read(ref done)) { poller.Add(null, "X", Poller.PRIORITY_HIGH, Poller.POLL_REPEAT); poller.Remove("X"); } });
        changer.Start();
        // The flag is set and the thread joined in finally, so the changer thread never outlives
        // the test, even when an assertion fails.
        try { for (int i = 0; i < 200000; i++) Assert.NotNull(poller.GetNextPollMessage()); }
        finally { Volatile.Write(ref done, true); changer.Join(); }
    }

    [Fact]
    public void CyclesStillCompleteAfterAQueueRetiredAllItsPolls()
    {
        var poller = new Poller(1, 1);
        poller.Add(null, "S1", Poller.PRIORITY_HIGH, Poller.POLL_SINGLE);
        poller.Add(null, "L", Poller.PRIORITY_LOW, Poller.POLL_REPEAT);
        Assert.Equal("S1 L|", Polls(poller, 2));
        // S1 was single, so after its poll the high queue has nothing to repeat; the cycle still
        // completes on L, and the new repeating S2 then alternates with L.
        poller.Add(null, "S2", Poller.PRIORITY_HIGH, Poller.POLL_REPEAT);
        Assert.Equal("S2 L| S2 L|", Polls(poller, 4));
    }
}

public class LevelHandlerTests
{
    [Fact]
    public void PercentAndAnalogSetTheLevelAndFeedbackWaitsForTheThrottle()
    {
        var outputs = new List<float>();
        var feedback = new List<float>();
        var level = new LevelHandler(0, 200) { LevelUpdateThrottleTime = 300 };
        level.Level = 10;
        Assert.Equal(0, level.Level); // no output callback: nothing is set
        level.onOutputLevelChange = v => outputs.Add(v);
        level.onFeedbackLevelChange = v => feedback.Add(v);

        // 50 percent of 0 to 200 sends 100 at once, and the analog value 32767 is half of 65535
        // rounded down.
        level.SetPercentLevel = 50;
        Assert.Equal(new float[] { 100 }, outputs);
        Assert.Equal(50, level.PercentLevel);
        Assert.Equal(32767, level.AnalogLevel);
        // The reported 90 does not replace Level at once: feedback first reports the commanded
        // 100, then 90 once the 300 ms throttle allows it.
        level.UpdateLevelToActualValue(90);
        Assert.Equal(100, level.Level);
        Assert.True(Support.WaitFor(() => feedback.Count == 2));
        Assert.Equal(new float[] { 100, 90 }, feedback);
        Assert.Equal(90, level.Level);

        // 65535 / 4 is 16383 in integer division, just under a quarter of full scale, and the
        // handler outputs 49 for it.
        level.SetAnalogLevel = 65535 / 4;
        Assert.Equal(49, outputs.Last());
        Assert.True(Support.WaitFor(() => feedback.Count == 4)); // no feedback came: back to the last actual level
        Assert.Equal(90, feedback.Last());
        Assert.Equal(90, level.Level);
        level.Dispose();
    }

    [Fact]
    public void LogarithmicScaleMapsPercentAndAnalogBothWays()
    {
        // With FeedbackExpected false, Level follows each set straight away. The empty output
        // callback is needed because without one nothing is set.
        var level = new LevelHandler(-80, 0, LevelHandler.ScaleType.LOGARITHMIC) { FeedbackExpected = false, onOutputLevelChange = v => { } };
        level.SetPercentLevel = 10;
        Assert.Equal(-40, level.Level);
        Assert.Equal(10, level.PercentLevel);
        level.SetAnalogLevel = 65535;
        Assert.Equal(0, level.Level);
        Assert.InRange(level.AnalogLevel, 65500, 65535);
        Assert.Throws<ArgumentOutOfRangeException>(() => level.SetPercentLevel = 101);
        level.Dispose();
    }

    [Fact]
    public void StepsAndRampsMoveByTheStepWithinTheLimits()
    {
        var outputs = new List<float>();
        var level = new LevelHandler(0, 30) { FeedbackExpected = false, Step = 7, RampRate = 50 };
        // Outputs arrive on the ramp's thread during RampUp, so the list is locked both there and
        // where the test reads it.
        level.onOutputLevelChange = v => { lock (outputs) outputs.Add(v); };
        level.StepUp();
        level.StepUp();
        level.StepDown();
        Assert.Equal(new float[] { 7, 14, 7 }, outputs);
        level.Level = -5;
        Assert.Equal(0, level.Level);

        outputs.Clear();
        // Ramping from 0 goes up 7 per output, stops at the maximum of 30 and keeps sending 30;
        // after StopRamp and a 150 ms settle, the count must stay fixed.
        level.RampUp();
        Assert.True(Support.WaitFor(() => outputs.Count >= 6));
        level.StopRamp();
        Thread.Sleep(150);
        lock (outputs) Assert.Equal(new float[] { 7, 14, 21, 28, 30, 30 }, outputs.Take(6));
        int count = outputs.Count;
        Thread.Sleep(200);
        Assert.Equal(count, outputs.Count);
        level.Dispose();
    }
}

public class TSListTests
{
    [Fact]
    public void OperationsWorkAndEnumerationHoldsOtherThreadsOff()
    {
        var list = new TSList<int>(new[] { 5, 3, 9 });
        // Trace: 5 3 9, then 7 put in front, sorted to 3 5 7 9, and the two items above 6 removed.
        list.Insert(0, 7);
        list.Sort();
        Assert.Equal(2, list.RemoveAll(x => x > 6));
        Assert.Equal(new[] { 3, 5 }, list.ToArray());

        // Enumerating holds writers off: the Add started inside the loop must still be waiting
        // after 200 ms, and it completes once the loop ends, putting 1 after 3 and 5.
        var adder = new Thread(() => list.Add(1));
        foreach (int item in list)
        {
            if (item == 3)
            {
                adder.Start();
                Assert.False(adder.Join(200));
            }
        }
        Assert.True(adder.Join(2000));
        Assert.Equal(new[] { 3, 5, 1 }, list.ToArray());
    }
}

public class CryptoTests
{
    [Fact]
    public void TextRoundTripsWithAGeneratedIV()
    {
        // A random 32-byte key, and an IV that must be 16 bytes long and different on each call.
        byte[] key = RandomNumberGenerator.GetBytes(32);
        byte[] iv = CryptoRijndaelManaged.GenerateIV();
        Assert.Equal(16, iv.Length);
        Assert.NotEqual(iv, CryptoRijndaelManaged.GenerateIV());
        byte[] cipher = CryptoRijndaelManaged.EncryptStringToBytes("Hello, Janus!", key, iv);
        Assert.Equal("Hello, Janus!", CryptoRijndaelManaged.DecryptStringFromBytes(cipher, key, iv));
    }

    [Theory]
    [InlineData(true, "plainText")]
    [InlineData(true, "Key")]
    [InlineData(true, "IV")]
    [InlineData(false, "cipherText")]
    [InlineData(false, "Key")]
    [InlineData(false, "IV")]
    public void EmptyArgumentsAreRefused(bool encrypt, string name)
    {
        // Each case makes exactly one argument empty or null, and the thrown exception's ParamName
        // must name that argument.
        byte[] key = name == "Key" ? new byte[0] : new byte[32];
        byte[] iv = name == "IV" ? null : new byte[16];
        var e = Assert.Throws<ArgumentNullException>(() => encrypt
            ? (object)CryptoRijndaelManaged.EncryptStringToBytes(name == "plainText" ? "" : "x", key, iv)
            : CryptoRijndaelManaged.DecryptStringFromBytes(name == "cipherText" ? null : new byte[16], key, iv));
        Assert.Equal(name, e.ParamName);
    }
}

public class StringHelpersAndMathsTests
{
    [Theory]
    [InlineData("1-3,7", "1,2,3,7")]
    [InlineData("5", "5")]
    [InlineData("2-5", "2,3,4,5")]
    [InlineData("5-2,1-,1", "1")] // reversed and open ranges are skipped
    [InlineData("4,4", "4")]
    [InlineData("1,1,2", "1,2")]
    [InlineData(null, "")]
    public void RangeToListExpandsCommaSeparatedRanges(string text, string expected)
    {
        Assert.Equal(expected, string.Join(",", StringHelpers.RangeToList(text)));
    }

    [Fact]
    public void RangeToListRefusesNonNumbersAndMathsConverts()
    {
        Assert.Throws<FormatException>(() => StringHelpers.RangeToList("1,b"));
        // Scale is linear and does not clamp: 150 on 0 to 100, mapped onto 0 to 255, gives 382.5.
        Assert.Equal(127.5f, Maths.Scale(50, 0, 100, 0, 255));
        Assert.Equal(382.5f, Maths.Scale(150, 0, 100, 0, 255));
        // The logarithmic pair maps 10 percent to -40 dB and back, checked to six decimal places.
        Assert.Equal(-40, Maths.ConvertToLogarithmicDecibelScale(10, 0, 100, -80, 0), 6);
        Assert.Equal(10, Maths.ConvertFromLogarithmicDecibelScale(-40, 0, 100, -80, 0), 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => Maths.ConvertToLogarithmicDecibelScale(101, 0, 100, -80, 0));
        Assert.Equal(68, Maths.CelsiusToFahrenheit(20));
        Assert.Equal(100, Maths.FahrenheitToCelsius(212), 6);
        Assert.True(Maths.IsNumericType(typeof(byte)) && !Maths.IsNumericType(typeof(string)));
        Assert.True(Maths.IsSignedNumericType(typeof(double)) && !Maths.IsSignedNumericType(typeof(uint)));
    }
}

public class ProcessorTests
{
    [Fact]
    public void MacAddressSlotAndTheAddressFromIpconfig()
    {
        Assert.Matches("^([0-9a-f]{2}:){5}[0-9a-f]{2}$", Processor.MacAddress);
        Assert.Equal(Processor.MacAddress.Replace(":", ""), Processor.MacAddressRaw);
        Assert.Equal(CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0), Processor.IpAddress);
        Assert.Equal(1, Processor.ProgramRuningSlot);
        Assert.Throws<ArgumentException>(() => Processor.GetBroadcastAddress(IPAddress.Loopback, IPAddress.IPv6Loopback));
    }

    [Theory]
    [InlineData("10.1.2.3", "255.0.0.0", "10.255.255.255")]
    [InlineData("172.16.0.1", "255.255.0.0", "172.16.255.255")]
    [InlineData("192.168.1.10", "255.255.255.0", "192.168.1.255")]
    [InlineData("224.0.0.1", "0.0.0.0", "255.255.255.255")]
    public void ClassfulMaskAndBroadcastAddress(string address, string mask, string broadcast)
    {
        Assert.Equal(mask, Processor.ReturnSubnetmask(address));
        Assert.Equal(broadcast, Processor.GetBroadcastAddress(IPAddress.Parse(address), IPAddress.Parse(mask)).ToString());
    }
}
