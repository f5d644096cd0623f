/*
 * Writer contract that renders a Task as AML text or writes it to a file URI.
 */
using System;

namespace AutoMate.Tasks.Serializers
{
    public interface ITaskWriter : IDisposable
    {
        void WriteAs(Task task, Uri uri);

        string Serialize(Task task);
    }
}
