// Stand-in for the DotZLib zlib wrapper: only the members the SZX loader calls, with the
// inflating handed on to the zlib in DotNetZip (Ionic.Zlib).
using System.IO;
using Ionic.Zlib;

namespace DotZLib
{
    /// <summary>
    /// Receives inflated bytes: data[startIndex .. startIndex + count).
    /// </summary>
    public delegate void DataAvailableHandler(byte[] data, int startIndex, int count);

    /// <summary>
    /// Collects zlib-compressed input through Add and inflates it on Finish, handing the whole
    /// output to DataAvailable in one call.
    /// </summary>
    public class Inflater
    {
        private readonly MemoryStream m_input = new MemoryStream();

        public event DataAvailableHandler DataAvailable;

        public void Add(byte[] data, int offset, int count)
        {
            m_input.Write(data, offset, count);
        }

        /// <summary>
        /// Throws ZlibException when the input is not a valid zlib stream.
        /// </summary>
        public void Finish()
        {
            byte[] output = ZlibStream.UncompressBuffer(m_input.ToArray());
            if (DataAvailable != null)
            {
                DataAvailable(output, 0, output.Length);
            }
        }
    }
}
