/*
 * Lets COM callers force a full garbage collection: collect, wait for finalizers, then collect
 * what they released.
 */
using System;
using System.Runtime.InteropServices;

namespace AutoMate.Utilities.v11
{
    [Guid("125F5BE6-3041-4E50-9503-F266BC8B4CC1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CLRControl
    {

        public void RunGC()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

    }
}
