/*
 * Tells ActiveRepositoryChanged handlers whether a repository was just opened (true) or closed.
 */
using System;

namespace Toolbox.Core.Events
{
    public class ActiveRepositoryChangedEventArgs : EventArgs
    {
        public bool IsOpen { get; }

        public ActiveRepositoryChangedEventArgs(bool isOpen)
        {
            IsOpen = isOpen;
        }
    }
}
