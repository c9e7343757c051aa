// Stand-in for the Windows service manager's ServiceController, which Mono does not implement on Linux.
// It holds only the members that the cashier window calls, and runs the service the way the README
// does: under mono-service, with a lock file in the output folder that holds the service's pid.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        private static readonly string Folder = Path.GetDirectoryName(typeof(ServiceController).Assembly.Location);
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        private string LockFile => Path.Combine(Folder, _name + ".lock");

        /// <summary>Running while the lock file names a live process, else Stopped.</summary>
        public ServiceControllerStatus Status => Pid().HasValue ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        public void Refresh()
        {
        }

        public void Start()
        {
            var start = new ProcessStartInfo("mono-service",
                string.Format("-d:\"{0}\" -l:\"{1}\" \"{2}\"", Folder, LockFile, Path.Combine(Folder, _name + ".exe")))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(start).WaitForExit();
        }

        public void Stop()
        {
            var pid = Pid();
            if (pid.HasValue)
            {
                Process.Start("kill", "-TERM " + pid.Value).WaitForExit();
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException(string.Format("The service {0} did not reach {1} in time.", _name, desiredStatus));
                }
                Thread.Sleep(250);
            }
        }

        private int? Pid()
        {
            try
            {
                var pid = int.Parse(File.ReadAllText(LockFile).Trim());
                return Process.GetProcessById(pid).HasExited ? (int?)null : pid;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
