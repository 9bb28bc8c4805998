// Replacement for the SecurityDriven.Inferno library: the byte array extension of
// SecurityDriven.Inferno.Extensions that wipes key material.
using System;

namespace SecurityDriven.Inferno.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Sets every byte of the array to zero.
        /// </summary>
        public static void ClearBytes(this byte[] arr)
        {
            if (arr == null) throw new ArgumentNullException(nameof(arr));
            Array.Clear(arr, 0, arr.Length);
        }
    }
}
