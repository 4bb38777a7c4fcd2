using System;
using System.Collections.Generic;

namespace Janus.Utils
{
    public class Maths
    {
        private static readonly Dictionary<Type, bool> NUMERIC_TYPES = new Dictionary<Type, bool>
        {
            { typeof(sbyte), true },
            { typeof(byte), true },
            { typeof(short), true },
            { typeof(ushort), true },
            { typeof(int), true },
            { typeof(uint), true },
            { typeof(long), true },
            { typeof(ulong), true },
            { typeof(decimal), true },
            { typeof(float), true },
            { typeof(double), true }
        };

        private static readonly Dictionary<Type, bool> SIGNED_NUMERIC_TYPES = new Dictionary<Type, bool>
        {
            { typeof(sbyte), true },
            { typeof(short), true },
            { typeof(int), true },
            { typeof(long), true },
            { typeof(decimal), true },
            { typeof(float), true },
            { typeof(double), true }
        };

        /// <summary>
        /// Scales from one range into another
        /// </summary>
        /// <param name="raw">Input Value</param>
        /// <param name="rawMin">Input Range Min</param>
        /// <param name="rawMax">Input Range Max</param>
        /// <param name="scaledMin">Output Range Min</param>
        /// <param name="scaledMax">Output Range Max</param>
        public static float Scale(float raw, float rawMin, float rawMax, float scaledMin, float scaledMax)
        {
            // rawMax equal to rawMin gives a zero range and a division by zero, yielding infinity
            // or NaN.
            float range1 = rawMax - rawMin;
            float range2 = scaledMax - scaledMin;
            // Linear map, e.g. raw 50 in 0..100 to 0..255 gives 127.5. Values outside the input
            // range extrapolate, not clamp.
            return ((raw - rawMin) * (range2 / range1)) + scaledMin;
        }

        /// <summary>
        /// Maps raw onto scaledMin..scaledMax on a log10 curve. Raw outside rawMin..rawMax throws,
        /// whatever the message text says.
        /// </summary>
        public static double ConvertToLogarithmicDecibelScale(float raw, float rawMin, float rawMax, float scaledMin, float scaledMax)
        {
            if (raw < rawMin || raw > rawMax)
                throw new ArgumentOutOfRangeException("Input must be between 0 and 100.");

            // Define the mapping range
            double a = scaledMin; // Minimum mapped value (e.g., silence)
            double b = scaledMax; // Maximum mapped value (e.g., full volume)

            // Define the original range
            double c = rawMin; // Minimum input value (e.g., 0.02)
            // rawMax of 1 makes Log10(d) zero and the division undefined.
            double d = rawMax; // Maximum input value (e.g., 1.0)

            // Normalize input to range 0-1
            double normalized = raw / d;

            // Apply logarithmic scaling
            double mapped = a + (b - a) * (Math.Log10(normalized * (d - c) + c) / Math.Log10(d));

            return mapped;
        }

        public static double ConvertFromLogarithmicDecibelScale(double output, double rawMin, double rawMax,
            double scaledMin, double scaledMax)
        {
            double a = scaledMin; // Minimum mapped value (e.g., silence)
            double b = scaledMax; // Maximum mapped value (e.g., full volume)

            // Define the original range
            double c = rawMin; // Minimum input value (e.g., 0.02)
            double d = rawMax; // Maximum input value (e.g., 1.0)

            // Inverse of ConvertToLogarithmicDecibelScale given the same four range values.
            double normalized = (Math.Pow(10, ((output - a) / (b - a)) * (Math.Log10(d))) - c);
            normalized = normalized / (d - c);

            double mapped = normalized * d;

            return mapped;
        }

        /// <summary>
        /// e.g. 20 gives 68.0.
        /// </summary>
        public static double CelsiusToFahrenheit(int c)
        {
            return (((c * 9.0) / 5) + 32);
        }

        public static double FahrenheitToCelsius(int f)
        {
            // The cast makes 5/9 real division; integer 5/9 would be 0. e.g. 212 gives 100.0.
            return ((double)5 / 9) * (f - 32);
        }
        
        public static bool IsNumericType(Type t)
        {
            return NUMERIC_TYPES.ContainsKey(t);
        }

        public static bool IsSignedNumericType(Type t)
        {
            return SIGNED_NUMERIC_TYPES.ContainsKey(t);
        }
    }
}
