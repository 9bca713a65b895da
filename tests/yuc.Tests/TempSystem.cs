using System;
using System.IO;
using Xunit;

// Static fields and environment variables are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace yuc.Tests
{
    /// <summary>
    /// A fresh folder that stands for the system drive, where Methods.WriteToLog writes its log.
    /// Silent mode keeps Methods from opening any window or message box.
    /// </summary>
    public abstract class TempSystem : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "yuc-" + Guid.NewGuid().ToString("N"));

        protected TempSystem()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("systemdrive", Root);
            Methods.firstRun = true;
            Program.silentMode = true;
        }

        protected string LogPath => Path.Combine(Root, "YUC_uninstall_log.txt");

        protected string Log => File.ReadAllText(LogPath);

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
