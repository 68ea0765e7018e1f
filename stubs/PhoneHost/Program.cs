// Stands in for the phone shell: starts the app as the phone does (creates App, navigates its frame to the manifest's
// page, runs the dispatcher), feeds it the commands read from standard input, and at the end prints the screen and
// what the phone services were handed. Usage: dotnet run --project stubs/PhoneHost [app-data folder] < commands
//   touch down|move|up X Y   back   wait SECONDS   agent   answer N   engine METHOD ARGS... ("quoted words" allowed)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using FlurryWP8SDK;
using HillClimbRacingComp;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Windows.Foundation;
using WindowsPhone.StandIn;

static class Program
{
    static readonly List<string> s_engineGot = new List<string>();

    static void Main(string[] args)
    {
        Phone.Reset(args.Length > 0 ? args[0] : null);
        new HillClimbRacing.App();
        Frame.Navigate(new Uri("/" + Manifest("DefaultTask", "NavigationPage"), UriKind.Relative));
        Phone.Run(TimeSpan.Zero);
        string line;
        while (!Application.Current.IsTerminated && (line = Console.ReadLine()) != null)
        {
            var words = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            if (words.Length == 0) continue;
            try { Do(words); }
            catch (Exception e) { Console.WriteLine("error in \"" + line + "\": " + e.GetBaseException().Message); }
            Phone.Run(TimeSpan.Zero);
        }
        Print();
    }

    static PhoneApplicationFrame Frame { get { return (PhoneApplicationFrame)Application.Current.RootVisual; } }

    static Direct3DInterop Engine
    {
        get { return ((DrawingSurface)((FrameworkElement)Frame.Content).FindName("DrawingSurface")).ManipulationHandler as Direct3DInterop; }
    }

    static string Manifest(string element, string attribute)
    {
        using (var manifest = TitleContainer.OpenStream("WMAppManifest.xml"))
            return (string)XDocument.Load(manifest).Descendants(element).First().Attribute(attribute);
    }

    static double Number(string word) { return double.Parse(word, CultureInfo.InvariantCulture); }

    static void Do(string[] words)
    {
        switch (words[0])
        {
            case "touch":
                var action = Enum.Parse<System.Windows.Input.TouchAction>(words[1], true);
                Phone.ReportTouch(1, action, Number(words[2]), Number(words[3]));
                break;
            case "back": Phone.Back(); break;
            case "wait": Phone.Run(TimeSpan.FromSeconds(Number(words[1]))); break;
            case "answer": Phone.DialogAnswers.Enqueue(int.Parse(words[1])); break;
            case "agent":
                ScheduledActionService.LaunchForTest(Manifest("BackgroundServiceAgent", "Name"), TimeSpan.Zero);
                Phone.Run(TimeSpan.FromMilliseconds(1));
                break;
            case "engine":
                var method = typeof(IManagedInterface).GetMethod(words[1]);
                var rest = words.Skip(2).ToList();
                var args = method.GetParameters().Select(p => EngineArgument(p.ParameterType, rest, words[1])).ToArray();
                var result = method.Invoke(Engine.Managed, args);
                if (method.ReturnType != typeof(void)) s_engineGot.Add(words[1] + ": \"" + result + "\"");
                break;
            default: throw new ArgumentException("unknown command");
        }
    }

    static object EngineArgument(Type type, List<string> rest, string call)
    {
        if (type == typeof(string[])) { var all = rest.ToArray(); rest.Clear(); return all; }
        if (type == typeof(AsyncOperationCompletedHandler<string>))
            return new AsyncOperationCompletedHandler<string>((op, status) => s_engineGot.Add(call + ": " + status + " \"" + op.GetResults() + "\""));
        var word = rest[0];
        rest.RemoveAt(0);
        return type == typeof(bool) ? (object)bool.Parse(word) : word;
    }

    static void Print()
    {
        Console.WriteLine("screen:");
        foreach (var line in Phone.Screen()) Console.WriteLine("  " + line);
        Console.WriteLine("handed:");
        lock (Phone.Handed) foreach (var line in Phone.Handed) Console.WriteLine("  " + line);
        Console.WriteLine("flurry:");
        foreach (var line in Api.Events) Console.WriteLine("  " + line);
        Console.WriteLine("tile back: " + ShellTile.ActiveTiles.First().BackContent);
        Console.WriteLine("frame rate counter: " + Application.Current.Host.Settings.EnableFrameRateCounter);
        var engine = Engine;
        if (engine == null) { Console.WriteLine("engine: none"); return; }
        Console.WriteLine("engine: window " + engine.WindowBounds + ", native " + engine.NativeResolution + ", render " + engine.RenderResolution
            + ", back presses " + engine.BackPresses);
        foreach (var touch in engine.Touches) Console.WriteLine("  touch " + touch);
        foreach (var line in s_engineGot) Console.WriteLine("  got " + line);
    }
}
