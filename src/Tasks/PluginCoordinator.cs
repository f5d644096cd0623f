/*
 * Empty implementation of IPluginCoordinator that adds no members of its own.
 */
namespace AutoMate.Tasks
{
    public class PluginCoordinator : IPluginCoordinator
    {
    }
}
