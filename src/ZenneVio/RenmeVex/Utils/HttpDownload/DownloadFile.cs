/*
 * Downloads a URL into a temporary file named after the target with ".bf!" appended, then renames
 * it once all bytes are written. Start sends one probe request to learn the length and whether
 * byte ranges are supported, and the length is split into packets. A thread is started for each
 * unfinished packet; each fetches its byte range and writes it at that packet's offset in the
 * shared temp file. A counter incremented with Interlocked tells the last finishing thread to call
 * DownloadFinished. Stop sets a flag that the read loops check and serializes the DownloadFileInfo
 * to "<FileName>.cfg", and the one-argument constructor can load that file to continue later.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.Web;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ZenneVio.RenmeVex.Utils;
using ZenneVio.RenmeVex.LogHandler;

namespace ZenneVio.RenmeVex.Utils.HttpDownload
{
    public class DownloadFile
    {
        /// <summary>
        /// Raised after the temp file is renamed; its sender is the DownloadFileInfo, not this
        /// object.
        /// </summary>
        public event EventHandler Finished;
        /// <summary>
        /// Raised on a worker thread each time one packet finishes, before the shared finish count
        /// is checked.
        /// </summary>
        public event EventHandler ThreadFinished;
        /// <summary>
        /// Raised when the probe request fails, or when a worker request fails while the download
        /// has not been stopped.
        /// </summary>
        public event EventHandler ExceptionHandle;
        /// <summary>
        /// Invoked after each chunk is written, from whichever thread wrote it, so handlers can run
        /// on several threads at once.
        /// </summary>
        public EventHandler<DownLoadEventArgs> DataReceived;

        private DownloadFileInfo _fileInfo;
        private Thread[] _subThreads;

        /// <summary>
        /// Number of packets counted as done. It is reset by Start and incremented with Interlocked
        /// by workers and by StartSubThreads for packets that are already complete.
        /// </summary>
        private int _threadFinishedCount;
        /// <summary>
        /// Packet and thread count; InitFileDownInfo forces it to 1 when the server does not report
        /// byte-range support.
        /// </summary>
        private int _threadNumber;
        private bool _overrideFile;//是否覆盖文件
        /// <summary>
        /// 下载文件信息
        /// </summary>
        public DownloadFileInfo FileInfo
        {
            get { return _fileInfo; }
        }
        /// <summary>
        /// 是否覆盖文件
        /// </summary>
        public bool OverrdeFile
        {
            get { return _overrideFile; }
            set { _overrideFile = value; }
        }

        /// <summary>
        /// Starts true so the first Start call runs. Worker read loops poll it, and Stop sets it
        /// back to true.
        /// </summary>
        private bool _isStopped = true;

        /// <summary>
        /// A threadNumber of zero or less falls back to 5 threads.
        /// </summary>
        public DownloadFile(string requestURL, string fileName, int threadNumber, object flagTag)
        {
            _fileInfo = new DownloadFileInfo(requestURL, fileName);
            _fileInfo.FlagTag = flagTag;

            if (threadNumber <= 0)
            {
                threadNumber = 5;
            }
            _threadNumber = threadNumber;
        }

        public DownloadFile(string requestURL, string fileName, object flagTag)
        {
            _fileInfo = new DownloadFileInfo(requestURL, fileName);
            _fileInfo.FlagTag = flagTag;

            _threadNumber = 1;
        }

        /// <summary>
        /// fileName is a file written by SaveFile; packets and their LoadSize progress come from
        /// it, so Start skips the probe and continues from the saved offsets.
        /// </summary>
        public DownloadFile(string fileName)
        {
            _fileInfo = CreateDownloadFile(fileName);

            _threadNumber = _fileInfo.Packets.Length;

        }

        /// <summary>
        /// Has no effect while a download is running. Packets are null only before the first start,
        /// so a resumed download skips the probe.
        /// </summary>
        public void Start()
        {
            if (_isStopped)
            {
                _isStopped = false;
                // Cleared because StartSubThreads recounts the packets that are already complete.
                _threadFinishedCount = 0;

                bool isSuccess = true;
                if (_fileInfo.Packets == null)
                {
                    isSuccess = InitFileDownInfo();
                }

                if (!isSuccess)
                {
                    if (ExceptionHandle != null)
                    {
                        ExceptionHandle(this, EventArgs.Empty);
                    }
                    return;
                }
                StartSubThreads();
            }
        }

        /// <summary>
        /// Fetches only Packets[0] on the calling thread. Request and I/O exceptions are not caught
        /// here and reach the caller. Returns false if the probe fails or Stop is called midway.
        /// </summary>
        public bool StartSingle()
        {
            if (_isStopped)
            {
                _isStopped = false;
            }

            if (_fileInfo.Packets == null)
            {
                if (!InitFileDownInfo())
                {
                    return false;
                }
            }

            Packet packet = _fileInfo.Packets[0];
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_fileInfo.RequestURL));
            httpRequest.Timeout = 20000;
            httpRequest.ReadWriteTimeout = 20000;
            // The range runs from the first byte not yet loaded up to To, inclusive. For example,
            // From 0, LoadSize 65536 and To 99999 request bytes 65536–99999.
            httpRequest.AddRange(packet.LoadSize + packet.From, packet.To);
            using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
            {
                using (Stream sReader = response.GetResponseStream())
                {
                    // FileShare.Write lets other streams write to the same temp file at the same
                    // time, each in its own region.
                    using (FileStream writer = new FileStream(_fileInfo.FileName + ".bf!", FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                    {

                        int read = 0;
                        writer.Position = packet.From + packet.LoadSize;
                        int position = packet.From + packet.LoadSize;
                        // The loop ends when Stop is called, when the position passes To, or when
                        // the response stream returns no more data.
                        while (!_isStopped && position <= packet.To)
                        {
                            read = sReader.Read(packet.Buffer, 0, 1024 * 64);
                            if (read <= 0)
                            {
                                break;
                            }
                            writer.Write(packet.Buffer, 0, read);
                            writer.Flush();

                            packet.LoadSize += read;
                            _fileInfo.BlockLeftSize += read;

                            if (DataReceived != null)
                            {
                                // position is still the offset where this chunk starts, because it
                                // is advanced only after the event is raised. The thread number is
                                // 0 here.
                                DataReceived(this, new DownLoadEventArgs(_fileInfo, position, read, 0));
                            }

                            position += read;
                        }
                    }
                }
            }

            // When stopped, the temp file is left under its ".bf!" name and is not renamed.
            if (_isStopped)
            {
                return false;
            }

            DownloadFinished();
            return true;
        }

        /// <summary>
        /// 初始化文件下载所需信息
        /// </summary>
        /// <returns>是否成功初始信息</returns>
        private bool InitFileDownInfo()
        {
            HttpWebRequest infoRequest = (HttpWebRequest)WebRequest.Create(_fileInfo.RequestURL);
            infoRequest.Timeout = 20000;
            infoRequest.ReadWriteTimeout = 20000;
            if (infoRequest == null)
            {
                Trace.Error("URL invalid");
                return false;
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)infoRequest.GetResponse())
                {

                    long lenth = response.ContentLength;
                    // An unknown length (-1) or a length above int.MaxValue is clamped to
                    // int.MaxValue, because packet offsets are ints.
                    lenth = (lenth == -1 || lenth > int.MaxValue) ? int.MaxValue : lenth;
                    // Splitting is allowed only when the Accept-Ranges header is exactly "bytes";
                    // otherwise the whole file is one packet.
                    bool supportPartial = (response.Headers["Accept-Ranges"] != null && response.Headers["Accept-Ranges"] == "bytes");
                    if (!supportPartial)
                    {
                        _threadNumber = 1;
                    }
                    // InitPackets receives the clamped length and the final thread count; it fills
                    // the Packets array that Start and the workers index.
                    _fileInfo.InitPackets((int)lenth, _threadNumber);
                }

            }
            catch (WebException webE)
            {
                Trace.Error("download InitFileDownInfo WebException error", webE);
                return false;
            }
            catch (Exception e)
            {
                Trace.Error("download InitFileDownInfo error", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 开启所有线程 进行下载
        /// </summary>
        private void StartSubThreads()
        {
            // Slots for packets that are already complete stay null, which Stop checks before
            // joining.
            _subThreads = new Thread[_threadNumber];
            for (int i = 0; i < _threadNumber; i++)
            {
                Packet packet = _fileInfo.Packets[i];
                // A packet whose next byte lies past To is already complete and is counted without
                // a thread. For example, From 0, To 99 and LoadSize 100 give 100 > 99. If every
                // packet is complete, the download finishes right here.
                if ((packet.LoadSize + packet.From) <= packet.To)
                {
                    _subThreads[i] = new Thread(Download);
                    // The thread name carries the packet index, which Download parses back to pick
                    // its packet.
                    _subThreads[i].Name = i.ToString();
                    _subThreads[i].Start();
                }
                else if (Interlocked.Increment(ref _threadFinishedCount) == _subThreads.Length)
                {
                    DownloadFinished();
                }
            }
        }

        /// <summary>
        ///  每个线程进行下载
        /// </summary>
        private void Download()
        {
            int number = int.Parse(Thread.CurrentThread.Name);
            Packet packet = _fileInfo.Packets[number];

            Trace.Information("init http request");
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_fileInfo.RequestURL));
            httpRequest.Timeout = 20000;
            httpRequest.ReadWriteTimeout = 20000;
            httpRequest.AddRange(packet.LoadSize + packet.From, packet.To);

            // Once Stop has been called, failures are only logged and ExceptionHandle is not
            // raised.
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using (Stream sReader = response.GetResponseStream())
                    {
                        DownloadData(sReader, number, packet);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Error(String.Format("download error {0}: link:{1}", e.ToString(), _fileInfo.RequestURL));

                if (!_isStopped && ExceptionHandle != null)
                {
                    ExceptionHandle(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///  写文件
        /// </summary>
        /// <param name="sReader">请求的数据流</param>
        /// <param name="threadNO">当前线程号</param>
        /// <param name="packet">包</param>
        private void DownloadData(Stream sReader, int threadNO, Packet packet)
        {
            // Each worker opens its own stream on the shared temp file and seeks to its packet's
            // resume offset.
            using (FileStream writer = new FileStream(_fileInfo.FileName + ".bf!", FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
            {

                int read = 0;
                writer.Position = packet.From + packet.LoadSize;
                int position = packet.From + packet.LoadSize;
                while (!_isStopped && position <= packet.To)
                {
                    read = sReader.Read(packet.Buffer, 0, 1024 * 64);
                    if (read <= 0)
                    {
                        break;
                    }
                    writer.Write(packet.Buffer, 0, read);
                    writer.Flush();

                    packet.LoadSize += read;
                    // Locked because several workers add to this shared total at the same time.
                    lock (_fileInfo)
                    {
                        _fileInfo.BlockLeftSize += read;
                    }

                    if (DataReceived != null)
                    {
                        DataReceived(this, new DownLoadEventArgs(_fileInfo, position, read, threadNO));
                    }

                    position += read;
                }
            }

            // A stopped worker is not counted as finished, so DownloadFinished is not reached and
            // the temp file keeps its name.
            if (_isStopped)
            {
                return;
            }

            if (ThreadFinished != null)
            {
                ThreadFinished(this, EventArgs.Empty);
            }
            // Interlocked makes exactly one worker see the count reach the array length, so the
            // rename happens once.
            if (Interlocked.Increment(ref _threadFinishedCount) == _subThreads.Length)
            {
                DownloadFinished();
            }

        }


        /// <summary>
        /// 下载完成
        /// </summary>
        private void DownloadFinished()
        {
            // With overwrite on, the existing target is deleted, so GetNewFilename returns the
            // name unchanged. Otherwise the file gets a "(n)" suffix.
            if (_overrideFile && File.Exists(_fileInfo.FileName))
            {
                File.Delete(_fileInfo.FileName);
            }
            string newFilename = GetNewFilename(_fileInfo.FileName);
            File.Move(_fileInfo.FileName + ".bf!", newFilename);
            if (Finished != null)
            {
                Finished(_fileInfo, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Waits at most 10 ms for each running thread and does not abort them, then saves the
        /// progress to "&lt;FileName&gt;.cfg" for a later resume.
        /// </summary>
        public void Stop()
        {
            if (!_isStopped)
            {
                _isStopped = true;
                if (_subThreads != null)
                {
                    for (int i = 0; i < _subThreads.Length; i++)
                    {
                        if (_subThreads[i] != null && _subThreads[i].ThreadState == System.Threading.ThreadState.Running)
                        {
                            _subThreads[i].Join(10);
                        }
                    }
                }
                SaveFile(_fileInfo.FileName + ".cfg");
            }

        }

        /// <summary>
        /// 保存下载文件信息
        /// </summary>
        /// <param name="fileName"></param>
        private void SaveFile(string fileName)
        {
            // BinaryFormatter requires DownloadFileInfo, and everything it references, to be
            // marked serializable.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                formatter.Serialize(ms, _fileInfo);
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    ms.WriteTo(fs);
                }
            }
        }
        /// <summary>
        /// 从文件中导出文件下载信息
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DownloadFileInfo CreateDownloadFile(string fileName)
        {
            // Reads the whole saved file into memory, then deserializes the DownloadFileInfo from
            // that buffer.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] by = new byte[fs.Length];
                fs.Read(by, 0, by.Length);
                using (MemoryStream ms = new MemoryStream(by))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    return (DownloadFileInfo)formatter.Deserialize(ms);
                }
            }
        }

        /// <summary>
        /// Looks for the last dot only within the file-name part, so dots in folder names are
        /// ignored. For example, if "C:\d\a.zip" exists it tries "C:\d\a(1).zip", then "(2)", and
        /// so on. With no dot, "(i)" is appended to the end.
        /// </summary>
        public static string GetNewFilename(string filename)
        {
            if (File.Exists(filename))
            {
                string name = filename;
                int i = 0;
                int index = filename.LastIndexOf('.', filename.Length - 1, Path.GetFileName(filename).Length);
                do
                {
                    i++;
                    if (index < 1)
                    {
                        name = filename + "(" + i + ")";
                    }
                    else
                    {
                        name = filename.Substring(0, index) + "(" + i.ToString() + ")" + filename.Substring(index);
                    }
                }
                while (File.Exists(name));
                return name;
            }
            return filename;
        }

        /// <summary>
        /// On success readStatus is true and the UTF-8 body is returned URL-decoded. If the request
        /// fails, readStatus is false and an empty string is returned.
        /// </summary>
        public static string WebRequestGetString(string URL, ref bool readStatus)
        {
            string data = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(URL));
                request.Timeout = 25000;
                request.ReadWriteTimeout = 25000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream reader = response.GetResponseStream())
                    {
                        using (StreamReader readerSR = new StreamReader(reader, Encoding.UTF8))
                        {
                            data = readerSR.ReadToEnd();
                            // URL decoding turns "+" into spaces and %XX escapes into characters.
                            data = HttpUtility.UrlDecode(data);
                            readStatus = true;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                readStatus = false;
                Trace.Error("link:{0} WebRequestGetString error : {1}", URL, webEx);
            }
            catch (Exception e)
            {
                readStatus = false;
                Trace.Error("link:{0} WebRequestGetString error : {1}", URL, e);
            }
            return data;
        }
    }
}
