// Stand-in for the phone itself: what the phone shell (or a test) does around the app. It resets the platform,
// runs the one UI dispatcher for a span of its clock, keeps what the phone services were handed and the user's
// answers to dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        public static readonly List<string> Handed = new List<string>();
        public static readonly Queue<int?> DialogAnswers = new Queue<int?>();
        private static readonly string DefaultAppDataFolder = Path.Combine(AppContext.BaseDirectory, "AppData");

        public static string AppDataFolder { get; set; } = DefaultAppDataFolder;

        public static TimeSpan Now { get { return Dispatcher.Current.Now; } }

        public static void Reset(string appDataFolder = null)
        {
            Dispatcher.Current = new Dispatcher();
            Application.ResetCurrent();
            lock (Handed) Handed.Clear();
            DialogAnswers.Clear();
            AppDataFolder = appDataFolder ?? DefaultAppDataFolder;
            Directory.CreateDirectory(AppDataFolder);
            foreach (var reset in Resets) reset();
        }

        /// <summary>Other parts of the stand-in add what they keep between runs here.</summary>
        public static readonly List<Action> Resets = new List<Action>();

        public static void Run(TimeSpan span)
        {
            Dispatcher.Current.Run(span);
        }

        public static void Hand(string line)
        {
            lock (Handed) Handed.Add(line);
        }
    }
}
