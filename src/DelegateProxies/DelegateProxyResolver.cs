/*
 * Binds each public field of a type, picked by its TypeDef row, to a delegate over the method with
 * the same row number as the field, resolved from this assembly's manifest module.
 */
namespace DelegateProxies
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.CompilerServices;
    internal class DelegateProxyResolver
    {
        internal static Module ManifestModule;
        static DelegateProxyResolver()
        {
            ManifestModule = typeof(DelegateProxyResolver).Assembly.ManifestModule;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Resolve(int typeToken)
        {
            Type type = ManifestModule.ResolveType(0x2000000 + typeToken);
            MethodInfo method;
            foreach (FieldInfo field in type.GetFields())
            {
                // Low 24 bits give the field's row; 0x6000000 retags it as a MethodDef token.
                method = (MethodInfo)ManifestModule.ResolveMethod((field.MetadataToken & 0xFFFFFF) + 0x6000000);
                field.SetValue(null, Delegate.CreateDelegate(field.FieldType, method));
            }
        }
        internal delegate void ProxyDelegate(object o);
    }
}
