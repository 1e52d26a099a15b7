/*
 * Registers a type hash for the IHealthy interface with PurrNet's network register; no readers or
 * writers are registered for it.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;

namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static class IHealthy_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            global::PurrNet.Packing.NetworkRegister.Hash(typeof(global::IHealthy).TypeHandle);
        }
    }
}
