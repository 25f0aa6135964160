/*
 * Hosts one remotely exposed server component inside a Windows service. OnStart reports
 * start-pending, spawns a worker thread running Run, and reports running. Run initializes logging,
 * confirms the configuration service answers, creates the component class named in appSettings and
 * waits for the database. It then registers the instance in a shared dictionary and starts it.
 * OnStop and OnShutdown both go through StopServices, which stops each registered component and
 * aborts the worker. The dictionary is the state the worker and the stop path share, and both take
 * its lock.
 */
namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Configuration.Install;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;

    using BrariVan.Core.Configuration;
    using BrariVan.Core.ServiceManagement;
    using BrariVan.Framework.Component;
    using BrariVan.Framework.ErrorHandling;
    using BrariVan.Utility.Common;
    using BrariVan.Utility.Common.Logging;
    #endregion

    /// <summary>
    /// Values match the Win32 service state codes, so a cast to int can be stored in
    /// SERVICE_STATUS.currentState.
    /// </summary>
    public enum State
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
    }

    /// <summary>
    /// Sequential layout of seven ints mirrors the native SERVICE_STATUS structure that
    /// SetServiceStatus receives by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_STATUS
    {
        public int serviceType;
        public int currentState;
        public int controlsAccepted;
        public int win32ExitCode;
        public int serviceSpecificExitCode;
        public int checkPoint;
        public int waitHint;
    };


    /// <summary>
    /// Runs components of BrariVan! that expose services remotely.
    /// </summary>
    public class RemotingServicesManager : System.ServiceProcess.ServiceBase
    {

        #region Public Fields

        const string StartServiceInDebugModeFlagName = "debug";
        const string ServiceThreadNameSuffix = "Service";
        const int DatabaseConnectivityWaitMillis = 5000;  // windows services must respond to start/stop requests within 20 seconds; 
        // we use 5000 which is a quarter of 20,000 to be safe.
        const int AdditionalTimeRequestMillis = 5000;


        #region WINDOWS SERVICE STUFF

        /// <summary>
        /// Reports the status block for the handle taken from ServiceBase.ServiceHandle to the
        /// service control manager.
        /// </summary>
        [DllImport("ADVAPI32.DLL")]
        public static extern bool SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);
        /// <summary>
        /// Used as the service ExitCode; Failure is also the process exit code when Run cannot
        /// start the component.
        /// </summary>
        const int Success = 0;
        private const int Failure = -1;
        #endregion

        #endregion

        #region Properties

        private RemotedServicesDictionary RemotedServices
        {
            get { return _remotedServices; }
        }

        private Thread ServiceThread
        {
            get
            {
                return _serviceThread;
            }

            set
            {
                _serviceThread = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent sets a literal ServiceName first; the last line replaces it with the
        /// RemotingServiceName app setting, the same key ProjectInstaller reads.
        /// </summary>
        public RemotingServicesManager()
        {
            InitializeComponent();
            AutoLog = false; // don't add messages to NT Event Log
            CanShutdown = true;
            CanPauseAndContinue = false;
            CanHandleSessionChangeEvent = false;
            ServiceName = ConfigurationManager.AppSettings["RemotingServiceName"];
        }

        #endregion

        #region Methods

        protected override void OnStart(string[] args)
        {
            //this method is called when the service gets a trigger to start. 
            //Lengthy startup work is done on a separate thread, 
            //which leaves this method free to return immediately.
            RequestAdditionalTime(AdditionalTimeRequestMillis);

            // Status is reported as start-pending before the worker is created and as running
            // right after, without waiting for Run to finish.
            IntPtr handle = this.ServiceHandle;
            _serviceStatus.currentState = (int)State.SERVICE_START_PENDING;
            SetServiceStatus(handle, ref _serviceStatus);

            // Passing "debug" as the first start parameter, in any case and with surrounding
            // spaces ignored, opens the debugger prompt before the worker starts.
            if (args != null && args.Length > 0)
            {
                string flag = args[0].Trim().ToLower();
                if (flag == StartServiceInDebugModeFlagName)
                    System.Diagnostics.Debugger.Launch();
            }

            // A new worker is made only when none exists or the previous one is unstarted or
            // stopped, so a start while Run is still working launches no second thread. The thread
            // is named from ServiceName plus "Service".
            if ((ServiceThread == null) ||
                ((ServiceThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped)) != 0))
            {
                // start a polling thread
                ServiceThread = new System.Threading.Thread(Run);
                ServiceThread.Name = ServiceName + ServiceThreadNameSuffix;
                RequestAdditionalTime(AdditionalTimeRequestMillis);
                ServiceThread.Start();
            }
                        
            _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
            SetServiceStatus(handle, ref _serviceStatus);



        }

        /// <summary>
        /// Does the lengthy startup on the worker thread, or on the calling thread in -nomanager
        /// mode, resending the running state between steps. For the steps that set errMessage, the
        /// outer catch logs that readable reason instead of the wrapped exception before ending the
        /// process.
        /// </summary>
        public void Run()
        {
            IntPtr handle = this.ServiceHandle;
            _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
            SetServiceStatus(handle, ref _serviceStatus);

            string errMessage = string.Empty;
            
            try
            {
                InitializeLogging();
                
                string winServiceControllingConfiguration = ServicesNames.GetWindowsServiceName(ServicesNames.Configuration);
                // Skipped when this service is itself the one controlling configuration. Otherwise
                // an instance is fetched and disposed at once, only to prove the configuration
                // service answers.
                if (winServiceControllingConfiguration != this.ServiceName)
                {
                    try
                    {
                        using (ConfigurationFactory.GetInstance())
                        { }
                    }
                    catch (Exception configEx)
                    {
                        errMessage = String.Format("Could not start service {0} because it could not contact the Configuration Service.", this.ServiceName);
                        throw new RemotingServicesManagerException(configEx, BrariVan.Framework.ErrorHandling.ErrorCode.ComponentInitializationError, errMessage);
                    }
                }
                
                _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref _serviceStatus);

                RampComponentConfiguration.RemoteServiceName = this.ServiceName;
                
                string serviceClassName = ConfigurationManager.AppSettings["RemotingServiceClass"];

                // Type.GetType yields null for a type it cannot find, handled just below. A
                // missing RemotingServiceClass setting makes it throw instead, reaching the outer
                // catch with errMessage still empty.
                Type t = Type.GetType(serviceClassName);
                if (t == null)
                {
                    errMessage = String.Format("Could not load type: {0}", serviceClassName);
                    throw new RemotingServicesManagerException(BrariVan.Framework.ErrorHandling.ErrorCode.ComponentInitializationError, errMessage);
                }

                _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref _serviceStatus);
                
                // The cast throws if the class does not implement IRemoteServer, which also ends
                // in the outer catch.
                IRemoteServer rs = (IRemoteServer)Activator.CreateInstance(t);
                if (rs == null)
                {
                    errMessage = String.Format("Could not create instance of service {0} of type: {1}", this.ServiceName, serviceClassName);
                    throw new RemotingServicesManagerException(BrariVan.Framework.ErrorHandling.ErrorCode.ComponentInitializationError, errMessage);
                }

                _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref _serviceStatus);

                bool isErrorAlreadyReported = false;
                // Retries every 5000 milliseconds until the database reports Available, with no
                // limit on attempts. Each failed attempt is logged, with a null exception when the
                // status was merely not Available. The Windows event log gets only the first
                // failure.
                while (true)
                {
                    Exception connectivityException = null;
                    try
                    {
                        ServiceStatus databaseAvailability = DatabaseServiceManager.GetDatabaseServiceStatus();
                        if (databaseAvailability == ServiceStatus.Available)
                        {
                            ConfigurationLog.Info("Verified connectivity to: " + DatabaseServiceManager.DatabaseLocalDefaultConnectionInfo);
                            break;
                        }
                    }
                    catch (Exception exLoop)
                    {
                        connectivityException = exLoop;
                    }

                    ConfigurationLog.Error(connectivityException, string.Format("Service Management could not establish connection with database: {0}. Attempting again...", DatabaseServiceManager.DatabaseLocalDefaultConnectionInfo));
                    if (isErrorAlreadyReported == false)
                    {
                        ConfigurationLog.WindowsEventErrorForce("BrariVan! Service Management could not establish connection with database: " + DatabaseServiceManager.DatabaseLocalDefaultConnectionInfo);
                        isErrorAlreadyReported = true;

                    }

                    Thread.Sleep(DatabaseConnectivityWaitMillis);
                    _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                    SetServiceStatus(handle, ref _serviceStatus);
                }

                _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref _serviceStatus);

                // Replaces any entry from an earlier start under the same name so Add cannot throw
                // on a duplicate key.
                // Locked so a stop cannot enumerate the services while this one is added and
                // started.
                lock (RemotedServices)
                {
                    if (RemotedServices.ContainsKey(ServiceName))
                    {
                        RemotedServices.Remove(ServiceName);
                    }

                    RemotedServices.Add(ServiceName, rs);
                    rs.Start();
                }

                _serviceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref _serviceStatus);
            }
            catch (ThreadAbortException)
            {
                // A stop aborts the worker while it is still starting; that is no failure, so the
                // process is not ended.
            }
            catch (System.Exception x)
            {
                // Any other startup failure is logged and then ends the whole process with exit
                // code -1.
                RemotingServicesManagerException ex = new RemotingServicesManagerException(x, RemotingServicesManagerErrorCode.ErrorExposingServiceRemotely);
                if (ValueUtility.IsNotEmptyOrNullString(errMessage))
                {
                    ConfigurationLog.Error(errMessage);
                }
                else
                {
                    ConfigurationLog.Error( ex);
                }

                Environment.Exit(Failure);
            }
        }

        /// <summary>
        /// Builds the logging configuration from RampComponentConfiguration and hands it to Log;
        /// Run calls this before any other step.
        /// </summary>
        private void InitializeLogging()
        {
            // Initialize Logging Framework
            LoggingConfiguration cfg = RampComponentConfiguration.GetLoggingConfiguration();
            Log.Initialize(cfg);

        }
        /// <summary>
        /// Stop requests and system shutdown take the same path.
        /// </summary>
        protected override void OnStop()
        {
            this.StopServices();
        }

        protected override void OnShutdown()
        {
            this.StopServices();
        }

        /// <summary>
        /// Stops each registered component under the dictionary lock. One component's failure is
        /// logged and sets ExitCode to Failure but does not keep the others from being stopped. The
        /// worker is then aborted and cleared, so the next OnStart creates a new thread.
        /// </summary>
        private void StopServices()
        {
            RequestAdditionalTime(AdditionalTimeRequestMillis);
            try
            {
                // Reset first so only failures in this call decide the reported exit code.
                ExitCode = Success;
                // Locked so the worker cannot add or start a service while they are stopped.
                lock (RemotedServices)
                {
                    foreach (string remotedServiceName in RemotedServices.Keys)
                    {
                        try
                        {
                            IRemoteServer rs = RemotedServices[remotedServiceName];
                            if (rs != null)
                            {
                                rs.Stop();
                            }
                        }
                        catch (System.Exception x)
                        {
                            ConfigurationLog.Error(new RemotingServicesManagerException(x, RemotingServicesManagerErrorCode.StoppingRemotedServicesThreadError, string.Format("Threading error stopping {0} Windows Service", remotedServiceName)));
                            // Kept as the exit code: a component that fails to stop is reported.
                            ExitCode = Failure;
                        }
                    }
                    if (ServiceThread != null)
                    {
                        ServiceThread.Abort();
                        ServiceThread = null;
                    }
                }
            }
            catch (System.Exception x)
            {

                ConfigurationLog.Error(new RemotingServicesManagerException(x, RemotingServicesManagerErrorCode.StoppingWindowsServiceError, "Problems stopping Windows Service"));
                ExitCode = Failure;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // RemotingServicesManager
            // 
            this.ServiceName = "RemotingServicesManager";
        }

        #endregion

        #endregion


        #region Private Fields

        /// <summary>
        /// Keyed by service name; Run adds only under ServiceName, replacing any earlier entry.
        /// </summary>
        private RemotedServicesDictionary _remotedServices = new RemotedServicesDictionary();
        private System.Threading.Thread _serviceThread;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// OnStart and Run change only currentState, so the remaining fields keep their zero
        /// defaults.
        /// </summary>
        private SERVICE_STATUS _serviceStatus = new SERVICE_STATUS();
        #endregion

    }
}
