/*
 * Writes a response stream to disk in 8 KB chunks and extracts zip archives into a folder,
 * reporting progress through callbacks. A new download enters at DownLoadZip, which creates or
 * truncates the file. A resumed download passes its own append stream to DownLoadZipStream. Both
 * paths end with the file closed. UnZip holds back its completion report until the archive is
 * closed.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace GameLauncher.File
{
    /// <summary>
    /// 文件操作: 下载 (断点续传, 进度) 与解压 (进度)
    /// </summary>
    public class FileHelper
    {
        public static readonly FileHelper Instance = new FileHelper();

        private const int BufferSize = 8192;

        public bool DirectoryIsExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileIsExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public void FileDelete(string path)
        {
            if (FileIsExists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        public string AppendFileDirectorySeparatorChar(string path)
        {
            // Trims any run of either separator and appends exactly one, so C:\Games and
            // C:\Games// both become C:\Games\.
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 把应答流写入新文件, 每写一块调用 progress(本块字节数, 总长度)
        /// </summary>
        public void DownLoadZip(Stream stream, long contentLength, Action<long, long> progress, string path)
        {
            DownLoadZipStream(stream, new FileStream(path, FileMode.Create, FileAccess.Write), contentLength, progress);
        }

        /// <summary>
        /// 把应答流续写到已打开的文件, 写完后关闭该文件
        /// </summary>
        public void DownLoadZipStream(Stream stream, FileStream fileStream, long contentLength, Action<long, long> progress)
        {
            // Disposing here also closes the caller's stream, even when Read, Write or progress
            // throws.
            using (fileStream)
            {
                byte[] buffer = new byte[BufferSize];
                int size;
                while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, size);
                    // Passes the chunk size, at most 8192, not a running total, so the caller must
                    // sum the chunks; 100000 bytes arrive in at least 13 calls.
                    progress(size, contentLength);
                }
            }
        }

        /// <summary>
        /// 解压 zip 到目标文件夹, 每解压一项调用 callback(已完成, 总数, 项名);
        /// 已完成 == 总数 只在 zip 关闭后调用一次
        /// </summary>
        public void UnZip(string zipFile, string targetDir, Action<long, long, string> callback)
        {
            long total;
            string lastName = string.Empty;
            using (ZipFile zip = new ZipFile(zipFile))
            {
                total = zip.Count;
                long done = 0;
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.Combine(targetDir, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        // Creates the parent folder for a file entry even when no directory entry
                        // for it exists or one comes later.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = System.IO.File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                    }

                    lastName = entry.Name;
                    // The pre-increment makes the last entry fail this test, so its report waits
                    // for the final call; with three entries the loop reports only 1/3 and 2/3.
                    if (++done < total)
                    {
                        callback(done, total, entry.Name);
                    }
                }
            }

            // Runs after the archive is disposed. For an empty archive the loop never runs, and
            // this is the only call, with 0 of 0.
            callback(total, total, lastName);
        }
    }
}
