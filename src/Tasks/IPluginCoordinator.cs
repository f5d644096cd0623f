/*
 * Marker interface passed to the serializer methods; it declares no members.
 */
namespace AutoMate.Tasks
{
    public interface IPluginCoordinator
    {
    }
}
