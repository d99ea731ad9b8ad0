using System;

namespace Selmetra.Thermography.LibSupport1
{
    // The packed-array operations of the native SIMD helpers, done element by element.
    internal partial class SIMDHelpers
    {
        private static SIMDFunctions simdFunctions;

        private static SIMDFunctions SIMDFunctionsInitialize()
        {
            return new SIMDFunctions();
        }

        public static unsafe void PackedShorts_SwapBytes(void* buffer, int numElements)
        {
            ushort* p = (ushort*)buffer;
            for (int i = 0; i < numElements; i++)
                p[i] = (ushort)((p[i] << 8) | (p[i] >> 8));
        }

        public static unsafe void PackedFloats_IncrementByValue(float* values, int numValues, float value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] += value;
        }

        public static unsafe void PackedFloats_SubtractValue(float* values, int numValues, float value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] -= value;
        }

        public static unsafe void PackedFloats_MultiplyByValue(float* values, int numValues, float value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] *= value;
        }

        public static unsafe void PackedFloats_DivideByValue(float* values, int numValues, float value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] /= value;
        }

        public static unsafe void PackedFloats_MakeAllValuesMoreOrEqualTo(float* values, int numValues, float value)
        {
            for (int i = 0; i < numValues; i++)
                if (values[i] < value)
                    values[i] = value;
        }

        // Overwrites each float with the int bits of its floor, in place.
        public static unsafe void PackedFloats_Convert2IntsByRoundingDown(float* values, int numValues)
        {
            for (int i = 0; i < numValues; i++)
                *(int*)(values + i) = (int)Math.Floor(values[i]);
        }

        public static unsafe void PackedDoubles_IncrementByValue(double* values, int numValues, double value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] += value;
        }

        public static unsafe void PackedDoubles_SubtractValue(double* values, int numValues, double value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] -= value;
        }

        public static unsafe void PackedDoubles_MultiplyByValue(double* values, int numValues, double value)
        {
            for (int i = 0; i < numValues; i++)
                values[i] *= value;
        }

        public static unsafe void PackedDoubles_MakeAllValuesMoreOrEqualTo(double* values, int numValues, double value)
        {
            for (int i = 0; i < numValues; i++)
                if (values[i] < value)
                    values[i] = value;
        }
    }

    // The native helpers' table of the functions chosen for the processor; one implementation here.
    internal class SIMDFunctions
    {
    }
}
