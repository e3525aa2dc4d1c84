/*
 * Packs and unpacks a 64-bit integer as two 32-bit halves.
 */
using UnityEngine;
namespace Telranex
{
    public class ConvertUtils
    {
        public static void ToInts(long value, out int leftPart, out int rightPart)
        {
            // The upper 32 bits go to leftPart and the lower 32 bits to rightPart, each
            // reinterpreted as a signed int.
            leftPart = (int)(value >> 32);
            rightPart = (int)(value & 0xFFFFFFFF);
        }

        public static long ToLong(int leftPart, int rightPart)
        {
            // rightPart is cast to uint so a negative value is not sign-extended. For example, -1
            // would otherwise set all 64 bits and wipe out leftPart.
            return (long)leftPart << 32 | (uint)rightPart;
        }
    }
}
