/*
 * Base for serializers that parse AML into a Task and decrypt its steps.
 */
namespace AutoMate.Tasks.Serializers
{
    public abstract class TaskSerializer
    {
        public abstract Task Deserialize(string AML, IPluginCoordinator pc);

        public abstract void DecryptAML(Task task, string password, IPluginCoordinator pc);
    }
}
