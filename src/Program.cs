namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System;
    using System.ServiceProcess;
    using System.Windows.Forms;

    using BrariVan.Core.Configuration;
    using BrariVan.Utility.Common;


    #endregion Directives

    /// <summary>
    /// With no arguments the process runs as a Windows service. With -nomanager it runs in the
    /// console, and any other first argument is logged and the process exits.
    /// </summary>
    public static class Program
    {
        private static readonly string StartInNonWindowsServiceMode = "-nomanager";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main(string[] args)
        {
            try
            {
                SetUpErrorHandling();
                RemotingServicesManager srm = new RemotingServicesManager();
                //check for any params/options on the command line
                if (args != null && args.Length > 0)
                {
                    string param = args[0].Trim().ToLower();
                    if (param == StartInNonWindowsServiceMode)
                    {
                        // used to run RemotingServicesManager within Visual Studio Debugger
                        // SAMPLE: RemotingServicesManager.exe -nomanager
                        srm.Run();
                        // Run returns after starting the component. This call then keeps the
                        // process alive outside the service manager.
                        SystemUtility.EnterServerMode();
                    }
                    else
                    {
                        ConfigurationLog.Error(string.Format("Service not started. Command line argument '{0}' is not supported.", param));
                    }
                }
                else //No command line parameters, start as a windows service
                {
                    ServiceBase.Run(srm);
                }
            }
            catch (Exception x)
            {
                ConfigurationLog.Error(x, "**** ERROR: Service could not start!");
                Environment.Exit(-1);
            }
        }

        private static void SetUpErrorHandling()
        {
            // Add the event handler for handling UI thread exceptions to the event. 
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadException_Handler);
            // Routes Windows Forms thread exceptions to ThreadException_Handler instead of the
            // default dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException_Handler);

        }

        private static void ThreadException_Handler(object sender, System.Threading.ThreadExceptionEventArgs args)
        {
            ConfigurationLog.Error(args.Exception, "Thread error handler caught exception.");

        }
        private static void UnhandledException_Handler(object sender, UnhandledExceptionEventArgs args)
        {
            // The handlers only log. An unhandled exception on a worker thread still ends the
            // process.
            ConfigurationLog.Error((Exception)args.ExceptionObject, "Thread error handler caught exception.");

        }
    }




    
}
