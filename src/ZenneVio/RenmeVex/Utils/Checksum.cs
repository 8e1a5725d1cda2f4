/*
 * Computes an MD5 digest of a file's contents or of a byte array and returns it as a 32-character
 * uppercase hex string, with the dashes from BitConverter removed. The file overload reads the
 * file through a stream and catches every exception: it logs the exception with the file name and
 * returns an empty string. The byte-array overload has no catch, so errors such as a null array
 * reach the caller.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using ZenneVio.RenmeVex.LogHandler;

namespace ZenneVio.RenmeVex.Utils
{
    public static class Checksum
    {
        /// <summary>
        /// 获取文件的校验和
        /// </summary>
        /// <param name="file">文件</param>
        /// <returns>string 文件校验值型字符串，失败返回空值</returns>
        public static string GetChecksum(string file)
        {
            // Declared outside the try so the finally block can close the stream on both the
            // success and the failure path.
            FileStream fs = null;

            //创建一个MD5CryptoServiceProvider对象，用于生成校验和
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            try
            {
                //创建文件流，设置文件当前位置为起始位置
                fs = File.OpenRead(file);

                //使用md5对象的ComputeHash方法生成校验和。该hash是一个长度为16的byte[]
                byte[] retVal = md5.ComputeHash(fs);

                //将hash值转换成`-`相连的XX字符串。并替换`-`为空值
                return BitConverter.ToString(retVal).Replace("-", string.Empty);
            }
            catch (Exception e)
            {
                // An empty return value is the only failure signal the caller gets; the exception
                // itself only goes to the log.
                Trace.Error("GetChecksum error filename:" + file ,e);
                fs = null;
                return string.Empty;
            }
            finally
            {
                //关闭文件流，释放资源
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
                // The hasher is disposed on every path, including when the file could not be
                // opened.
                md5.Dispose();
            }
        }

        /// <summary>
        /// 获取内存块的校验和
        /// </summary>
        /// <param name="bData">内存块</param>
        /// <returns>string 内存块校验值型字符串，失败返回空值</returns>
        public static string GetChecksum(byte[] bData)
        {
            //创建一个MD5CryptoServiceProvider对象，用于生成校验和
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                //使用md5对象的ComputeHash方法生成校验和。该hash是一个长度为16的byte[]
                byte[] retVal = md5.ComputeHash(bData);

                //将hash值转换成`-`相连的XX字符串。并替换`-`为空值
                return BitConverter.ToString(retVal).Replace("-", string.Empty);
            }
        }
    }
}
