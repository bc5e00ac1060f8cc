using System;

namespace DraveRel
{
    /// <summary>
    /// G.711 mu-law tables: pcmToMuLawMap encodes a 16-bit sample (index = sample &amp; 0xFFFF),
    /// muLawToPcmMap decodes a mu-law byte back to 16-bit PCM.
    /// </summary>
    public static class MuLawEncoder
    {
        /// <summary>
        /// Added to the magnitude before encoding so that every segment starts on a power of two.
        /// </summary>
        private const int Bias = 0x84;

        /// <summary>
        /// Largest magnitude that still fits the top segment once Bias is added.
        /// </summary>
        private const int Clip = 32635;

        public static readonly byte[] pcmToMuLawMap;

        public static readonly short[] muLawToPcmMap;

        static MuLawEncoder()
        {
            pcmToMuLawMap = new byte[65536];
            for (int i = 0; i < 65536; i++)
            {
                pcmToMuLawMap[i] = LinearToMuLaw((short)i);
            }
            muLawToPcmMap = new short[256];
            for (int i = 0; i < 256; i++)
            {
                muLawToPcmMap[i] = MuLawToLinear((byte)i);
            }
        }

        private static byte LinearToMuLaw(short sample)
        {
            int magnitude = sample;
            int sign = 0;
            if (magnitude < 0)
            {
                sign = 0x80;
                magnitude = -magnitude;
            }
            if (magnitude > Clip)
            {
                magnitude = Clip;
            }
            magnitude += Bias;

            // The segment (exponent) is the position of the highest set bit from bit 7 up.
            int exponent = 7;
            for (int mask = 0x4000; (magnitude & mask) == 0 && exponent > 0; mask >>= 1)
            {
                exponent--;
            }
            int mantissa = (magnitude >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        private static short MuLawToLinear(byte muLaw)
        {
            int value = ~muLaw & 0xFF;
            int sign = value & 0x80;
            int exponent = (value >> 4) & 0x07;
            int mantissa = value & 0x0F;
            int magnitude = (((mantissa << 3) + Bias) << exponent) - Bias;
            return (short)(sign != 0 ? -magnitude : magnitude);
        }
    }
}
