/*
 * Holds the managed task property that Deserialize lifts out of task AML.
 */
namespace AutoMate.Constructs.v11
{
    public class ManagedTaskConstruct
    {
        public string AMLEncryptionPassword { get; set; }
    }
}
