/*
 * Holds a static flag that starts false and an empty initialization method.
 */
namespace Runtime
{
    internal class ModuleInitializer
    {
        private static bool initialized = false;
        /// <summary>
        /// NoInlining stops the runtime from inlining this empty method into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }
    }
}
