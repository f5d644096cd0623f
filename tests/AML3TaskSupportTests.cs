/*
 * Tests AML3TaskSupport.AML3TaskReader through one helper, covering return codes, the managed-task
 * password, the steps text and the error text for plain, encrypted and non-XML input, and tests
 * that CLRControl.RunGC frees unreferenced objects.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AutoMate.Constructs.v11;
using AutoMate.LegacySupport;
using AutoMate.Utilities.v11;
using Xunit;

namespace AutoMate.Tests
{
    public class AML3TaskSupportTests
    {
        // <STEP1/><STEP2/> encrypted with the password "secret".
        private const string Encrypted = "<ENCRYPTED>D8O0CsT83EZ90mxFlagmX1zkZxGdpa3ZNTlZgtvllNgEHm852d/riubuovDTBJN/aRWiHzyN2VMG7Gy8</ENCRYPTED>";

        private static int Read(string aml, bool enforcePassword, string password, out ManagedTaskConstruct managedTask, out string steps, out string errorText)
        {
            return new AML3TaskSupport().AML3TaskReader(aml, enforcePassword, password, out managedTask, out steps, out errorText);
        }

        [Fact]
        public void ReadsManagedPropertiesAndStepsWithoutThem()
        {
            string tempDir = Directory.CreateTempSubdirectory().FullName;
            string oldTempDir = Environment.GetEnvironmentVariable("TMPDIR");
            // Points TMPDIR at a fresh empty directory so the test can check that reading leaves
            // no files there; it is restored before the asserts.
            Environment.SetEnvironmentVariable("TMPDIR", tempDir);

            int code = Read("<TASK><MANAGEDTASKPROPERTIES AMLENCRYPTIONPASSWORD=\"kept\"/><STEP1/><STEP2/></TASK>", true, null, out var managedTask, out var steps, out var errorText);

            Environment.SetEnvironmentVariable("TMPDIR", oldTempDir);
            Assert.Empty(Directory.GetFileSystemEntries(tempDir));
            Directory.Delete(tempDir);

            Assert.Equal(1, code);
            Assert.Equal("kept", managedTask.AMLEncryptionPassword);
            // The properties element is gone from the steps output; carriage returns are dropped
            // so the check holds with any line ending.
            Assert.Equal("<TASK>\n  <STEP1 />\n  <STEP2 />\n</TASK>", steps.Replace("\r", ""));
            Assert.Equal("", errorText);
        }

        /// <summary>
        /// Without stored properties, a correct password comes back as the managed password, while
        /// a wrong or empty one gives code 2 and no managed task; with a stored password, an empty
        /// entry still gives code 1 and the stored value; without enforcement the code is 1 and
        /// there is no password.
        /// </summary>
        [Theory]
        [InlineData("", true, "secret", 1, "secret")]
        [InlineData("", true, "wrong", 2, null)]
        [InlineData("", true, "", 2, null)]
        [InlineData("<MANAGEDTASKPROPERTIES AMLENCRYPTIONPASSWORD=\"stored\"/>", true, "", 1, "stored")]
        [InlineData("", false, "", 1, null)]
        public void ChecksThePasswordOfEncryptedTasks(string managed, bool enforcePassword, string password, int expectedCode, string expectedPassword)
        {
            int code = Read("<TASK>" + managed + Encrypted + "</TASK>", enforcePassword, password, out var managedTask, out var steps, out var errorText);

            Assert.Equal(expectedCode, code);
            Assert.Equal(expectedPassword, managedTask?.AMLEncryptionPassword);
            // Code 2 carries the bad-password exception message.
            Assert.Equal(code == 2 ? "The password is wrong." : "", errorText);
            // On success the steps output still holds the ENCRYPTED element as given; on failure
            // it does not.
            Assert.Equal(code == 1, steps.Contains(Encrypted));
        }

        [Fact]
        public void ReportsTextThatIsNotXmlAsUnknown()
        {
            int code = Read("not xml", false, null, out var managedTask, out var steps, out var errorText);

            Assert.Equal(0, code);
            // A parse failure comes back as code 0 with an error text instead of being thrown.
            Assert.StartsWith("Unhandled exception: ", errorText);
        }

        [Fact]
        public void RunGCCollectsWhatNothingHolds()
        {
            WeakReference unheld = MakeUnheld();

            new CLRControl().RunGC();

            Assert.False(unheld.IsAlive);
        }

        /// <summary>
        /// Kept out of line so no reference to the new object lingers in the test method's frame
        /// and keeps it alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference MakeUnheld()
        {
            return new WeakReference(new object());
        }
    }
}
