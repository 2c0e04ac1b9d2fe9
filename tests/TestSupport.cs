using System;
using System.IO;
using Xunit;

// FwInterfaceAsync keeps one static device, and several jobs read files from the working
// directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iTor11QALibrary.Tests
{
    /// <summary>
    /// Switches the working directory for a test and back; a new temporary one is removed after.
    /// </summary>
    sealed class WorkingDirectory : IDisposable
    {
        readonly string old = Directory.GetCurrentDirectory();
        readonly string temporary;

        public WorkingDirectory(string path = null)
        {
            if (path == null)
            {
                temporary = path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(path);
            }
            Directory.SetCurrentDirectory(path);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(old);
            if (temporary != null)
            {
                Directory.Delete(temporary, true);
            }
        }
    }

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
