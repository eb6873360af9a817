/*
 * Carries an ActivityState with an event; the constructor sets the state once, and outside code
 * can only read it.
 */
using Torritix.GUI.Core.Constants;
using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ActivityStateEventArgs : EventArgs
    {
        public ActivityState State { get; private set; }

        public ActivityStateEventArgs(ActivityState state)
        {
            State = state;
        }
    }
}
