// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
using System.Threading;

namespace System.IO
{
    /// <summary>Watches one file and raises the handler once the file has been quiet for the given delay.</summary>
    public class FileSystemWatcher2 : FileSystemWatcher
    {
        private readonly Timer _timer;
        private FileSystemEventArgs _lastEvent;

        private FileSystemWatcher2(string path, FileSystemEventHandler handler, int delayMilliseconds)
            : base(IO.Path.GetDirectoryName(IO.Path.GetFullPath(path)), IO.Path.GetFileName(path))
        {
            _timer = new Timer(s => handler(this, _lastEvent));
            FileSystemEventHandler changed = (s, e) =>
            {
                _lastEvent = e;
                _timer.Change(delayMilliseconds, Timeout.Infinite);
            };
            Changed += changed;
            Created += changed;
            Renamed += (s, e) => changed(s, e);
        }

        public static FileSystemWatcher2 Watch(string path, FileSystemEventHandler handler, int delayMilliseconds)
        {
            return new FileSystemWatcher2(path, handler, delayMilliseconds);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public static class FileSystemWatcherExtensions
    {
        /// <summary>Stops watching and releases the watcher.</summary>
        public static void Stop(this FileSystemWatcher watcher)
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
    }
}
