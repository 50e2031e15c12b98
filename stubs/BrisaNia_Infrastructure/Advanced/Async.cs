// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
using System;
using System.ComponentModel;

namespace BrisaNia_Infrastructure.Advanced
{
    public static class Async
    {
        /// <summary>Runs the work on a background thread, then the completed action on the caller's synchronization context (the UI thread when there is one).</summary>
        public static void Run(Action work, Action<object, RunWorkerCompletedEventArgs> completed)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => work();
            worker.RunWorkerCompleted += (s, e) =>
            {
                worker.Dispose();
                completed(s, e);
            };
            worker.RunWorkerAsync();
        }
    }
}
