/*
 * Exercises FileHelper against a local TestServer on port 18091 that serves 100000 seeded random
 * bytes, inside a per-test temporary folder that Dispose deletes. DownLoad runs one request,
 * optionally from a byte offset, sums the chunk sizes reported to progress and checks that each
 * report carries the response length. The tests cover a fresh download, a resumed download
 * appended to a 30000-byte prefix, and extraction of a small zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GameLauncher.File;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GameLauncher.Tests
{
    public class FileHelperTests : IDisposable
    {
        private const string Url = "http://127.0.0.1:18091/client.zip";
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly byte[] body = new byte[100000];

        public FileHelperTests()
        {
            Directory.CreateDirectory(dir);
            // The fixed seed 7 makes the body identical in every run.
            new Random(7).NextBytes(body);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private long DownLoad(long startPos, Action<Stream, long, Action<long, long>> write)
        {
            long read = 0;
            using (new TestServer("http://127.0.0.1:18091/", body))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                // AddRange(30000) sends Range: bytes=30000-, which TestServer answers with the
                // remaining 70000 bytes.
                if (startPos > 0) request.AddRange(startPos);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    write(response.GetResponseStream(), response.ContentLength, (cv, mv) =>
                    {
                        // ContentLength is the length of this response, so on resume it is 70000,
                        // not the full 100000.
                        Assert.Equal(response.ContentLength, mv);
                        read += cv;
                    });
                }
            }

            return read;
        }

        [Fact]
        public void NewDownLoadWritesTheServedBytesWithProgress()
        {
            string path = Path.Combine(dir, "client.zip");

            long read = DownLoad(0, (stream, length, progress) => FileHelper.Instance.DownLoadZip(stream, length, progress, path));

            Assert.Equal(body, System.IO.File.ReadAllBytes(path));
            Assert.Equal(body.Length, read);
        }

        [Fact]
        public void ResumedDownLoadAppendsTheRestAndClosesTheFile()
        {
            string path = Path.Combine(dir, "client.zip");
            System.IO.File.WriteAllBytes(path, body.Take(30000).ToArray());
            FileStream fileStream = new FileStream(path, FileMode.Append, FileAccess.Write);

            long read = DownLoad(fileStream.Length, (stream, length, progress) => FileHelper.Instance.DownLoadZipStream(stream, fileStream, length, progress));

            // CanWrite turns false once the stream is disposed, which shows that DownLoadZipStream
            // closed the caller's stream.
            Assert.False(fileStream.CanWrite);
            Assert.Equal(body, System.IO.File.ReadAllBytes(path));
            // Only the appended part is counted: 100000 − 30000 = 70000.
            Assert.Equal(body.Length - 30000, read);
        }

        [Fact]
        public void UnZipWritesEveryEntryAndEndsOnceAfterTheLast()
        {
            string source = Path.Combine(dir, "source");
            Directory.CreateDirectory(Path.Combine(source, "Data"));
            System.IO.File.WriteAllText(Path.Combine(source, "version.ini"), "1.0.2");
            System.IO.File.WriteAllBytes(Path.Combine(source, "Data", "level0"), body);
            string zipFile = Path.Combine(dir, "client.zip");
            new FastZip().CreateZip(zipFile, source, true, null);
            // Gives the target a trailing separator, e.g. ending in client\.
            string target = FileHelper.Instance.AppendFileDirectorySeparatorChar(Path.Combine(dir, "client"));
            var calls = new List<long[]>();

            FileHelper.Instance.UnZip(zipFile, target, (done, total, name) =>
            {
                // The completion report must see both files fully written.
                if (done == total)
                {
                    Assert.Equal(body, System.IO.File.ReadAllBytes(Path.Combine(target, "Data", "level0")));
                    Assert.Equal("1.0.2", System.IO.File.ReadAllText(Path.Combine(target, "version.ini")));
                }
                calls.Add(new[] { done, total });
            });

            // Exactly one report has done equal to total, and the next assert checks that it is
            // the last.
            Assert.Single(calls, c => c[0] == c[1]);
            Assert.Equal(calls.Last()[0], calls.Last()[1]);
        }
    }
}
