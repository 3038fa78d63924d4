/*
 * Holds the update server's version, download URL, zip size and MD5 in one shared instance.
 * GetVersionInfo fills them from the JSON at the VersionInfoUrl setting. It has to run before the
 * getters or CheckVersion, which otherwise see empty strings and size 0.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using LitJson;

namespace GameLauncher.Version
{
    /// <summary>
    /// 从更新服务器读取版本信息, 并与已安装的客户端比较
    /// </summary>
    public class VersionManager
    {
        public static readonly VersionManager Instance = new VersionManager();

        /// <summary>
        /// 游戏客户端已在运行时跳过版本检查
        /// </summary>
        public bool SkipVersion { get; set; }

        private string version = string.Empty;
        private string downLoadUrl = string.Empty;
        private long zipFileSize;
        private string zipHashCode = string.Empty;

        /// <summary>
        /// 读取更新服务器的版本信息; 服务器不可达或应答无法解析时信息为空
        /// </summary>
        public void GetVersionInfo()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["VersionInfoUrl"]);
                // Sets a ten-second limit on GetResponse; a timeout throws and goes to the catch.
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    JsonData info = JsonMapper.ToObject(reader.ReadToEnd());
                    version = (string)info["version"];
                    downLoadUrl = (string)info["url"];
                    // Converting through ToString accepts the size as either a JSON number or a
                    // quoted number.
                    zipFileSize = Convert.ToInt64(info["size"].ToString());
                    zipHashCode = (string)info["md5"];
                }
            }
            catch (Exception)
            {
                // Resets all four fields, so a parse that failed partway, e.g. after reading
                // version, leaves no mix of old and new values.
                version = downLoadUrl = zipHashCode = string.Empty;
                zipFileSize = 0;
            }
        }

        public string GetDownLoadURL()
        {
            return downLoadUrl;
        }

        public long GetZipFileSize()
        {
            return zipFileSize;
        }

        public string GetZipHashCode()
        {
            return zipHashCode;
        }

        /// <summary>
        /// 读取已安装客户端的 version.ini, 与服务器版本不同时返回 true
        /// </summary>
        public bool CheckVersion(string versionFile, ref string value)
        {
            value = System.IO.File.ReadAllText(versionFile).Trim();
            // Uses exact ordinal comparison on the trimmed text, so any other text, older or
            // newer, returns true; value returns the installed text to the caller.
            return value != version;
        }
    }
}
