// Stand-in of the Android host (Mono.Android), which is not served here: only the members the app calls, and the
// host's side: launching the launcher activity, its one UI thread, the page's calls into the bridge, the WebView,
// the speaker and the intents started. Resources are found by the ids of the Resource class that the build makes
// from aapt's output, in the Resources/ folder copied beside the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uriString;

        Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uriString;
    }
}

namespace Android.Host
{
    // Android's side: starts the app and runs its one UI thread.
    public static class Device
    {
        static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();

        static Device()
        {
            new Thread(() =>
            {
                foreach (var action in uiQueue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "main" }.Start();
        }

        internal static void RunOnUiThread(Action action) => uiQueue.Add(action);

        // Creates the activity marked MainLauncher and runs its OnCreate on the UI thread, as Android does.
        public static Activity Launch(Assembly app)
        {
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            var created = new TaskCompletionSource();
            RunOnUiThread(() =>
            {
                activity.PerformCreate();
                created.SetResult();
            });
            created.Task.Wait();
            return activity;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        // What the speaker played, by file name.
        public ConcurrentQueue<string> PlayedSounds { get; } = new ConcurrentQueue<string>();

        FieldInfo ResourceField(Func<FieldInfo, bool> match) => GetType().Assembly.GetTypes()
            .Single(t => t.Name == "Resource").GetNestedTypes().SelectMany(t => t.GetFields()).FirstOrDefault(match);

        internal int GetIdentifier(string name, string type) =>
            (int)ResourceField(f => f.Name == name && f.DeclaringType.Name.Equals(type, StringComparison.OrdinalIgnoreCase)).GetValue(null);

        // The file of a resource id (Resources/<type>/<name>.*), or null when there is none.
        internal string ResourceFile(int id)
        {
            var field = ResourceField(f => (int)f.GetValue(null) == id);
            if (field == null)
            {
                return null;
            }
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", field.DeclaringType.Name.ToLowerInvariant());
            return Directory.Exists(folder) ? Directory.GetFiles(folder, field.Name + ".*").FirstOrDefault() : null;
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public string Package { get; private set; }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public ConcurrentQueue<Intent> StartedIntents { get; } = new ConcurrentQueue<Intent>();

        public bool IsFinishing { get; private set; }

        public View ContentView { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void PerformCreate() => OnCreate(null);

        public void SetContentView(View view) => ContentView = view;

        /// <summary>
        /// Always queues the action, unlike Android, which runs it at once when called on the UI
        /// thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Android.Host.Device.RunOnUiThread(action);

        /// <summary>
        /// Only records the intent; Android would launch it, or throw when no app handles it.
        /// </summary>
        public void StartActivity(Intent intent) => StartedIntents.Enqueue(intent);

        public void Finish() => IsFinishing = true;
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
        }

        public int Id { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Matches only this view itself, unlike Android, which also searches the view's children.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => Id == id ? (T)this : null;

        // The user's press on the view.
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        // Builds the layout's view from its XML: android:id gives its id, android:text a Button's text.
        public View Inflate(int resource, View root)
        {
            // Reads only the root element and ignores root, unlike Android, which also builds
            // child views.
            var layout = XElement.Load(context.ResourceFile(resource));
            var view = layout.Name.LocalName == "Button" ? new Button(context) { Text = (string)layout.Attribute(android + "text") } : new View(context);
            var id = (string)layout.Attribute(android + "id");
            if (id != null)
            {
                view.Id = context.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id");
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    public class Button : View
    {
        public Button(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }
}

namespace Android.Media
{
    // The speaker: playing a sound records its file in the context.
    public class MediaPlayer
    {
        Context context;
        string file;

        // Null when there is no such raw resource, as on Android.
        public static MediaPlayer Create(Context context, int resid)
        {
            var file = context.ResourceFile(resid);
            return file == null ? null : new MediaPlayer { context = context, file = file };
        }

        public void Start() => context.PlayedSounds.Enqueue(Path.GetFileName(file));
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebView : View
    {
        readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        // Each script the page was asked to evaluate, in order.
        public ConcurrentQueue<string> EvaluatedScripts { get; } = new ConcurrentQueue<string>();

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => javascriptInterfaces[interfaceName] = obj;

        public void LoadUrl(string url) => Url = url;

        /// <summary>
        /// Only records the script; the callback is ignored and nothing runs, unlike Android, which
        /// runs it in the page.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => EvaluatedScripts.Enqueue(script);

        // The page's script calling name.method(args…): only a [JavascriptInterface] method, only with JavaScript on.
        public void CallFromPage(string name, string method, params string[] args)
        {
            var target = Settings.JavaScriptEnabled && javascriptInterfaces.TryGetValue(name, out var bridge) ? bridge : null;
            var found = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length
                && m.IsDefined(typeof(JavascriptInterfaceAttribute)));
            if (found == null)
            {
                throw new MissingMethodException($"TypeError: {name}.{method} is not a function");
            }
            found.Invoke(target, args);
        }
    }
}
