using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using IdeHost;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;

namespace VSIntegrate.Tests
{
    /// <summary>A fresh copy of a solution under samples/, for a test to change.</summary>
    internal static class Samples
    {
        private static readonly Dictionary<Form, DateTime> shown = new Dictionary<Form, DateTime>();

        /// <summary>A dialog nobody answers is cancelled after a while, so a test fails rather than hangs.</summary>
        private static readonly System.Threading.Timer watchdog = new System.Threading.Timer(_ =>
        {
            lock (shown)
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    if (!shown.ContainsKey(form))
                        shown[form] = DateTime.Now;
                    else if (DateTime.Now - shown[form] > TimeSpan.FromSeconds(20))
                        form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.Cancel));
                }
        }, null, 1000, 1000);

        public static string Copy(string name)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "samples", name)))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))
                    ?? throw new DirectoryNotFoundException($"samples/{name} not found above the test directory.");
            string source = Path.Combine(root, "samples", name);
            string copy = Path.Combine(Path.GetTempPath(), "vsintegrate-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        public static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>Runs the message loop (the package works from timers) until the condition holds.</summary>
        public static void Pump(Func<bool> until, int milliseconds = 20000)
        {
            var clock = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(clock.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// The sample solution open in the IDE stand-in with its model attached, and the modelling
    /// tool's stand-in handed to the loader as StartEA and LoadEAFile do after the licence check:
    /// a test's own call begins behind that check, the start never does.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public readonly string Folder;
        public readonly string ModelPath;
        public readonly Ide Ide;
        public readonly EA.AppClass App;
        public EA.RepositoryClass Repository => (EA.RepositoryClass)App.Repository;

        public Session()
        {
            Folder = Samples.Copy("Sample");
            ModelPath = Path.Combine(Folder, "Sample.eap");
            Ide = new Ide(typeof(Pkg).Assembly.Location);
            Assert.True(Ide.OpenSolution(Path.Combine(Folder, "Sample.sln")));
            Pkg.theSolution.SetEAP(ModelPath);

            App = new EA.AppClass();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            App.InitWebServer(port, Pkg.WebFileFolder, "{F181C35B-4081-436b-B742-6CCCD5931EC5}");
            Pkg.theEAApp = App;
            Pkg.theEARepository = App.Repository;
            Pkg.theLoader.m_EASocketPort = port;
            Pkg.theLoader.m_EAPFilePath = ModelPath;
            typeof(EALoader).GetMethod("LoadEAFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Pkg.theLoader, null);
            Pkg.theLoader.m_bIsLicensed = true;

            Pkg.theLoader.EnsureModelIsDisplayedAsync(ModelPath);
            Samples.Pump(() => Pkg.theTreeView != null && Pkg.theTreeView.Nodes.Count > 0
                && Pkg.theTreeView.Nodes[0].Text != LanguageMap.LOADING_UML_MODEL);
        }

        public EATreeNode Node(string text) =>
            Pkg.theTreeView.m_Lookup.Values.First(n => n.Text == text);

        public void Dispose()
        {
            Pkg.theLoader.m_bIsLicensed = false;
            Ide.Dispose();
            App.Repository.Exit();
            Pkg.theEARepository = null;
            Pkg.theEAApp = null;
            Pkg.theEAModelWatcher = null;
        }
    }
}

namespace VSIntegrate.Tests
{
    /// <summary>
    /// Answers the modal dialogs and message boxes the package shows while it is alive, in the
    /// order given, and keeps the text of each one it saw.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly Queue<Action<Form>> answers;
        private readonly HashSet<Form> seen = new HashSet<Form>();
        public readonly List<string> Texts = new List<string>();

        public Dialogs(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !seen.Add(form))
                        continue;
                    // Mono draws a message box's text itself, from this field.
                    object message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    Texts.Add(string.Join(" ", new[] { form.Text, message as string }.Concat(Samples.Descendants(form).Select(c => c.Text))));
                    if (this.answers.Count > 0)
                    {
                        // Answered on the thread that shows it, which may be a worker's.
                        Action<Form> answer = this.answers.Dequeue();
                        form.BeginInvoke(new Action(() => answer(form)));
                    }
                }
            };
            timer.Start();
        }

        public static Action<Form> Answer(DialogResult result) => form => form.DialogResult = result;

        public void Dispose() => timer.Dispose();
    }
}
