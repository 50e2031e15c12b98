/*
 * Tracks one queued action and its progress. The throttler moves State from Queued to Executing to
 * Executed and stores any exception the action threw.
 */
using System;

namespace Brisania.Licensing.Common.Utils
{
    public class ThrottledAction
    {
        internal Action Action { get; }

        public ThrottledActionState State { get; internal set; }

        public Exception Exception { get; internal set; }

        public bool IsExecuted
        {
            get { return State == ThrottledActionState.Executed; }
        }

        internal ThrottledAction(Action action)
        {
            Action = action;
            State = ThrottledActionState.Queued;
        }
    }
}
