/*
 * Releases the runtime callable wrapper of each COM object passed in, skipping nulls and ordinary
 * managed objects, and doing nothing for a null array.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Mitero.Helpers
{
    public static class ComObjectHelper
    {
        [DebuggerStepThrough]
        public static void Release(params object[] list)
        {
            if (list == null)
            {
                return;
            }
            foreach (var obj in list)
            {
                if (obj != null && Marshal.IsComObject(obj))
                {
                    Marshal.ReleaseComObject(obj);
                }
            }
        }
    }
}
