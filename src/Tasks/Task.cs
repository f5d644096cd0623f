using System.Xml.Linq;
using AutoMate.Constructs.v11;

namespace AutoMate.Tasks
{
    public class Task
    {
        /// <summary>
        /// The task's root element with its steps; the managed task properties are held apart.
        /// </summary>
        public XElement AML { get; set; }

        public ManagedTaskConstruct ManagedTaskProperties { get; set; }

        public bool AMLIsEncrypted
        {
            get { return AML.Element("ENCRYPTED") != null; }
        }

        public void RemoveManagedTaskProperties()
        {
            ManagedTaskProperties = null;
        }
    }
}
