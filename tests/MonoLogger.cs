using System;
using System.Runtime.CompilerServices;
using ElriBex;

namespace System.Runtime.CompilerServices
{
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DittoDirector.Tests
{
    internal static class MonoLogger
    {
        /// <summary>
        /// Under Mono the first JalriLixLogger.WriteLine throws a TypeLoadException (its file output reaches AlmeZa,
        /// whose WPF fields Mono cannot load); later calls log.  Take that first call before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Prime()
        {
            try
            {
                JalriLixLogger.WriteLine("Tests started");
            }
            catch (TypeLoadException)
            {
            }
        }
    }
}
