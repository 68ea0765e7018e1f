// Stands in for the phone's background-agent scheduler (Microsoft.Phone.Scheduler): it keeps the registered actions
// in memory, and LaunchForTest runs the agent the app's manifest names (its OnInvoke, which ends in NotifyComplete)
// on the dispatcher once the delay has passed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using StandInPhone = WindowsPhone.StandIn.Phone;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public class SchedulerServiceException : Exception
    {
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> s_actions = new Dictionary<string, ScheduledAction>();

        static ScheduledActionService() { StandInPhone.Resets.Add(s_actions.Clear); }

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return s_actions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            if (s_actions.ContainsKey(action.Name)) throw new InvalidOperationException("An action named " + action.Name + " exists already.");
            s_actions.Add(action.Name, action);
            StandInPhone.Hand("ScheduledActionService: add " + action.Name);
        }

        public static void Remove(string name)
        {
            if (!s_actions.Remove(name)) throw new InvalidOperationException("No action named " + name + ".");
            StandInPhone.Hand("ScheduledActionService: remove " + name);
        }

        public static void LaunchForTest(string name, TimeSpan delay)
        {
            var task = Find(name) as ScheduledTask;
            if (task == null) throw new InvalidOperationException("No task named " + name + ".");
            XElement agent;
            using (var manifest = TitleContainer.OpenStream("WMAppManifest.xml"))
                agent = XDocument.Load(manifest).Descendants("BackgroundServiceAgent").First();
            var type = Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
            var timer = new DispatcherTimer { Interval = delay };
            // The agent is created in the app's own process and runs on the app's dispatcher, so
            // it shares the app's static state, whereas the platform runs a background agent in a
            // separate process.
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                ((ScheduledTaskAgent)Activator.CreateInstance(type)).Invoke(task);
            };
            timer.Start();
        }
    }

    public abstract class ScheduledTaskAgent
    {
        internal void Invoke(ScheduledTask task)
        {
            StandInPhone.Hand("ScheduledTaskAgent: " + GetType().Name + " invoked for " + task.Name);
            OnInvoke(task);
        }

        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>
        /// This only records that the agent finished; on the platform NotifyComplete tells the OS
        /// the agent is done, and the agent's process then ends.
        /// </summary>
        protected void NotifyComplete() { StandInPhone.Hand("ScheduledTaskAgent: " + GetType().Name + " complete"); }
    }
}
