/*
 * Keeps a level clamped between MinLevel and MaxLevel and converts it to and from a 0 to 100
 * percent range and a 0 to 65535 analog range, on a linear or logarithmic scale. Each set sends
 * the new level out through onOutputLevelChange. When FeedbackExpected is true, a throttle timer
 * then opens a window in which reads return the requested value and device feedback passed to
 * UpdateLevelToActualValue is held back. When that timer fires, the last held feedback becomes the
 * stored level and is reported through onFeedbackLevelChange. Stepping and ramping go through the
 * Level setter, with a repeating timer driving each ramp step.
 */
using System;
using Janus.Debug;
using Janus.Timer;
using Janus.Utils;

namespace Janus.Components
{
  public class LevelHandler : IDisposable
  {
    public enum ScaleType
    {
      LINEAR,
      LOGARITHMIC
    }

    protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(LevelHandler).FullName);
    /// <summary>
    /// Length of the window after a set during which feedback is held and Level reads return the
    /// requested value.
    /// </summary>
    public int LevelUpdateThrottleTime = 2000; //Update the level after x ms
    public int Step = 1;
    public int RampRate = 200; //ms

    public float MaxLevel = 100;
    public float MinLevel = 0;
    public bool FeedbackExpected = true;

    private bool _disposed = false;
    private bool UpdateTimeRunning;

    private float _level;
    private float _levelTemp;
    /// <summary>
    /// Last feedback received during the throttle window; null when none is waiting.
    /// </summary>
    private float? _holdingLevel;

    /// <summary>
    /// Signed amount added on each ramp tick: +Step for RampUp, -Step for RampDown.
    /// </summary>
    private float _rampDirection;
    private AsyncTimer levelUpdateTimer;
    private AsyncTimer levelRampTimer = null;
    public ScaleType Scale = ScaleType.LINEAR;
    public LevelCallback onOutputLevelChange { get; set; }
    public LevelCallback onFeedbackLevelChange { get; set; }

    public float SetPercentLevel
    {
      set
      {
        if (Scale == ScaleType.LOGARITHMIC)
        {
          // Zero is raised to 1 so the logarithmic conversion never receives 0; the short cast
          // then drops any fractional part of the result.
          if (value == 0)
            value++;
          Level = (short)Maths.ConvertToLogarithmicDecibelScale(value, 0, 100, MinLevel, MaxLevel);
        }
        else
        {
          Level = (short)Maths.Scale(value, 0, 100, MinLevel, MaxLevel);
        }
      }
    }

    public float SetAnalogLevel
    {
      set
      {
        if (Scale == ScaleType.LOGARITHMIC)
        {
          if (value == 0)
            value++;
          Level = (short)Maths.ConvertToLogarithmicDecibelScale(value, 0, 65535, MinLevel, MaxLevel);
        }
        else
        {
          Level = (short)Maths.Scale(value, 0, 65535, MinLevel, MaxLevel);
        }
      }
    }

    public float Level
    {
      get
      {
        // During the throttle window this returns the requested value, so StepUp, StepDown and
        // ramps build on pending changes instead of the last feedback.
        if (UpdateTimeRunning)
        {
          return _levelTemp;
        }
        else
        {
          return _level;
        }
      }
      set
      {
        float newLevel;
        // Out-of-range input is clamped, not rejected: with MinLevel 0 and MaxLevel 100, a value
        // of 120 becomes 100; the bool result is ignored here.
        _checkLevel(value, out newLevel);

        // Without an output delegate nothing is stored and no callback runs; only an error is
        // logged.
        if(onOutputLevelChange != null)
        {
          _levelTemp = newLevel;

          if (FeedbackExpected)
          {
            // Reads now return _levelTemp, and incoming feedback is held in _holdingLevel until
            // _onlevelUpdateTimer clears this flag.
            UpdateTimeRunning = true;
            levelUpdateTimer.Start(LevelUpdateThrottleTime);
          }
          else
          {
            _level = newLevel;
          }

          onOutputLevelChange(newLevel);
          // Feedback listeners are told the requested value at once, before any real feedback
          // arrives.
          if (onFeedbackLevelChange != null)
          {
            onFeedbackLevelChange(newLevel);
          }
        }
        else
        {
          DBG.e("LevelControl Set onOutputLevelChange Delegate");
        }
      }
    }

    // Forces the level to be set without going through the flow of having to wait for feedback etc
    public float ForceLevel
    {
      // Leaves UpdateTimeRunning and any held feedback unchanged and calls neither callback.
      set
      {
        _level = value;
        _levelTemp = value;
      }
    }

    public int PercentLevel
    {
      get
      {
        if (Scale == ScaleType.LOGARITHMIC)
        {
          return (int)Maths.ConvertFromLogarithmicDecibelScale(Level, 0, 100, MinLevel, MaxLevel);
        }
        else
        {
          return (int)Maths.Scale(Level, MinLevel, MaxLevel, 0, 100);
        }
      }
    }

