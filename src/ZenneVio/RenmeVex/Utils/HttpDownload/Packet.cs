using System;

namespace ZenneVio.RenmeVex.Utils.HttpDownload
{
    /// <summary>
    /// One thread's share of a download: bytes From to To, both included, of which LoadSize are
    /// loaded.
    /// </summary>
    [Serializable]
    public class Packet
    {
        [NonSerialized]
        private byte[] _buffer;

        public Packet(int from, int to)
        {
            From = from;
            To = to;
        }

        public int From { get; set; }

        public int To { get; set; }

        public int LoadSize { get; set; }

        /// <summary>
        /// Read buffer of 64 KiB. It is not saved, and is made again for a packet loaded back
        /// from a file.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                if (_buffer == null)
                {
                    _buffer = new byte[1024 * 64];
                }
                return _buffer;
            }
        }
    }
}
