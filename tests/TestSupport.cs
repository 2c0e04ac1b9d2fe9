using System;
using Xunit;

// FwInterfaceAsync keeps one static device, and several jobs read files from the working
// directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iTor11QALibrary.Tests
{
    static class Bytes
    {
        /// <summary>Writes a float most-significant byte first, as the board sends it.</summary>
        public static void PutFloat(byte[] data, int index, float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            b.CopyTo(data, index);
        }
    }
}
