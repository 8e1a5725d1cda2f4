/*
 * Runs DownloadFile against a LocalHttpServer that holds a random 1 MiB + 7 byte photo and a short
 * text, each test writing into its own fresh temp folder. Multi-threaded downloads are started
 * with Start and followed through their events, which fire on worker threads. For that reason
 * counters use Interlocked, and completion is awaited with a ManualResetEvent and a 30-second
 * limit. StartSingle, resuming from a saved .cfg file, error reporting and the static name and
 * string helpers are covered as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZenneVio.RenmeVex.Utils.HttpDownload;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class DownloadFileTests : IDisposable
    {
        /// <summary>
        /// 1,048,583 bytes splits unevenly. With 3 threads, InitPackets gives 0-349526,
        /// 349527-699053 and 699054-1048582, the last packet taking the 2 extra bytes; with 2
        /// threads, the second packet takes 1 extra. Each packet is also far larger than the 64 KiB
        /// read buffer, so it arrives in several chunks.
        /// </summary>
        private readonly byte[] _source = new byte[1024 * 1024 + 7];
        private readonly LocalHttpServer _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own server and empty
        /// folder.
        /// </summary>
        public DownloadFileTests()
        {
            // The fixed seed makes the bytes the same on every run.
            new Random(7).NextBytes(_source);
            _server = new LocalHttpServer(new Dictionary<string, byte[]>
            {
                { "/photo.jpg", _source },
                { "/news", LocalHttpServer.Text("hello%20world") }
            });
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private string Target(string name)
        {
            return Path.Combine(_folder, name);
        }

        [Fact]
        public void ThreadsDownloadTheirRangesIntoOneFile()
        {
            string target = Target("photo.jpg");
            // Three threads, with the tag expected back in FileInfo.FlagTag.
            DownloadFile download = new DownloadFile(_server.BaseUrl + "photo.jpg", target, 3, "tag");
            ManualResetEvent finished = new ManualResetEvent(false);
            object finishedSender = null;
            int threadsFinished = 0, received = 0;
            download.Finished += (sender, e) => { finishedSender = sender; finished.Set(); };
            download.ThreadFinished += (sender, e) => Interlocked.Increment(ref threadsFinished);
            // Summing ReadCount over every chunk must give the full length, so no byte may be
            // counted twice or missed.
            download.DataReceived += (sender, e) => Interlocked.Add(ref received, e.ReadCount);

            download.Start();

            Assert.True(finished.WaitOne(30000));
            // Finished is raised with the DownloadFileInfo as sender, not the DownloadFile.
            Assert.Same(download.FileInfo, finishedSender);
            Assert.Equal(_source, File.ReadAllBytes(target));
            // The .bf! side file is expected to be gone once the download completes.
            Assert.False(File.Exists(target + ".bf!"));
            Assert.Equal(3, threadsFinished);
            Assert.Equal(_source.Length, received);
            Assert.Equal("tag", download.FileInfo.FlagTag);
        }

        [Fact]
        public void StartSingleDownloadsBesideOrOverAnExistingFile()
        {
            string target = Target("photo.jpg");
            File.WriteAllText(target, "old");

            // Without OverrdeFile, the existing file is left alone and the download goes to the
            // next free numbered name.
            Assert.True(new DownloadFile(_server.BaseUrl + "photo.jpg", target, null).StartSingle());
            Assert.Equal("old", File.ReadAllText(target));
            Assert.Equal(_source, File.ReadAllBytes(Target("photo(1).jpg")));

            DownloadFile download = new DownloadFile(_server.BaseUrl + "photo.jpg", target, null);
            // With OverrdeFile set, the target itself is replaced and no further numbered name is
            // used.
            download.OverrdeFile = true;
            Assert.True(download.StartSingle());
            Assert.Equal(_source, File.ReadAllBytes(target));
            Assert.False(File.Exists(Target("photo(2).jpg")));
        }

        [Fact]
        public void AStoppedDownloadIsResumedFromItsSavedInfo()
        {
            string target = Target("photo.jpg");
            DownloadFile download = new DownloadFile(_server.BaseUrl + "photo.jpg", target, 2, null);
            ManualResetEvent reached = new ManualResetEvent(false);
            ManualResetEvent stopped = new ManualResetEvent(false);
            int chunks = 0;
            // The first chunk blocks its worker thread until Stop has been called, so the download
            // halts part way with at least one chunk in. The 10-second wait keeps the thread from
            // hanging for ever if the test fails first.
            download.DataReceived += (sender, e) =>
            {
                if (Interlocked.Increment(ref chunks) == 1)
                {
                    reached.Set();
                    stopped.WaitOne(10000);
                }
            };
            download.Start();
            Assert.True(reached.WaitOne(30000));
            // Stop is expected to leave the progress in target + .cfg and no finished target file.
            download.Stop();
            stopped.Set();

            // The saved info keeps both packets and a loaded count below the full length.
            DownloadFileInfo saved = DownloadFile.CreateDownloadFile(target + ".cfg");
            Assert.Equal(2, saved.Packets.Length);
            Assert.True(saved.BlockLeftSize < _source.Length);
            Assert.False(File.Exists(target));

            // The constructor that takes the .cfg path loads the saved packets, and Start carries
            // on from them to the full file.
            DownloadFile resumed = new DownloadFile(target + ".cfg");
            ManualResetEvent finished = new ManualResetEvent(false);
            resumed.Finished += (sender, e) => finished.Set();
            resumed.Start();

            Assert.True(finished.WaitOne(30000));
            Assert.Equal(_source, File.ReadAllBytes(target));
        }

        [Fact]
        public void AWrongUrlRaisesExceptionHandle()
        {
            DownloadFile download = new DownloadFile(_server.BaseUrl + "missing.jpg", Target("missing.jpg"), 2, null);
            int exceptions = 0;
            download.ExceptionHandle += (sender, e) => exceptions++;

            download.Start();

            // The counter is read right after Start with no wait, so the test expects the 404 to
            // be reported once before Start returns. StartSingle reports the same failure by
            // returning false.
            Assert.Equal(1, exceptions);
            Assert.False(new DownloadFile(_server.BaseUrl + "missing.jpg", Target("missing.jpg"), null).StartSingle());
        }

        [Fact]
        public void GetNewFilenameNumbersTakenNames()
        {
            string photo = Target("photo.jpg");
            string noExtension = Target("photo");
            // A folder named v1.2 puts a dot in the path before a file name that has no extension.
            string inDottedFolder = Path.Combine(Directory.CreateDirectory(Target("v1.2")).FullName, "photo");
            // A name that isn't taken comes back unchanged.
            Assert.Equal(photo, DownloadFile.GetNewFilename(photo));

            File.WriteAllText(photo, "");
            File.WriteAllText(Target("photo(1).jpg"), "");
            File.WriteAllText(noExtension, "");
            File.WriteAllText(inDottedFolder, "");

            // photo.jpg and photo(1).jpg are both taken, so the number goes before the extension
            // and counts up to 2.
            Assert.Equal(Target("photo(2).jpg"), DownloadFile.GetNewFilename(photo));
            Assert.Equal(noExtension + "(1)", DownloadFile.GetNewFilename(noExtension));
            // The dot in the folder name is not taken as the file's extension, so the suffix goes
            // at the end.
            Assert.Equal(inDottedFolder + "(1)", DownloadFile.GetNewFilename(inDottedFolder));
        }

        [Fact]
        public void WebRequestGetStringDecodesTheAnswerOrReportsAFailure()
        {
            bool readStatus = false;
            // The served text hello%20world comes back decoded, with a space.
            Assert.Equal("hello world", DownloadFile.WebRequestGetString(_server.BaseUrl + "news", ref readStatus));
            Assert.True(readStatus);

            // readStatus was still true from the first call, so false here shows that the failing
            // call sets it itself.
            Assert.Equal(string.Empty, DownloadFile.WebRequestGetString(_server.BaseUrl + "missing", ref readStatus));
            Assert.False(readStatus);
        }
    }
}
