/*
 * Core services: reloading the step-through window from a config file, and copying items to the
 * next level.
 */
using Toolbox.Core.Model;

namespace Toolbox.Core.Interfaces
{
    public interface IToolboxCore
    {
        void UpdateStepThroughDockable(string configPath);
        void TransformItems(TransformBaseParams transformParams, CrawlStrategy strategy, string levelIdRegEx);
    }
}
