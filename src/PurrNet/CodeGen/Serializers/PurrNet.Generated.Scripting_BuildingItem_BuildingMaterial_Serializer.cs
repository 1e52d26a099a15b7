/*
 * Serializes the BuildingItem.BuildingMaterial enum for PurrNet's bit packer by sending its
 * underlying int. Full writes and reads use Packer<int>. Delta writes and reads use
 * DeltaPacker<int> behind a one-bit flag that says whether a delta follows. The registration
 * method hooks all four methods into the generic packers for this enum type.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;

namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static class BuildingItem_BuildingMaterial_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::BuildingItem.BuildingMaterial value)
        {
            global::PurrNet.Packing.Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::BuildingItem.BuildingMaterial value)
        {
            int valueEnum = default;
            global::PurrNet.Packing.Packer<int>.Read(stream, ref valueEnum);
            value = (global::BuildingItem.BuildingMaterial)valueEnum;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::BuildingItem.BuildingMaterial oldValue, global::BuildingItem.BuildingMaterial value)
        {
            // Reserves one bit for the has-delta flag and keeps its position, so the flag can be
            // filled in after the delta writer reports a change.
            int wrotePosition = stream.AdvanceBits(1);
            bool wroteDelta = global::PurrNet.Packing.DeltaPacker<int>.Write(stream, (int)oldValue, (int)value);
            stream.WriteAt(wrotePosition, wroteDelta);
            // When nothing changed, rewinds to just past the flag so any bits the delta writer
            // left are overwritten, and an unchanged value costs one bit.
            if (!wroteDelta) stream.SetBitPosition(wrotePosition + 1);
            return wroteDelta;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::BuildingItem.BuildingMaterial oldValue, ref global::BuildingItem.BuildingMaterial value)
        {
            bool hasDelta = default;
            global::PurrNet.Packing.Packer<bool>.Read(stream, ref hasDelta);
            // A cleared flag means the value equals oldValue, so it is copied back without reading
            // more bits; both ends must hold the same oldValue.
            if (hasDelta)
            {
                int valueEnum = default;
                global::PurrNet.Packing.DeltaPacker<int>.Read(stream, (int)oldValue, ref valueEnum);
                value = (global::BuildingItem.BuildingMaterial)valueEnum;
            }
            else
            {
                value = oldValue;
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            PurrNet.Packing.Packer<global::BuildingItem.BuildingMaterial>.RegisterWriter(Write);
            PurrNet.Packing.DeltaPacker<global::BuildingItem.BuildingMaterial>.RegisterWriter(WriteDelta);
            PurrNet.Packing.Packer<global::BuildingItem.BuildingMaterial>.RegisterReader(Read);
            PurrNet.Packing.DeltaPacker<global::BuildingItem.BuildingMaterial>.RegisterReader(ReadDelta);
        }
    }
}
