/*
 * Reader contract that turns AML text into a Task, given a plugin coordinator.
 */
using System;

namespace AutoMate.Tasks.Serializers
{
    public interface ITaskReader : IDisposable
    {
        Task Deserialize(string AML, IPluginCoordinator pc);
    }
}
