/*
 * Provides shared test infrastructure: a local HTTP server for feed documents, a base class that
 * resets the static configuration and data stores, reflection helpers for private fields and
 * handlers, and helpers that operate windows from a background task. ConfigManager and DataManager
 * hold static state, so parallel test execution is turned off for the assembly. MainWindowTest
 * builds on TestBase by opening the main window and answering notices in the background until
 * Dispose cancels that loop.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FeedChaser_core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FeedChaser.Tests
{
    /// <summary>Serves one document on 127.0.0.1, optionally behind basic authentication.</summary>
    public sealed class FeedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Url is set once a port is bound. Body, User and Password are read on every request, so a
        /// test can change them between requests. Requests is incremented with Interlocked from the
        /// serving thread.
        /// </summary>
        public string Url;
        public string Body = "";
        public string User, Password;
        public int Requests;

        public FeedServer()
        {
            // TickCount % 2000 keeps TickCount's sign, so the first port tried lies between 16001
            // and 19999. Each port that fails to bind is skipped for the next one.
            for (int port = 18000 + Environment.TickCount % 2000; ; port++)
            {
                try
                {
                    // Cleared on each attempt, since a failed Start leaves the previous port's
                    // prefix in the collection.
                    listener.Prefixes.Clear();
                    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    listener.Start();
                    Url = "http://127.0.0.1:" + port + "/";
                    break;
                }
                catch (HttpListenerException) { }
            }
            // Serving runs on a pool thread so the constructor returns at once.
            Task.Run(() => Serve());
        }

        public void RequireLogin(string user, string password)
        {
            User = user;
            Password = password;
            // The Basic scheme makes HttpListener expose the sent credentials as an
            // HttpListenerBasicIdentity, which Serve checks by name and password.
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, which ends the loop.
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                Interlocked.Increment(ref Requests);
                var id = ctx.User == null ? null : (HttpListenerBasicIdentity)ctx.User.Identity;
                // While a login is required, a missing or wrong identity gets 401 with a Basic
                // challenge.
                if (User != null && (id == null || id.Name != User || id.Password != Password))
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"feed\"");
                    ctx.Response.Close();
                    continue;
                }
                // The body is sent as UTF-8 with an explicit length, matching the declaration Rss
                // writes.
                byte[] data = Encoding.UTF8.GetBytes(Body);
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>An RSS 2.0 document with the given items (title, description) and a UTF-8 declaration.</summary>
        public static string Rss(params string[] titlesAndDescriptions)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\"><channel><title>Test feed</title><link>http://feed.test/</link><description>About tests</description>");
            // Arguments are consumed in pairs, and a trailing odd one is ignored. Values are
            // inserted without XML escaping, so markup passes through. Links use the pair's first
            // index, so Rss("A", "a", "B", "b") links to paths 0 and 2.
            for (int i = 0; i + 1 < titlesAndDescriptions.Length; i += 2)
                sb.Append("<item><title>" + titlesAndDescriptions[i] + "</title><link>http://feed.test/" + i + "</link><description>" + titlesAndDescriptions[i + 1] + "</description></item>");
            return sb.Append("</channel></rss>").ToString();
        }
    }

    /// <summary>Shared state: a fresh data folder, default settings and an empty channel list for every test.</summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// A new GUID folder per test instance. The trailing slash matters because paths are built
        /// as Dir plus the file name.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N")) + "/";

        protected TestBase()
        {
            Directory.CreateDirectory(Dir);
            ConfigManager.homepath = Dir;
            ConfigManager.dbpath = Dir;
            ConfigManager.Regcode = "";
            ConfigManager.Ownername = "";
            ConfigManager.MyLanguage = ConfigManager.Language.English;
            ConfigManager.EffectSounds = false;
            ConfigManager.startsound = false;
            ConfigManager.ShowTaskbarIcon = true;
            ConfigManager.AutoConnect = true;
            ConfigManager.RestrictAutoRefresh = false;
            ConfigManager.LoadImages = true;
            // The channel list and the four event fields are private statics, replaced by
            // reflection so no channel or handler carries over from an earlier test.
            SetStatic(typeof(DataManager), "channels", new ArrayList());
            foreach (string e in new[] { "NewItemArrivedEvent", "RefreshingEvent", "RefreshingDoneEvent", "RefreshingFailedEvent" })
                SetStatic(typeof(DataManager), e, null);
        }

        public virtual void Dispose()
        {
            // The refresher is asked to stop and given a little over a second before the folder is
            // deleted. Deletion failures are ignored.
            if (DataManager.RefresherRunning)
            {
                DataManager.StopRefresherThread();
                Thread.Sleep(1100);
            }
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }

        public static void SetStatic(Type type, string name, object value)
        {
            // GetField returns null for an unknown name, so a misspelled name surfaces as a
            // NullReferenceException.
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        public static T Field<T>(object target, string name)
        {
            // Searches only the runtime type's own non-public instance fields, so a private field
            // declared in a base class is not found.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Public and non-public instance methods are both found by name.
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>Calls a menu or button handler as a click would.</summary>
        public static void Click(object form, string handler)
        {
            // The form itself is passed as sender, with empty event arguments.
            Call(form, handler, form, EventArgs.Empty);
        }

        /// <summary>Pumps the message queue until the condition holds or the time runs out.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 10000)
        {
            // Application.DoEvents lets windows on the calling thread handle pending messages
            // while waiting. A timeout returns false instead of throwing.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// From another thread, runs <paramref name="act"/> on the thread of each open window other
        /// than the main window, until it returns a text (or the time runs out, giving null).
        /// </summary>
        public static Task<string> OnForm(Func<Form, string> act, int milliseconds = 30000, CancellationToken cancel = default(CancellationToken))
        {
            // Polls every 50 ms. The callback runs on each window's own thread through Invoke, and
            // only while the window is visible. Exceptions, such as from a window closed
            // meanwhile, are swallowed and polling goes on. A callback that returns null keeps the
            // poll running.
            return Task.Run(() =>
            {
                var end = DateTime.Now.AddMilliseconds(milliseconds);
                while (DateTime.Now < end && !cancel.IsCancellationRequested)
                {
                    Thread.Sleep(50);
                    Form[] forms;
                    // OpenForms is copied to an array because windows may open or close while it
                    // is read from this thread. If copying throws, the round is retried.
                    try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch (Exception) { continue; }
                    // The main window is skipped, so only other windows reach the callback.
                    foreach (Form form in forms.Where(f => !(f is FeedChaser_WM.FeedChaser)))
                    {
                        string result = null;
                        try { form.Invoke((MethodInvoker)delegate { if (form.Visible) result = act(form); }); } catch (Exception) { }
                        if (result != null) return result;
                    }
                }
                return null;
            });
        }

        /// <summary>Presses the button labelled <paramref name="button"/> on the next window showing one, giving the window's message.</summary>
        public static Task<string> Answer(string button, Func<string, bool> message = null)
        {
            return OnForm(form =>
            {
                string text = Message(form);
                // The optional predicate checks the message text, so the button is pressed only on
                // the expected window.
                if (message != null && !message(text)) return null;
                return Press(form, button) ? text : null;
            });
        }

        /// <summary>A message box's text, or another window's title.</summary>
        public static string Message(Form form)
        {
            // Windows that keep their text in a private msgbox_text field report that text; any
            // other window reports its title.
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        public static bool Press(Form form, string button)
        {
            // Ampersands are removed before comparing, so "&OK" matches "OK". Only visible buttons
            // count, and the first match in depth-first order is taken.
            Button target = Controls(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Text.Replace("&", "") == button);
            // OnClick, not PerformClick: a window that is shown but not yet mapped ignores PerformClick.
            MethodInfo click = typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // BeginInvoke queues the click and returns, so the polling thread is not held up if
            // the click opens another modal window.
            if (target != null) form.BeginInvoke((MethodInvoker)delegate { click.Invoke(target, new object[] { EventArgs.Empty }); });
            return target != null;
        }

        public static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            // Depth-first, each control before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in Controls(c)) yield return child;
            }
        }
    }

    /// <summary>Opens the program's main window as the program does (settings file present, so no first start).</summary>
    public abstract class MainWindowTest : TestBase
    {
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        /// <summary>
        /// Filled from window threads through Invoke, so every access locks the set.
        /// </summary>
        protected readonly System.Collections.Generic.HashSet<Form> DemoNotices = new System.Collections.Generic.HashSet<Form>();
        protected FeedChaser_WM.FeedChaser Window;

        /// <summary>Answers every demo notice (shown at start and on each channel switch) with OK.</summary>
        protected MainWindowTest()
        {
            // The base constructor has already set English, so GetText yields the notice as the
            // window shows it. The loop has no time limit and ends only when Dispose cancels stop.
            FeedChaser_WM.LanguageManager.LoadLocalizations();
            OnForm(form =>
            {
                string demo = FeedChaser_WM.LanguageManager.GetText("You are using the demoversion of MASPware FeedChaser. Loading and saving is disabled. To enable, please buy a valid unlock/registration key.");
                // Returning null every time keeps the loop answering later notices too.
                if (Message(form) == demo && Press(form, "OK")) lock (DemoNotices) DemoNotices.Add(form);
                return null;
            }, int.MaxValue, stop.Token);
        }

        protected FeedChaser_WM.FeedChaser Open()
        {
            // Writing the settings first gives the main window an existing file holding the
            // current test values.
            ConfigManager.SaveConfigData();
            Window = new FeedChaser_WM.FeedChaser();
            Window.Show();
            Pump(() => Window.Visible);
            return Window;
        }

        protected T Control<T>(string name)
        {
            return Field<T>(Window, name);
        }

        public override void Dispose()
        {
            // The main window is disposed first, then any forms still open, then the background
            // answerer is cancelled before the base cleanup removes the folder.
            if (Window != null) Window.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose();
            stop.Cancel();
            base.Dispose();
        }
    }
}
