using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ACR.JR2K
{
    /// <summary>
    /// Watches a folder for the *.jrfw files a second start writes its command line into, and
    /// raises WatchedFileChangedEnd once a file is completely written (it can be opened alone).
    /// </summary>
    public class CommandLineFileWatcher
    {
        public delegate void WatchedFileChangedEndHandler(object sender, FileSystemEventArgs e);

        public event WatchedFileChangedEndHandler WatchedFileChangedEnd;

        private const string Filter = "*.jrfw";
        private readonly FileSystemWatcher _watcher;
        private readonly HashSet<string> _pending = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineFileWatcher(string dir)
        {
            _watcher = new FileSystemWatcher(dir, Filter);
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            _watcher.Created += OnChanged;
            _watcher.Changed += OnChanged;
            _watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            lock (_pending)
            {
                if (!_pending.Add(e.FullPath)) return;
            }
            Task.Run(() =>
            {
                try
                {
                    // Up to about ten seconds for the writer to close the file.
                    for (int tries = 0; tries < 100 && File.Exists(e.FullPath); tries++)
                    {
                        try
                        {
                            using (new FileStream(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                            WatchedFileChangedEnd?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(e.FullPath), e.Name));
                            return;
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                finally
                {
                    lock (_pending) { _pending.Remove(e.FullPath); }
                }
            });
        }

        /// <summary>
        /// Deletes hand-off files left in Documents by earlier runs.
        /// </summary>
        public static void DeleteCommandLineFiles()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            foreach (string file in Directory.GetFiles(dir, Filter))
            {
                try { File.Delete(file); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
