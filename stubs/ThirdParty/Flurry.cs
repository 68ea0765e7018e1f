// Stands in for the Flurry analytics SDK (FlurryWP8SDK): LogEvent keeps the events in order, sending nothing.
using System.Collections.Generic;
using System.Linq;
using FlurryWP8SDK.Models;
using WindowsPhone.StandIn;

namespace FlurryWP8SDK
{
    public static class Api
    {
        public static readonly List<string> Events = new List<string>();

        static Api() { Phone.Resets.Add(Events.Clear); }

        public static void LogEvent(string eventName) { Events.Add(eventName); }

        public static void LogEvent(string eventName, List<Parameter> parameters)
        {
            Events.Add(eventName + " " + string.Join(" ", parameters.Select(p => p.Name + "=" + p.Value)));
        }
    }
}

namespace FlurryWP8SDK.Models
{
    public class Parameter
    {
        public Parameter(string name, string value) { Name = name; Value = value; }

        public string Name { get; }
        public string Value { get; }
    }
}
