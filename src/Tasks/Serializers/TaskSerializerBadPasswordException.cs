/*
 * Thrown by DecryptAML when the password fails the AES-GCM authentication check.
 */
using System;

namespace AutoMate.Tasks.Serializers
{
    public class TaskSerializerBadPasswordException : Exception
    {
        public TaskSerializerBadPasswordException()
            : base("The password is wrong.")
        {
        }
    }
}
