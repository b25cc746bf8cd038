using Mitero.Helpers;

namespace Mitero.Extensions
{
    public static class ComObjectExtensions
    {
        /// <summary>
        /// Releases every COM object in the array; nulls and plain objects are skipped.
        /// </summary>
        public static void Release(this object[] objects)
        {
            ComObjectHelper.Release(objects);
        }
    }
}
