/*
 * Registers PurrNet's generic list packing for List<BuildingItem.BuildingMaterial> during packer
 * registration, so such lists can be written and read by the packer.
 */
using PurrNet.Packing;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByIL]
    public static class System_Collections_Generic_List_1_BuildingItem_BuildingMaterial__Serializer
    {
        [global::PurrNet.Packing.RegisterPackers(-1)]
        internal static void Register()
        {
            global::PurrNet.Packing.PackCollections.RegisterList<global::BuildingItem.BuildingMaterial>();
        }
    }
}
