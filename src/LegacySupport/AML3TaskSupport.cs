/*
 * Exposes a COM-visible entry point that parses an AML3 task string and returns its managed-task
 * properties separately from a serialized copy of the task. AML3TaskReader first ensures the
 * shared plugin coordinator exists through Initialize, then deserializes the same input up to
 * three times: to read managed properties, to decrypt with a supplied password when required, and
 * to build the step text. Results return through out parameters and an integer status code, and
 * exceptions become ErrorText.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using AutoMate.Constructs.v11;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using System.Runtime.InteropServices;
using AutoMate.Utilities.v11;

namespace AutoMate.LegacySupport
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9DA7F3EB-6B81-4FCF-B293-E16AEDE0FC25")]
    [ComVisible(true)]
    public class AML3TaskSupport
    {
        #region Class scope declarations

        /// <summary>
        /// Plugin coordinator passed to every deserialization; null until Initialize runs, then
        /// reused.
        /// </summary>
        private AutoMate.Tasks.IPluginCoordinator _Pc = null;

        /// <summary>
        /// Callers receive these as ints: 0 Unknown, 1 Success, 2 BadPassword.
        /// </summary>
        enum AML3ReaderReturnCodes 
        {
            Unknown = 0,
            Success,
            BadPassword
        }

        #endregion

        #region Classs scope methods

        /// <summary>
        /// Creates the coordinator only on the first call, so later calls keep the same instance.
        /// </summary>
        public void Initialize()
        {
            if (_Pc == null)
            {
                string strApplication = System.Environment.GetCommandLineArgs()[0];
                string strApplicationPath = Path.GetDirectoryName(strApplication);

                if (strApplication.ToLower().Contains("vstest"))
                    strApplicationPath = Directory.GetCurrentDirectory();

                _Pc = new AutoMate.Tasks.PluginCoordinator();
            }
        }

        #endregion

        #region Public API

        public int AML3TaskReader(string AML3, bool EnforcePassword, string Password, out ManagedTaskConstruct ManagedTask, out string Steps, out string ErrorText)
        {
            // Defaults are set first so every out value is defined even when an exception is
            // caught.
            ErrorText = string.Empty;
            Steps = string.Empty;
            ManagedTask = null;

            AML3ReaderReturnCodes retCode = AML3ReaderReturnCodes.Unknown;

            // When this marker file sits beside the executable, the call pauses 15 seconds before
            // any work.
            if (File.Exists(Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]) + "\\ImportUtil_Debug_WaitForDebugger.xml"))
                System.Threading.Thread.Sleep(15000);

            try
            {
                Initialize();

                Task tmpTask = null;

                using (ITaskReader sr = new AML3TaskSerializer())
                {
                    tmpTask = sr.Deserialize(AML3, _Pc);
                }

                //Note the use of Task.AMLIsEncrypted below.
                //Any Tasks that are reported as NOT being encrypted
                //are treated as if they do not have managed task properties.

                ManagedTask = tmpTask.ManagedTaskProperties;
                // Decryption runs only when enforcement is on, the task reports itself encrypted,
                // and no stored encryption password exists; otherwise the stored properties pass
                // through unchanged.
                if ((EnforcePassword) && ((tmpTask.AMLIsEncrypted) && ((ManagedTask == null) || (string.IsNullOrEmpty(ManagedTask.AMLEncryptionPassword)))))
                {
                    // A null or empty password yields BadPassword without attempting decryption.
                    if (string.IsNullOrEmpty(Password))
                        throw new TaskSerializerBadPasswordException();

                    Task tmpDecTask = null;

                    using (var sr = new AML3TaskSerializer())
                    {
                        tmpDecTask = sr.Deserialize(AML3, _Pc);
                        sr.DecryptAML(tmpDecTask, Password, _Pc);
                    }

                    if (ManagedTask == null)
                        ManagedTask = new ManagedTaskConstruct();

                    // The supplied password goes on the returned construct, which is created if
                    // the task had none.
                    ManagedTask.AMLEncryptionPassword = Password;
                }

                Task t = null;

                using (ITaskReader sr = new AML3TaskSerializer())
                {
                    t = sr.Deserialize(AML3, _Pc);
                }

                // Steps comes from a separate copy with its managed task properties removed.
                t.RemoveManagedTaskProperties();

                // The task is written to a temporary file and serialized into Steps; the file is
                // deleted afterwards.
                string tempPath = Path.GetTempFileName();

                //write to a temp file
                Uri workingUri = new Uri(tempPath);

                using (ITaskWriter sw = new AML3TaskSerializer())
                {
                    sw.WriteAs(t, workingUri);
                    Steps = sw.Serialize(t);
                }

                File.Delete(tempPath);

                retCode = AML3ReaderReturnCodes.Success;
            }
            catch (TaskSerializerBadPasswordException e)
            {
                retCode = AML3ReaderReturnCodes.BadPassword;
                ErrorText = e.Message;
            }
            catch (Exception e)
            {
                // Any exception other than a bad password leaves the return code at Unknown (0).
                ErrorText = "Unhandled exception: " + e.Message;
            }

            return (int)retCode;
        }

        #endregion
    }
}
