using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MPI.Tests
{
    /// <summary>
    /// The program as Program.Main starts it, on its own UI thread, against the stand-in bus
    /// (socat pair COM3 in the test folder, galviren-nodes on the device end).
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        private readonly Process m_socat;
        private Process m_nodes;
        private Thread m_uiThread;
        private readonly StringBuilder m_nodesLog = new StringBuilder();
        public readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>The device end of the serial pair, where galviren-nodes answers as nodes 1 and 2.</summary>
        public readonly string NodesTty = Path.Combine(Path.GetTempPath(), "mpi-tests-nodes-" + Process.GetCurrentProcess().Id);
        public mdiMPI Form { get; private set; }

        public ProgramFixture()
        {
            // Relative paths then resolve in the test folder, where the COM3 link is created.
            Directory.SetCurrentDirectory(Dir);
            // socat joins two pseudo terminals, linked as COM3 in the test folder and as NodesTty,
            // so what the program writes to COM3 reaches the device end.
            m_socat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Path.Combine(Dir, "COM3"), NodesTty));
            // Polls up to 100 × 50 ms = 5 s for both links. It gives up silently, so a missing
            // link shows up later, when the nodes or the program open it.
            for (int i = 0; i < 100 && !(File.Exists(Path.Combine(Dir, "COM3")) && File.Exists(NodesTty)); i++) Thread.Sleep(50);
            StartNodes();
            // Written before Start so that the program finds COM3 as its port when it opens.
            File.WriteAllText(mdiMPI.GetMPIWorkPath() + "PortName.txt", "COM3");
            Start();
        }

        /// <summary>Starts the program (again, after a test has ended it).</summary>
        public void Start()
        {
            // Set by Shown or by a failure, so the wait below never lasts its full 60 s just
            // because the constructor threw.
            var ready = new ManualResetEvent(false);
            Exception error = null;
            m_uiThread = new Thread(() =>
            {
                try
                {
                    Form = new mdiMPI();
                    Form.Shown += (s, e) => ready.Set();
                    Application.Run(Form);
                }
                catch (Exception ex) { error = ex; ready.Set(); }
            });
            // Windows Forms needs a single-threaded apartment.
            m_uiThread.SetApartmentState(ApartmentState.STA);
            // A UI thread that never ends then cannot keep the test process alive.
            m_uiThread.IsBackground = true;
            m_uiThread.Start();
            Assert.True(ready.WaitOne(60000), "the main window did not open");
            // error is written before ready.Set, so it is visible once the wait has returned.
            Assert.Null(error);
        }

        /// <summary>Waits until the program has ended (Application.Run returned).</summary>
        public bool WaitForExit(int ms) { return m_uiThread.Join(ms); }

        /// <summary>The stand-in nodes: stop them, start them again; NodesLog holds every frame they saw (-v).</summary>
        public void StopNodes() { m_nodes.Kill(); m_nodes.WaitForExit(); }
        public void StartNodes()
        {
            m_nodes = Start(Path.Combine(Dir, "galviren-nodes"), "-v " + NodesTty);
            // Events arrive on pool threads while a test may read NodesLog, hence the lock on both
            // sides.
            m_nodes.ErrorDataReceived += (s, e) => { lock (m_nodesLog) m_nodesLog.AppendLine(e.Data); };
            m_nodes.BeginErrorReadLine();
        }
        public string NodesLog { get { lock (m_nodesLog) return m_nodesLog.ToString(); } }

        private static Process Start(string file, string args)
        {
            // Redirection requires UseShellExecute false. BeginErrorReadLine only works on a
            // redirected stream.
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
        }

        /// <summary>Runs on the UI thread.</summary>
        public T Ui<T>(Func<T> func) { return (T)Form.Invoke(func); }
        public void Ui(Action action) { Form.Invoke(action); }

        /// <summary>A private member of the main window (designer fields, handlers).</summary>
        public object Get(string name) { return Ui(() => Member(name).GetValue(Form)); }
        public object Call(string name, params object[] args)
        {
            // The method is looked up by the runtime types of the arguments, so a null argument
            // cannot be passed (GetType would throw).
            return Ui(() => typeof(mdiMPI).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                Array.ConvertAll(args, a => a.GetType()), null).Invoke(Form, args));
        }
        private static FieldInfo Member(string name)
        {
            // Static is included so that static fields of the window are found as well.
            return typeof(mdiMPI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>Waits until cond holds (checked on the UI thread).</summary>
        public bool WaitFor(Func<bool> cond, int ms = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                // While a modal dialog is open its loop still pumps messages, so this Invoke keeps
                // working during dialogs.
                if (Ui(cond)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            // Disposed on its own thread. Exceptions are ignored because the program may already
            // have ended.
            try { if (Form != null && !Form.IsDisposed) Ui(() => Form.Dispose()); } catch (Exception) { }
            foreach (var p in new[] { m_nodes, m_socat })
            {
                try { if (!p.HasExited) p.Kill(); } catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// All classes in this collection share one program and run one after another, which the single
    /// window requires.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
