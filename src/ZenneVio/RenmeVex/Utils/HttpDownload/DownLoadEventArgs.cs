/*
 * Immutable event data for one download progress step: the file being downloaded, the start offset
 * and byte count of the chunk just read, and the number of the thread that read it. Only the
 * constructor sets the values, and read-only properties expose them.
 */
using System;

namespace ZenneVio.RenmeVex.Utils.HttpDownload
{
    public class DownLoadEventArgs : EventArgs
    {
        #region fields 

        DownloadFileInfo _downloadFileInfo;
        /// <summary>
        /// 起始位置
        /// </summary> 
        int _position;
        /// <summary>
        /// 读取字节数
        /// </summary>
        int _readCount;
        /// <summary>
        /// 线程编号
        /// </summary>
        int _threadNO;

        #endregion 

        #region property

        /// <summary>
        /// 下载的文件信息
        /// </summary>
        public DownloadFileInfo DownFileInfo
        {
            get { return _downloadFileInfo; }
        }


        /// <summary>
        /// 起始位置
        /// </summary>
        public int StartPosition
        {
            get { return _position; }
        }

        /// <summary>
        /// 读取字节数
        /// </summary>
        public int ReadCount
        {
            get { return _readCount; }
        }

        /// <summary>
        /// 线程编号
        /// </summary>
        public int ThreadNO
        {
            get { return _threadNO; }
        }
        #endregion 
        
         /// <summary>
         /// Arguments are stored exactly as given, with no null or range checks; the properties
         /// return them unchanged.
         /// </summary>
         public DownLoadEventArgs(DownloadFileInfo DownFileInfo, int nStartPostion, int nReadCount, int nThreadNO)
        {
            _downloadFileInfo = DownFileInfo;
            _position = nStartPostion;
            _readCount = nReadCount;
            _threadNO = nThreadNO;
        }
    }
}
