using System;

namespace ZenneVio.RenmeVex.Utils.HttpDownload
{
    /// <summary>
    /// What a download needs to go on: where from, where to, and the byte range of each thread's
    /// packet with how much of it is loaded. DownloadFile saves and loads it with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class DownloadFileInfo
    {
        public DownloadFileInfo(string requestURL, string fileName)
        {
            RequestURL = requestURL;
            FileName = fileName;
        }

        public string RequestURL { get; set; }

        public string FileName { get; set; }

        public object FlagTag { get; set; }

        /// <summary>
        /// One packet a thread; null until InitPackets.
        /// </summary>
        public Packet[] Packets { get; set; }

        /// <summary>
        /// Bytes loaded so far, over all packets.
        /// </summary>
        public int BlockLeftSize { get; set; }

        /// <summary>
        /// Splits bytes 0 to length-1 into threadNumber consecutive packets; the last one takes
        /// the remainder. For example 10 bytes in 3 packets gives 0-2, 3-5 and 6-9.
        /// </summary>
        public void InitPackets(int length, int threadNumber)
        {
            int packetSize = length / threadNumber;
            Packets = new Packet[threadNumber];
            for (int i = 0; i < threadNumber; i++)
            {
                int from = i * packetSize;
                int to = i == threadNumber - 1 ? length - 1 : from + packetSize - 1;
                Packets[i] = new Packet(from, to);
            }
        }
    }
}
