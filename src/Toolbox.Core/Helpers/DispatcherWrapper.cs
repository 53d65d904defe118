/*
 * Empty class implementing the member-less IDispatcher interface.
 */
using Toolbox.Core.Interfaces;

namespace Toolbox.Core.Helpers
{
    public class DispatcherWrapper : IDispatcher
    {
    }
}
