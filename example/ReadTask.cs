/*
 * Reads the task file named by the first argument, using the optional second argument as a
 * password that is enforced only when given, prints each result, then runs the GC.
 */
#:project ../src/LegacySupport.csproj
using AutoMate.LegacySupport;
using AutoMate.Utilities.v11;

string? password = args.Length > 1 ? args[1] : null;
int code = new AML3TaskSupport().AML3TaskReader(File.ReadAllText(args[0]), password != null, password, out var managedTask, out var steps, out var errorText);

Console.WriteLine("Return code: " + code);
Console.WriteLine("Encryption password: " + managedTask?.AMLEncryptionPassword);
Console.WriteLine("Steps: " + steps);
Console.WriteLine("Error: " + errorText);

new CLRControl().RunGC();
