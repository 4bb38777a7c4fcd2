using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.WebScripting;

namespace Janus.Debug
{
    /// <summary>
    /// Named logger. A line is printed to the console and sent to the debug broadcaster when its
    /// level is at or below the level set for the logger's name (the global level otherwise).
    /// </summary>
    public class Debug
    {
        private static readonly string[] LEVELS = { "off", "e", "w", "i", "d", "v" };
        private static int _level = 2;
        private static readonly Dictionary<string, int> _nameLevels = new Dictionary<string, int>();
        private static readonly Debug _exceptions = new Debug("Exception");
        private static bool _broadcasterHooked;

        private readonly string _name;

        public Debug(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Names the logger after the owner's type; unique adds the instance's hash code.
        /// </summary>
        public Debug(object owner, bool unique)
            : this(owner.GetType().FullName + (unique ? "#" + owner.GetHashCode() : ""))
        {
        }

        public void e(string msg) { log(1, msg); }
        public void w(string msg) { log(2, msg); }
        public void i(string msg) { log(3, msg); }
        public void d(string msg) { log(4, msg); }
        public void v(string msg) { log(5, msg); }

        public void vbin(string msg, byte[] data)
        {
            if (enabled(5)) log(5, msg + ": " + BitConverter.ToString(data ?? new byte[0]));
        }

        public static void LogException(Exception e)
        {
            _exceptions.e(e.ToString());
        }

        /// <summary>
        /// Serves the debug broadcaster's setup through a CWS request; its console commands run here.
        /// </summary>
        public void BroadcastSetupFromContext(HttpCwsContext context)
        {
            var broadcaster = DebugBroadcaster.Get();
            if (!_broadcasterHooked)
            {
                broadcaster.ConsoleCommand += (sender, command) => command.Output = ConsoleCommand(command.Args);
                _broadcasterHooked = true;
            }
            broadcaster.ProcessRequest(context);
        }

        /// <summary>
        /// "debug" shows the levels; "debug LEVEL" sets the global level; "debug LEVEL NAME" sets it for
        /// loggers whose name contains NAME. LEVEL is one of off, e, w, i, d, v. Returns what it prints.
        /// </summary>
        public static string ConsoleCommand(string[] args)
        {
            string output;
            int level = args.Length > 1 ? Array.IndexOf(LEVELS, args[1].ToLower()) : -1;
            if (args.Length > 1 && level < 0)
            {
                output = "Usage: debug [off|e|w|i|d|v] [name]";
            }
            else
            {
                lock (_nameLevels)
                {
                    if (args.Length > 2)
                        _nameLevels[args[2]] = level;
                    else if (level >= 0)
                        _level = level;
                    output = "debug level: " + LEVELS[_level] + string.Concat(_nameLevels.Select(kv => ", " + kv.Key + ": " + LEVELS[kv.Value]));
                }
            }
            CrestronConsole.PrintLine("{0}", output);
            return output;
        }

        private bool enabled(int level)
        {
            int max = _level;
            lock (_nameLevels)
            {
                foreach (var kv in _nameLevels)
                    if (_name.Contains(kv.Key)) max = kv.Value;
            }
            return level <= max;
        }

        private void log(int level, string msg)
        {
            if (!enabled(level)) return;
            string line = string.Format("[{0}] {1}: {2}", LEVELS[level].ToUpper(), _name, msg);
            CrestronConsole.PrintLine("{0}", line);
            DebugBroadcaster.Get().Send(line + "\r\n");
        }
    }

    /// <summary>
    /// A console command received by the debug broadcaster; the handler fills Output.
    /// </summary>
    public class DebugConsoleCommand : EventArgs
    {
        public string[] Args { get; private set; }
        public string Output { get; set; }

        public DebugConsoleCommand(string[] args)
        {
            Args = args;
        }
    }
}
