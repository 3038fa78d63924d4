/*
 * Launcher startup. Before the base startup runs, it hooks assembly resolution so two libraries
 * can be loaded from embedded resource bytes. It then scans running "GameClient" processes; if
 * one's module path contains the fixed marker, it tells the version manager to skip its check, and
 * it fetches version info. After the base startup, a second copy of the launcher shows a notice
 * and shuts down. A token helper can fill the shared StartUpParams from a web response, using a
 * plain string search instead of a JSON parser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Windows;
using GameLauncher.Version;

namespace GameLauncher
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow.ShowLauncherUI passes this to StartGame, so each entry becomes a "-key value"
        /// game argument. Dictionary.Add throws on a duplicate key, so filling it a second time
        /// fails.
        /// </summary>
        internal static Dictionary<string, string> StartUpParams = new Dictionary<string, string>();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before anything else, so that a failed load of either embedded library
            // during the rest of startup reaches the resolver below.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            Process[] processes = Process.GetProcessesByName("GameClient");
            const string pathMatch = "CF94399tkxsGameClient";
            foreach (var p in processes)
            {
                FileVersionInfo versionInfo;
                // Reading MainModule of a process of another bitness or higher privilege throws
                // Win32Exception; such processes are skipped rather than ending the scan.
                try
                {
                    versionInfo = p.MainModule.FileVersionInfo;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    continue;
                }
                if (versionInfo != null && versionInfo.FileName.Contains(pathMatch))
                {
                    VersionManager.Instance.SkipVersion = true;
                    break;
                }
            }

            VersionManager.Instance.GetVersionInfo();
            base.OnStartup(e);
            // The count includes this process, so a result above one means another copy is
            // running. By then the process scan and version fetch above have already run.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName)).Length>1)
            {
                MessageBox.Show("程序运行中...", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Current.Shutdown();
            }

        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Matching is by substring of the requested full name, so a name such as
            // "ICSharpCode.SharpZipLib, Culture=neutral" matches. Returning null lets the runtime
            // raise its normal load failure.
            ResourceManager resourceManager = new ResourceManager("GameLauncher.Properties.Resources",
                Assembly.GetExecutingAssembly());

            if (args.Name.Contains("SharpZipLib"))
            {
                return Assembly.Load((byte[]) resourceManager.GetObject("ICSharpCode_SharpZipLib"));
            }

            if (args.Name.Contains("LitJSON"))
            {
                return Assembly.Load((byte[])resourceManager.GetObject("LitJSON"));
            }

            return null;
        }

        private void GetToken(string url)
        {
            // A null or empty URL leaves StartUpParams untouched.
            if (string.IsNullOrEmpty(url)) return;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Stream responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    StreamReader reader = new StreamReader(responseStream, System.Text.Encoding.UTF8);
                    string jsonResult = reader.ReadToEnd();
                    responseStream.Close();

                    // Stripping all double quotes turns "uid":"42" into uid:42, which is the shape
                    // GetJsonValue splits on ':' and ','.
                    jsonResult = jsonResult.Replace("\"", string.Empty);
                    StartUpParams.Add("uid", GetJsonValue(jsonResult, "uid"));
                    StartUpParams.Add("skey", GetJsonValue(jsonResult, "skey"));
                    StartUpParams.Add("exts", GetJsonValue(jsonResult, "accessToken"));
                    StartUpParams.Add("is_adult", GetJsonValue(jsonResult, "is_adult"));
                }
            }
        }

        /// <summary>
        /// Finds the first occurrence of key anywhere in the text, takes the text up to the next
        /// comma (or the end), splits it on ':' and returns the second piece without trailing
        /// braces. For example, {uid:42,skey:ab} with key "skey" gives "skey:ab}", then "ab". A
        /// missing key gives an empty string, and a value containing ':' is cut at that colon.
        /// </summary>
        private string GetJsonValue(string json, string key)
        {
            int nIndex = json.IndexOf(key);
            if (nIndex < 0) return string.Empty;

            int nLength = json.Substring(nIndex).IndexOf(',');
            if (nLength < 0)
            {
                nLength = json.Length - nIndex;
            }
            string[] values = json.Substring(nIndex, nLength).Split(':');
            if (values.Length > 1)
            {
                return values[1].TrimEnd('}');
            }
            return string.Empty;
        }
    }
}
