/*
 * Runs VersionManager.Instance against TestServer, which returns the same body for any path, so
 * the request to the configured URL receives it. Both tests share that singleton, so each one sets
 * its own state by calling GetVersionInfo before asserting.
 */
using System.IO;
using System.Text;
using GameLauncher.Version;
using Xunit;

namespace GameLauncher.Tests
{
    public class VersionManagerTests
    {
        // App.config 的 VersionInfoUrl 指向这里
        private const string Prefix = "http://127.0.0.1:18090/";

        [Fact]
        public void ServedVersionInfoIsReadAndComparedWithVersionIni()
        {
            // The keys match those GetVersionInfo reads; size is a JSON number here.
            const string info = "{\"version\":\"1.0.2\",\"url\":\"http://127.0.0.1:18090/client.zip\",\"size\":123456,\"md5\":\"0123456789abcdef0123456789abcdef\"}";
            using (new TestServer(Prefix, Encoding.UTF8.GetBytes(info)))
            {
                VersionManager.Instance.GetVersionInfo();
            }

            Assert.Equal("http://127.0.0.1:18090/client.zip", VersionManager.Instance.GetDownLoadURL());
            Assert.Equal(123456L, VersionManager.Instance.GetZipFileSize());
            Assert.Equal("0123456789abcdef0123456789abcdef", VersionManager.Instance.GetZipHashCode());

            string versionFile = Path.GetTempFileName();
            string value = string.Empty;
            // Trim removes the trailing line break, so this equals the served 1.0.2 and
            // CheckVersion returns false.
            System.IO.File.WriteAllText(versionFile, "1.0.2\r\n");
            Assert.False(VersionManager.Instance.CheckVersion(versionFile, ref value));
            System.IO.File.WriteAllText(versionFile, "1.0.1");
            Assert.True(VersionManager.Instance.CheckVersion(versionFile, ref value));
            Assert.Equal("1.0.1", value);
            System.IO.File.Delete(versionFile);
        }

        [Fact]
        public void UnreadableOrUnreachableServerLeavesTheInfoEmpty()
        {
            // The non-JSON body makes JsonMapper throw, so the catch clears every field.
            using (new TestServer(Prefix, Encoding.UTF8.GetBytes("<html>not json</html>")))
            {
                VersionManager.Instance.GetVersionInfo();
            }

            Assert.Equal(string.Empty, VersionManager.Instance.GetDownLoadURL());

            // The server is disposed by now, so this request fails to connect and also ends in the
            // catch.
            VersionManager.Instance.GetVersionInfo();

            Assert.Equal(string.Empty, VersionManager.Instance.GetDownLoadURL());
            Assert.Equal(string.Empty, VersionManager.Instance.GetZipHashCode());
        }
    }
}