    public int AnalogLevel
    {
      get
      {
        if (Scale == ScaleType.LOGARITHMIC)
        {
          return (int)Maths.ConvertFromLogarithmicDecibelScale(Level, 0, 65535, MinLevel, MaxLevel);
        }
        else
        {
          return (int)Maths.Scale(Level, MinLevel, MaxLevel, 0, 65535);
        }
      }
    }

    public LevelHandler(float minLevel, float maxLevel)
    {
      MaxLevel = maxLevel;
      MinLevel = minLevel;

      levelUpdateTimer = new AsyncTimer("LevelUpdateTimer");
      levelUpdateTimer.Callback = _onlevelUpdateTimer;

      levelRampTimer = new AsyncTimer("LevelRampTimer");
      levelRampTimer.Callback = _onlevelRampTimer;
    }

    public LevelHandler(float minLevel, float maxLevel, ScaleType scale) : this(minLevel, maxLevel)
    {
      Scale = scale;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          if (levelUpdateTimer != null)
          {
            levelUpdateTimer.Dispose();
          }
          if (levelRampTimer != null)
          {
            levelRampTimer.Dispose();
          }
        }
        _disposed = true;
      }
    }

    /// <summary>
    /// Returns true when level is already in range; otherwise returns false with newLevel set to
    /// the nearer bound.
    /// </summary>
    private bool _checkLevel(float level, out float newLevel)
    {
      if (level >= MinLevel && level <= MaxLevel)
      {
        newLevel = level;
        return true;
      }
      DBG.w(String.Format("Volume level out of range - (Min){0}, (MAX){1}, (VALUE){2}", MinLevel, MaxLevel, level));
      if (level < MinLevel)
      {
        newLevel = MinLevel;
        return false;
      }
      else if (level > MaxLevel)
      {
        newLevel = MaxLevel;
        return false;
      }
      // Reached only when neither comparison holds, which for a float means NaN; NaN is replaced
      // by MinLevel.
      newLevel = MinLevel;
      return false;
    }

    /// <summary>
    /// Outside the throttle window the reported level is stored and passed on at once; inside it,
    /// only the latest value is kept, and it is applied when the window ends.
    /// </summary>
    public void UpdateLevelToActualValue(float level)
    {
      DBG.v(String.Format("UpdateLevelToActualValue : {0}", level));
      if (UpdateTimeRunning)
      {
        _holdingLevel = level;
        DBG.v(String.Format("UpdateLevelToActualValue : _holdingLevel {0}", _holdingLevel));
      }
      else
      {
        _level = level;
        DBG.v(String.Format("UpdateLevelToActualValue : _level {0}", _level));
        if(onFeedbackLevelChange != null)
        {
          onFeedbackLevelChange(level);
        }
      }
    }

    public void StepUp()
    {
      // With _level 40, Step 1 and two quick calls, the second call reads the pending 41 and sends
      // 42.
      Level += Step;
    }

    public void StepDown()
    {
      Level -= Step;
    }

    public void RampUp()
    {
      DBG.v("RampUp");
      _rampDirection = Step;
      DBG.v("Calling levelRampTimer.CreateTimerWithRepeat");
      // Calling the tick handler directly after creating the timer makes the first step happen at
      // once rather than waiting for the first tick.
      levelRampTimer.CreateTimerWithRepeat(RampRate, RampRate);
      DBG.v("Calling _onLevelRampTimer");
      _onlevelRampTimer(levelRampTimer);
      DBG.v("Done RampUp");
    }

    public void RampDown()
    {
      DBG.v("RampDown");
      _rampDirection = Step * -1;

      DBG.v("Calling levelRampTimer.CreateTimerWithRepeat");
      levelRampTimer.CreateTimerWithRepeat(RampRate, RampRate);
      DBG.v("Calling _onLevelRampTimer");
      _onlevelRampTimer(levelRampTimer);
      DBG.v("Done RampDown");
    }

    public void StopRamp()
    {
      DBG.v("StopRamp");

      levelRampTimer.Stop();

      DBG.v("Done StopRamp");
    }

    private void _onlevelUpdateTimer(AsyncTimer firedBy)
    {
      DBG.v("_onlevelUpdateTimer - " + UpdateTimeRunning);
      // If no feedback arrived during the window, _level keeps its value from before the change,
      // and that older value is what gets reported here.
      UpdateTimeRunning = false;
      if (_holdingLevel != null)
      {
        _level = (float)_holdingLevel;
      }
      if(onFeedbackLevelChange != null)
      {
        onFeedbackLevelChange(_level);
      }
      _holdingLevel = null;
    }

    private void _onlevelRampTimer(AsyncTimer firedBy)
    {
      // Each tick is a full Level set, so it is clamped at the bounds and sent out every time,
      // even after a bound is reached.
      Level += _rampDirection;
    }
  }
}
