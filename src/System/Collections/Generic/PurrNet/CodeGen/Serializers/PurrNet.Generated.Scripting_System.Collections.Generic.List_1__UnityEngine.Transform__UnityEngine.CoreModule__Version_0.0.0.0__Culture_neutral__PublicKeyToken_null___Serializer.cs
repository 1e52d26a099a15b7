/*
 * Registers PurrNet's generic list packing for lists of Unity Transform references, so such lists
 * can be sent through the packer.
 */
using PurrNet.Packing;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByIL]
    public static class System_Collections_Generic_List_1_UnityEngine_Transform__Serializer
    {
        [global::PurrNet.Packing.RegisterPackers(-1)]
        internal static void Register()
        {
            global::PurrNet.Packing.PackCollections.RegisterList<global::UnityEngine.Transform>();
        }
    }
}
