/*
 * Computes and compares SHA-256 hashes through one shared static hash instance.
 */
using System;
using System.Linq;
using UnityEngine;
namespace Telranex
{
    public class HashUtils
    {
        static System.Security.Cryptography.HashAlgorithm hashProvider = new System.Security.Cryptography.SHA256CryptoServiceProvider();

        /// <summary>
        /// SHA-256 has a 256-bit output, so this returns 32.
        /// </summary>
        public static int HashSizeByte() => hashProvider.HashSize / 8;

        public static byte[] Compute(byte[] inputData)
        {
            return hashProvider.ComputeHash(inputData);
        }

        public static byte[] Compute(int inputData)
        {
            // Hashes the four bytes BitConverter produces, in the machine's byte order.
            return Compute(BitConverter.GetBytes(inputData));
        }

        public static bool Compare(byte[] hash1, byte[] hash2)
        {
            // A null hash or hashes of different lengths are treated as unequal. Otherwise the
            // bytes are compared one by one.
            if (hash1 == null || hash2 == null || hash1.Length != hash2.Length)
            {
                return false;
            }

            return hash1.SequenceEqual(hash2);
        }
    }
}
