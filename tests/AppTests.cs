/*
 * Each test launches MainActivity through Device.Launch, which runs OnCreate on the one UI thread
 * and returns only after it ends, then drives the bridge and checks what the host recorded: the
 * content view, the page URL, started intents, the finishing flag and evaluated scripts. Every
 * test launches its own activity, so its queues start empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using Android.Webkit;
using Xunit;

namespace ZAPATERIA.Tests
{
    public class AppTests
    {
        /// <summary>
        /// ScanTests launches through this too.
        /// </summary>
        internal static MainActivity Launch() => (MainActivity)Device.Launch(typeof(MainActivity).Assembly);

        [Fact]
        public void StartShowsThePageWithTheBridgeAndEveryCallback()
        {
            var activity = Launch();
            var webView = activity.localWebView;

            Assert.Same(webView, activity.ContentView);
            Assert.True(webView.Settings.JavaScriptEnabled);
            // Exactly one registered interface may be a JavaScriptInterface; its key is the name
            // the page's script calls it by.
            var name = Assert.Single(webView.JavascriptInterfaces, bridge => bridge.Value is JavaScriptInterface).Key;
            Assert.StartsWith("file:///android_asset/", webView.Url);
            var page = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", webView.Url.Substring("file:///android_asset/".Length)));
            // Every method the page may call must appear in the page as name.method( with its
            // opening parenthesis.
            foreach (var method in typeof(JavaScriptInterface).GetMethods().Where(m => m.IsDefined(typeof(JavascriptInterfaceAttribute), false)))
            {
                Assert.Contains(name + "." + method.Name + "(", page);
            }
            // These are the functions the bridge answers into, so the page must define each one.
            var callbacks = "LoadNetworkResult LoadNetworkSincronizar loadResult loadResultRetiro loadResultUbicacion loadResultUbicacion1 loadResultUbicacion2 "
                + "loadResultUbicacion3 loadResultUbicacion4 loadResultUbicacion5 loadResultUbicacion6 loadResultUbicacion7 loadResultPorRetorno "
                + "loadResultRetiroPorRetorno loadResultExtra loadResultExtraSalida";
            foreach (var callback in callbacks.Split(' '))
            {
                Assert.Contains("function " + callback + "(", page);
            }
        }

        [Fact]
        public void OpenGpsStartsNavigationInGoogleMaps()
        {
            var activity = Launch();

            // CallFromPage passes strings, so the coordinates go as text.
            activity.localWebView.CallFromPage("Android", "OpenGps", "19.4326", "-99.1332");

            var intent = Assert.Single(activity.StartedIntents);
            Assert.Equal("android.intent.action.VIEW", intent.Action);
            // The expected data joins latitude and longitude with a comma and a space.
            Assert.Equal("google.navigation:q=19.4326, -99.1332", intent.Data.ToString());
            Assert.Equal("com.google.android.apps.maps", intent.Package);
        }

        [Fact]
        public void CloseMyActivityFinishesIt()
        {
            var activity = Launch();

            ((JavaScriptInterface)activity.localWebView.JavascriptInterfaces["Android"]).closeMyActivity();

            Assert.True(activity.IsFinishing);
        }

        [Fact]
        public void NetworkChecksAnswerFalseWhereGoogleIsUnreachable()
        {
            var webView = Launch().localWebView;

            webView.CallFromPage("Android", "ValidateNetwork");
            webView.CallFromPage("Android", "ValidateSincronizar");

            // The checks answer off the calling thread, so the test waits up to 15 seconds for
            // both scripts.
            Assert.True(SpinWait.SpinUntil(() => webView.EvaluatedScripts.Count == 2, 15000));
            // Sorted because the two answers may arrive in either order; False is the bool's text.
            Assert.Equal(new[] { "LoadNetworkResult('False')", "LoadNetworkSincronizar('False')" }, webView.EvaluatedScripts.OrderBy(s => s));
        }
    }
}
