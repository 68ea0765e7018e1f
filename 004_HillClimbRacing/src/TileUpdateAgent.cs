/*
 * Runs as a background scheduled agent that picks a random line from a local text file and puts it
 * on the back of the app's first live tile. OnInvoke holds a named mutex while it reads the file
 * and updates the tile, then calls NotifyComplete. The static constructor sets up the shared
 * Random and a debug-only unhandled-exception hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Windows.Storage;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Phone.Shell;
using System.Diagnostics;

namespace HillClimbRacing
{
    public class TileUpdateAgent : ScheduledTaskAgent
    {
        private static Random s_random;

        static TileUpdateAgent() 
        {
            s_random = new Random();

            // The handler is attached through the UI dispatcher, so the subscription happens after
            // the constructor has returned.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Subscribe to the managed exception handler
                Application.Current.UnhandledException += UnhandledException;
            });
        }

        private static void UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        protected override void OnInvoke(ScheduledTask task)
        {
            var messages = new List<string>();
            // Any code that opens a mutex with this same name waits here, so they never touch the
            // tile at the same time.
            using (var mutex = new Mutex(false, "HillClimbRacing.TileMutex"))
            {
                mutex.WaitOne();
                var task2 = ReadMessages();
                // Blocking here keeps NotifyComplete from running before the tile has been
                // updated.
                task2.Wait();
                SetRandomMessage(task2.Result);
                mutex.ReleaseMutex();
            }

            NotifyComplete();
        }

        private async Task<List<string>> ReadMessages() 
        {
            List<string> ret = new List<string>();
            try
            {
                var f = await ApplicationData.Current.LocalFolder.GetFileAsync("TileNotifications.txt");
                using (var s = await f.OpenStreamForReadAsync())
                using (var sr = new StreamReader(s))
                {
                    // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines, and a final
                    // newline adds an empty entry.
                    ret = sr.ReadToEnd().Split('\n').ToList();
                }
            }
            catch (Exception) { }

            // A missing or unreadable file yields an empty list.
            return ret;
        }

        public static void SetRandomMessage(IEnumerable<string> messages)
        {
            try
            {
                var data = new FlipTileData();
                // Next(0, n) returns an index from 0 to n-1, so three messages give index 0, 1 or
                // 2. With an empty list, ElementAt throws, and the catch leaves the tile
                // unchanged.
                data.BackContent = messages.ElementAt(s_random.Next(0, messages.Count()));

                // First() throws if the app has no active tile; that exception is also swallowed.
                var tile = ShellTile.ActiveTiles.First();

                tile.Update(data);
            }
            catch (Exception) { }
        }
    }
}
