/*
 * Converts AML text to a Task and back, and decrypts an encrypted step block in place. Deserialize
 * parses the text and moves the MANAGEDTASKPROPERTIES element into a ManagedTaskConstruct, so
 * Task.AML is left with the steps. Serialize puts that element back as the first child of a copy.
 * DecryptAML works on a Task from Deserialize and replaces its ENCRYPTED element with the
 * decrypted nodes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using AutoMate.Constructs.v11;

namespace AutoMate.Tasks.Serializers
{
    public class AML3TaskSerializer : TaskSerializer, ITaskReader, ITaskWriter
    {
        private const string ManagedTaskPropertiesName = "MANAGEDTASKPROPERTIES";
        private const string EncryptionPasswordName = "AMLENCRYPTIONPASSWORD";

        public override Task Deserialize(string AML, IPluginCoordinator pc)
        {
            Task task = new Task { AML = XElement.Parse(AML) };
            XElement properties = task.AML.Element(ManagedTaskPropertiesName);

            if (properties != null)
            {
                task.ManagedTaskProperties = new ManagedTaskConstruct { AMLEncryptionPassword = (string)properties.Attribute(EncryptionPasswordName) };
                properties.Remove();
            }

            return task;
        }

        public override void DecryptAML(Task task, string password, IPluginCoordinator pc)
        {
            XElement encrypted = task.AML.Element("ENCRYPTED");
            // The decoded bytes are laid out as a 16-byte salt, a 12-byte nonce, a 16-byte tag,
            // then the ciphertext; a task with no ENCRYPTED child fails here with a null
            // reference.
            byte[] data = Convert.FromBase64String(encrypted.Value);
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), data.AsSpan(0, 16), 10000, HashAlgorithmName.SHA256, 32);
            // The plaintext is as long as the ciphertext, so a 60-byte blob yields 16 bytes.
            byte[] steps = new byte[data.Length - 44];

            try
            {
                using (AesGcm aes = new AesGcm(key, 16))
                    aes.Decrypt(data.AsSpan(16, 12), data.AsSpan(44), data.AsSpan(28, 16), steps);
            }
            catch (AuthenticationTagMismatchException)
            {
                // A wrong password derives a different key, so the tag check fails.
                throw new TaskSerializerBadPasswordException();
            }

            // The wrapper lets decrypted text with several top-level elements parse; only its
            // child nodes are inserted.
            encrypted.ReplaceWith(XElement.Parse("<STEPS>" + Encoding.UTF8.GetString(steps) + "</STEPS>").Nodes());
        }

        public string Serialize(Task task)
        {
            // Works on a copy, so the task's own AML stays without the properties element.
            XElement aml = new XElement(task.AML);

            if (task.ManagedTaskProperties != null)
            {
                XElement properties = new XElement(ManagedTaskPropertiesName);
                properties.SetAttributeValue(EncryptionPasswordName, task.ManagedTaskProperties.AMLEncryptionPassword);
                aml.AddFirst(properties);
            }

            return aml.ToString();
        }

        public void WriteAs(Task task, Uri uri)
        {
            File.WriteAllText(uri.LocalPath, Serialize(task));
        }

        public void Dispose()
        {
        }
    }
}
