// The host's part: starts MainActivity as Android would, makes one bridge call as the page would, then prints
// what came of it. Usage: dotnet run --project example -- <bridge method> [arguments…]
using System;
using System.Linq;
using System.Threading;
using Android.Host;
using ZAPATERIA;

var activity = (MainActivity)Device.Launch(typeof(MainActivity).Assembly);
var webView = activity.localWebView;
// args[0] is the bridge method and the rest are its string arguments; a wrong name or argument
// count throws.
webView.CallFromPage("Android", args[0], args.Skip(1).ToArray());
// Gives up after 15 seconds, so the lines below show whatever has come by then, possibly nothing.
SpinWait.SpinUntil(() => !webView.EvaluatedScripts.IsEmpty || !activity.StartedIntents.IsEmpty || activity.IsFinishing, 15000);

foreach (var script in webView.EvaluatedScripts)
{
    Console.WriteLine("script: " + script);
}
foreach (var intent in activity.StartedIntents)
{
    Console.WriteLine($"intent: {intent.Action} {intent.Data} package {intent.Package}");
}
foreach (var sound in activity.PlayedSounds)
{
    Console.WriteLine("sound: " + sound);
}
Console.WriteLine("finished: " + activity.IsFinishing);
