/*
 * Interface without members, implemented by DispatcherWrapper.
 */
namespace Toolbox.Core.Interfaces
{
    public interface IDispatcher
    {
    }
}
