/*
 * Queues actions and runs them on tasks, never more than the limit at once. Execute enqueues an
 * action and starts whatever fits. Each finished run frees its slot and starts the next queued
 * action. The queue and the running count are changed only under one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brisania.Licensing.Common.Utils
{
    /// <summary>
    /// Runs at most a given number of actions at once; the other actions wait in a queue
    /// </summary>
    public class ConcurrentActionThrottler
    {
        private readonly int _maxConcurrent;
        private readonly Queue<ThrottledAction> _queue = new Queue<ThrottledAction>();
        private readonly object _lockObject = new object();
        private int _executing;

        /// <summary>
        /// A limit of zero or less starts nothing, so every action stays queued.
        /// </summary>
        public ConcurrentActionThrottler(int maxConcurrent)
        {
            _maxConcurrent = maxConcurrent;
        }

        public ThrottledAction Execute(Action action)
        {
            var throttledAction = new ThrottledAction(action);
            lock (_lockObject)
            {
                _queue.Enqueue(throttledAction);
                StartNext();
            }
            return throttledAction;
        }

        /// <summary>
        /// Callers must hold the lock. With a limit of 2 and three calls, the first two start at
        /// once and the third waits until one of them finishes.
        /// </summary>
        private void StartNext()
        {
            while (_executing < _maxConcurrent && _queue.Count > 0)
            {
                ThrottledAction next = _queue.Dequeue();
                next.State = ThrottledActionState.Executing;
                _executing++;
                Task.Factory.StartNew(() => Run(next), TaskCreationOptions.LongRunning);
            }
        }

        private void Run(ThrottledAction throttledAction)
        {
            try
            {
                throttledAction.Action();
            }
            catch (Exception exception)
            {
                // The exception is kept on the action, not rethrown, so callers read it once
                // IsExecuted is true.
                throttledAction.Exception = exception;
            }
            finally
            {
                lock (_lockObject)
                {
                    throttledAction.State = ThrottledActionState.Executed;
                    _executing--;
                    StartNext();
                }
            }
        }
    }
}
