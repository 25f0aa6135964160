/*
 * Gives each test its own runnable copy of the built program. The files are copied into a fresh
 * temporary folder, and selected appSettings in the copy's .config are rewritten or removed. The
 * copy is then started through mono, with its standard error captured into Log. FreePort and
 * WaitFor are static helpers the tests use to pick ports and to poll for asynchronous results.
 * Dispose kills a process that is still running before it deletes the folder, so each copy should
 * be disposed when its test ends.
 */
namespace BrariVan.Tool.RemotingServicesManager.Tests
{
    #region Directives

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml;
    #endregion

    /// <summary>
    /// The built program copied to a temporary folder, with appSettings changed in its .config.
    /// </summary>
    internal sealed class ProgramCopy : IDisposable
    {
        #region Constructors

        /// <param name="settings">Pairs of appSettings key and value; a null value removes the key.</param>
        public ProgramCopy(params string[] settings)
        {
            // _folder is a new GUID-named folder under the temporary path, so copies made by
            // different tests do not clash.
            Directory.CreateDirectory(_folder);
            foreach (string file in ProgramFiles)
            {
                File.Copy(Path.Combine(BuiltProgramFolder, file), Path.Combine(_folder, file));
            }

            XmlDocument config = new XmlDocument();
            config.Load(ConfigFile);
            // The array holds key/value pairs, and each key must already be in the copied .config,
            // since the add element found by key is used without a check. For example,
            // ("RemotingServiceDescription", null) removes that element, and
            // ("RemotingServicePort", "5000") rewrites its value attribute.
            for (int i = 0; i < settings.Length; i += 2)
            {
                XmlElement setting = (XmlElement)config.SelectSingleNode(string.Format("configuration/appSettings/add[@key='{0}']", settings[i]));
                if (settings[i + 1] == null)
                {
                    setting.ParentNode.RemoveChild(setting);
                }
                else
                {
                    setting.SetAttribute("value", settings[i + 1]);
                }
            }
            config.Save(ConfigFile);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The test's output folder, where the build puts the program beside the tests.
        /// </summary>
        public static string BuiltProgramFolder
        {
            // The folder of the test assembly, so the program must be built into the same output
            // folder as the tests.
            get { return Path.GetDirectoryName(typeof(ProgramCopy).Assembly.Location); }
        }

        public string Folder
        {
            get { return _folder; }
        }

        /// <summary>
        /// What the started process has written to standard error so far.
        /// </summary>
        public string Log
        {
            get
            {
                // Locked because the ErrorDataReceived handler appends to _log on another thread.
                lock (_log)
                {
                    return _log.ToString();
                }
            }
        }

        private string ConfigFile
        {
            get { return Path.Combine(_folder, "RemotingServicesManager.exe.config"); }
        }

        #endregion

        #region Methods

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped so that
            // a program copy or a test listener can bind that port afterwards.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits until the condition holds, failing after 30 seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // The condition is checked before the deadline, so it always runs at least once; after
            // that it is polled every 200 ms.
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Starts the copy as a user does: mono RemotingServicesManager.exe argument.
        /// </summary>
        public Process Start(string argument)
        {
            // The process runs in the copy's folder so the program finds its .config and
            // assemblies there. Only standard error is redirected, since the log lines are written
            // there.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "RemotingServicesManager.exe " + argument);
            startInfo.WorkingDirectory = _folder;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            _process = Process.Start(startInfo);
            // The handler is attached before BeginErrorReadLine so no line is missed. At the end
            // of the stream Data is null, and only a line break is appended.
            _process.ErrorDataReceived += (sender, args) =>
            {
                lock (_log)
                {
                    _log.AppendLine(args.Data);
                }
            };
            _process.BeginErrorReadLine();
            return _process;
        }

        public void Dispose()
        {
            // Only a process that was started and is still running is killed; it is awaited so
            // that it has ended before the folder and everything in it is deleted.
            if (_process != null && !_process.HasExited)
            {
                Process.GetProcessById(_process.Id).Kill();
                _process.WaitForExit();
            }
            Directory.Delete(_folder, true);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The files each copy gets from BuiltProgramFolder; each one must exist there, or
        /// File.Copy in the constructor throws.
        /// </summary>
        private static readonly string[] ProgramFiles = { "RemotingServicesManager.exe", "RemotingServicesManager.exe.config", "BrariVan.Stubs.dll", "libADVAPI32.DLL.so" };
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly StringBuilder _log = new StringBuilder();
        /// <summary>
        /// Set by Start, and replaced if Start is called again on the same copy.
        /// </summary>
        private Process _process;
        #endregion
    }
}
