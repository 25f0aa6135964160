/*
 * Stand-in for Windows' ADVAPI32.DLL: the one entry point that RemotingServicesManager imports.
 * There is no Windows service control manager here, so every status report is accepted.
 */

/* Accepts the status report; non-zero is the Win32 success value. */
int SetServiceStatus(void *serviceStatusHandle, void *serviceStatus)
{
    return 1;
}
