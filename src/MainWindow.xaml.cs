/*
 * Drives the launcher window. The constructor loads the install paths from a per-user registry
 * key, or picks a drive and writes them there. InitLogic then decides whether to download the
 * client zip or start the game directly. Downloading runs on a worker thread that resumes a
 * partial file with a range request, checks its MD5 against the version manager, unzips it and
 * retries on failure. Progress callbacks update the UI through Dispatcher.Invoke with cached
 * delegates. An embedded browser watches navigations; when a login servlet URL appears, it fetches
 * that URL's JSON and starts the game with the parsed values. registryDict holds the paths every
 * step reads, so it must be filled before InitLogic runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using GameLauncher.File;
using GameLauncher.Utility;
using GameLauncher.Version;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using GameLauncher.Utility.Utils;
using GameLauncher.Web;

namespace GameLauncher
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Binary units: 1024^3 still fits in int before widening to long.
        /// </summary>
        private static readonly long _gb = 1024*1024*1024;
        private static readonly long _mb = 1024*1024;
        private static readonly long _kb = 1024;


        private string remoteUrlZip;

        private const string GB = "GB";
        private const string MB = "MB";
        private const string KB = "KB";
        private const string B = "B";

        /// <summary>
        /// Picks the largest unit the size reaches and formats with two decimals. For example,
        /// 1572864 is 1.5 MB and gives "1.50MB"; 512 gives "512B". The "f2" format uses the current
        /// culture's decimal separator.
        /// </summary>
        internal string GetDiskUnit(long size)
        {
            if (size >= _gb)
            {
                return ((float)size / _gb).ToString("f2") + GB;
            }
            else if (size >= _mb)
            {
                return ((float)size / _mb).ToString("f2") + MB;
            }
            else if (size >= _kb) return ((float)size / _kb).ToString("f2") + KB;
            else return size.ToString() + B;
        }

        internal const string APP_REGISTRY_KEY_PATH = @"SOFTWARE\DranoroStudio\CF94399tkxsGame";
        internal const string DOWNLOAD_FILE = "DOWNLOAD_FILE";
        internal const string EXE_FILE = "EXE_FILE";
        internal const string VERSION_FILE = "VERSION_FILE";
        internal const string WORK_FOLDER = "WORK_FOLDER";

        /// <summary>
        /// Holds every value name found under the registry key, mapped to its data, not just the
        /// four constants. Callers cast entries to string and index directly, so a missing name
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, object> registryDict = new Dictionary<string, object>();

        /// <summary>
        /// 写入应用程序设置注册表表项
        /// </summary>
        private void WriteKeyToRegistry(string driveLetter)
        {
            // All four paths hang off one folder under the drive root, and the download file is
            // that folder path plus ".zip". InitLogic relies on this when it tests
            // Path.GetDirectoryName(exeFile) + ".zip". driveLetter is expected to end with a
            // separator, as DriveInfo.Name does.
            var paramsFolder = driveLetter + "Dranoro\\CF9\\CF94399tkxsGameClient";
            var paramsFile = driveLetter + "Dranoro\\CF9\\CF94399tkxsGameClient.zip";
            var paramsExeFile = driveLetter + "Dranoro\\CF9\\CF94399tkxsGameClient\\GameClient.exe";
            var paramsVersionFile = driveLetter + "Dranoro\\CF9\\CF94399tkxsGameClient\\version.ini";

            var appRegistry = Registry.CurrentUser;
            // CreateSubKey opens the key or creates it. The values are written to the registry and
            // mirrored into registryDict so the rest of the session reads them from memory.
            appRegistry = appRegistry.CreateSubKey(APP_REGISTRY_KEY_PATH);

            if (appRegistry != null)
            {
                appRegistry.SetValue(WORK_FOLDER, paramsFolder);
                appRegistry.SetValue(DOWNLOAD_FILE, paramsFile);
                appRegistry.SetValue(EXE_FILE, paramsExeFile);
                appRegistry.SetValue(VERSION_FILE, paramsVersionFile);
                registryDict[WORK_FOLDER] = paramsFolder;
                registryDict[DOWNLOAD_FILE] = paramsFile;
                registryDict[EXE_FILE] = paramsExeFile;
                registryDict[VERSION_FILE] = paramsVersionFile;
            }
        }

        /// <summary>
        /// 查询注册表表项
        /// </summary>
        /// <returns></returns>
        private bool SearchRegistryKey()
        {

            // Returns false when the key is absent or has no values, which makes the constructor
            // choose a drive afresh. Add throws on a name already in registryDict, so the
            // dictionary must be empty before this runs.
            RegistryKey appRegistry = Registry.CurrentUser.OpenSubKey(APP_REGISTRY_KEY_PATH);
            if (appRegistry == null) return false;

            string[] appList = appRegistry.GetValueNames();
            if (appList == null) return false;
            if (appList.Length == 0) return false;
            foreach (var appName in appList)
            {
                object pathName = appRegistry.GetValue(appName);
                registryDict.Add(appName, pathName);
            }

            return true;
        }

        /// <summary>
        /// Shows the download panel and then starts the worker thread. If the version manager gave
        /// no URL, a message is shown and no download starts.
        /// </summary>
        private void GotoDownLoad()
        {
            DownLoadGrid.Visibility = Visibility.Visible;
            Thread.Sleep(1000);

            if (string.IsNullOrEmpty(remoteUrlZip))
            {
                MessageBox.Show("没有下载地址!");
                return;
            }

            StartDownLoad();
        }


        /// <summary>
        /// Counts failed attempts of the current download and is reset by StartDownLoad. With the
        /// limit of 3, a failing download is retried three times before the window closes.
        /// </summary>
        private int _tryCount = 0;

        private int _tryConnectCount = 3;

        private void ShowWindow(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ShowLauncherWindow();
        }

        /// <summary>
        /// webbrowserOnNew is created by WBReplace when the window loads, so this must not run
        /// before that.
        /// </summary>
        private void ShowLauncherWindow()
        {
            WindowState = WindowState.Normal;
            Show();
            webbrowserOnNew.ShowWB();
            Activate();
        }

        /// <summary>
        /// Delegate instances are created once in the constructor, so each Dispatcher.Invoke from
        /// the worker thread reuses the same instance.
        /// </summary>
        private delegate void InvokeMethod();

        private delegate void InvokeProgressMethod(long maxValue, long curValue);

        private InvokeMethod invokeReady;

        private InvokeMethod invokeLauncherUI;

        private InvokeMethod invokeUnZipText;

        private InvokeMethod invokeDownLoadText;

        private InvokeMethod invokeClose;

        private InvokeProgressMethod invokeUnZipProgress;

        private InvokeProgressMethod invokeDownLoadProgress;


        /// <summary>
        /// Frees the GDI handle that Bitmap.GetHbitmap allocates; the handle is not released
        /// otherwise.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true, EntryPoint = "DeleteObject")]
        static extern bool DeleteObject(IntPtr hObj);

        /// <summary>
        /// 转换图片为ImageSource格式给image使用
        /// </summary>
        /// <param name="bm"></param>
        /// <returns></returns>
        private BitmapSource DynamicSetImgSource(Bitmap bm)
        {
            //转换为ImageSource
            IntPtr ip = bm.GetHbitmap();
            // Int32Rect.Empty converts the whole bitmap. The handle is deleted only after the
            // BitmapSource has been built from it.
            BitmapSource bitmapSource =
                Imaging.CreateBitmapSourceFromHBitmap(
                    ip, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            //释放hBitmap所占用的非托管内存，不然图片会越来越大
            DeleteObject(ip);


            return bitmapSource;
        }


        public MainWindow()
        {
            
            InitializeComponent();
            DownLoadingBarImg.ImageSource = DynamicSetImgSource(Properties.Resources.loading_Bar);
            DownLoadingImg.ImageSource = DynamicSetImgSource(Properties.Resources.DownLoading);
            LauncherBgImg.ImageSource = DynamicSetImgSource(Properties.Resources.launcherBg);


            invokeReady = InvokeReady;
            invokeLauncherUI = InvokeLauncherUI;
            invokeUnZipText = InvokeUnZipText;
            invokeDownLoadText = InvokeDownLoadText;
            invokeUnZipProgress = InvokeUnZipProgress;
            invokeDownLoadProgress = InvokeDownLoadProgress;
            invokeClose = InvokeClose;
            // Stored registry values are used as they are. Otherwise a drive comes from
            // QueryUsableDisk, with CheckDisk as a fallback. If neither gives a drive, the early
            // return leaves registryDict empty and skips the Loaded handlers below.
            if (!SearchRegistryKey())
            {
                string diskLetter = Disk.QueryUsableDisk();
                if (string.IsNullOrEmpty(diskLetter))
                {
                    DriveInfo tempDrive;
                    Disk.CheckDisk(out tempDrive);
                    if (tempDrive != null)
                    {
                        diskLetter = tempDrive.Name;
                    }
                    else
                    {
                        MessageBox.Show("没有找到可用的(写入、读取、删除)数据的盘符或盘符可用空间小于1G空间!");
                        return;
                    }
                }
                registryDict.Clear();
                WriteKeyToRegistry(diskLetter);
             
            }

            // Attached once the window has loaded. A left-button press anywhere drags the window,
            // and Alt+F4 is marked handled so the shortcut does not close it. With Alt held, the
            // key is reported through SystemKey rather than Key.
            this.Loaded += (s, e) =>
            {
                this.MouseDown += delegate(object s1, MouseButtonEventArgs e1)
                {
                    if (e1.LeftButton == MouseButtonState.Pressed) this.DragMove();
                };

                this.KeyDown +=(s2,e2)=>
                {
                    if (ModifierKeys.Alt == Keyboard.Modifiers && e2.SystemKey==Key.F4)
                    {
                        e2.Handled = true;
                    }
                };
            };
        }

        /// <summary>
        /// Starts the game with App.StartUpParams and closes this window. Unlike the browser login
        /// path, the process returned here is not kept in _gameProcess.
        /// </summary>
        private void ShowLauncherUI()
        {
            DownLoadGrid.Visibility = Visibility.Hidden;
            StartGame(App.StartUpParams);
            this.Close();
        }

        /// <summary>
        /// A new Thread is a foreground thread by default, so it keeps the process alive until the
        /// download work ends.
        /// </summary>
        private void StartDownLoad()
        {
            _tryCount = 0;
            Thread t = new Thread(DoDownLoad);
            t.Start();
        }

        /// <summary>
        /// Produces lowercase hex without dashes: bytes 0A FF give "0A-FF", then "0aff". This must
        /// match the format of GetZipHashCode for the comparison in DoDownLoad to succeed. Errors
        /// are shown and rethrown, so inside DoDownLoad they land in its catch and count as a
        /// retry.
        /// </summary>
        private string MD5Stream(string filePath)
        {
            try
            {
                var file = System.IO.File.OpenRead(filePath);
                byte[] retVal = MD5.Create().ComputeHash(file);
                file.Close();
                return BitConverter.ToString(retVal).Replace("-", String.Empty).ToLower();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// 进行下载操作
        /// </summary>
        private void DoDownLoad()
        {
            // Each attempt deletes and recreates the work folder, discarding any earlier partial
            // unzip. The zip sits beside the folder, not inside it, so a partial zip survives for
            // resume.
            var workDir = (string) registryDict[WORK_FOLDER];
            if (FileHelper.Instance.DirectoryIsExists(workDir))
            {
                Directory.Delete(workDir, true);
            }

            Directory.CreateDirectory(workDir);

            var downLoadPath = (string) registryDict[DOWNLOAD_FILE];
            //启用断点续传
            FileStream tempFileStream = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream stream = null;
            try
            {
                // An existing zip is opened for append; its current length is the offset to resume
                // from.
                bool isExists = FileHelper.Instance.FileIsExists(downLoadPath);
                if (isExists)
                    tempFileStream = new FileStream(downLoadPath, FileMode.Append, FileAccess.Write);

                request = (HttpWebRequest)WebRequest.Create(remoteUrlZip);
                // A partial file that already has the expected full size is not requested again;
                // control goes straight to the MD5 check.
                if (tempFileStream != null && VersionManager.Instance.GetZipFileSize() == tempFileStream.Length)
                {
                    tempFileStream.Close();
                    tempFileStream.Dispose();
                    tempFileStream = null;
                }
                else
                {
                    // Connect and each read are limited to 10 seconds; a timeout throws and enters
                    // the retry path.
                    request.Timeout = 10000;
                    request.ReadWriteTimeout = 10000;
                    if (tempFileStream != null)
                    {
                        // AddRange(n) requests bytes from n to the end. For example, 3000000 bytes
                        // on disk sends "Range: bytes=3000000-", and ContentLength is then only
                        // the remaining bytes.
                        request.AddRange(tempFileStream.Length);
                    }
                    response = (HttpWebResponse)request.GetResponse();
                    // A ContentLength of -1 means the length is unknown. In that case nothing is
                    // written, and the MD5 check runs on whatever is already on disk.
                    if (response.ContentLength > -1)
                    {
                        stream = response.GetResponseStream();
                        if (tempFileStream != null)
                        {
                            // On a retry that resumes, the maximum from the earlier attempt is
                            // kept, so the bar's scale stays the full size instead of shrinking to
                            // the remainder.
                            if (maxDownLoadValue == 0)
                            {
                                maxDownLoadValue = response.ContentLength;
                            }
                            FileHelper.Instance.DownLoadZipStream(stream, tempFileStream, response.ContentLength, OnProgress);
                            // Cleared after the hand-off, so the catch block below no longer
                            // closes this stream.
                            tempFileStream = null;
                        }
                        else
                        {
                            maxDownLoadValue = response.ContentLength;
                            FileHelper.Instance.DownLoadZip(stream, response.ContentLength, OnProgress, downLoadPath);
                        }
                        stream.Close();
                        stream.Dispose();
                        response.Close();
                    }
                }
                request.Abort();
                request = null;
                // Hashes the file on disk, whether it was just downloaded, resumed or already
                // complete.
                var md5 = MD5Stream(downLoadPath);


                if (VersionManager.Instance.GetZipHashCode().Equals(md5))
                {
                    // The target directory gets a trailing separator. OnUnZip reports each step
                    // and, on the last one, deletes the zip and starts the game.
                    FileHelper.Instance.UnZip(downLoadPath, FileHelper.Instance.AppendFileDirectorySeparatorChar(workDir),
                        OnUnZip);
                }
                else
                {
                    // A mismatch deletes the zip so the next attempt starts from byte zero, and
                    // curDownLoadValue is reset so the bar restarts. The retry is a recursive call
                    // on the same worker thread.
                    FileHelper.Instance.FileDelete((string) registryDict[DOWNLOAD_FILE]);
                    MessageBox.Show("游戏程序 Zip文件 MD5校验失败!!");
                    // The post-increment compares the old count: values 0, 1 and 2 retry, and 3
                    // closes the window.
                    if (_tryCount++ >= _tryConnectCount)
                    {
                        MessageBox.Show("已超出最大重连次数，请重新打开应用程序！");
                        // Closing must run on the UI thread, so the worker thread marshals it
                        // through the dispatcher.
                        this.Dispatcher.Invoke(DispatcherPriority.Send, invokeClose);
                        return;
                    }
                    Thread.Sleep(2000);
                    curDownLoadValue = 0;
                    DoDownLoad();
                }
            }
            catch (Exception)
            {
                // Releases whatever the failed attempt had opened before retrying, so the zip file
                // is not left locked by an append stream.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
                if (response != null)
                {
                    response.Close();
                    response = null;
                }

                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                if (tempFileStream != null)
                {
                    tempFileStream.Close();
                    tempFileStream.Dispose();
                    tempFileStream = null;
                }


                // Checked before the increment, so failures at counts 0, 1 and 2 show "1/3", "2/3"
                // and "3/3" and retry, and the next failure closes the window.
                if (_tryCount >= _tryConnectCount)
                {
                    MessageBox.Show("已超出最大重连次数，请重新打开应用程序！");
                    this.Dispatcher.Invoke(DispatcherPriority.Send, invokeClose);
                    return;
                }

                _tryCount++;
                MessageBox.Show(string.Format("出现异常!尝试重连接:{0}/{1}", _tryCount, _tryConnectCount));


                if (_tryCount <= _tryConnectCount)
                {
                    Thread.Sleep(2000);
                    DoDownLoad();
                }
            }
        }

        private void InvokeClose()
        {
            this.Close();
        }

        private void InvokeReady()
        {
            label.Content = "准备完成!";
        }

        private void InvokeLauncherUI()
        {
            ShowLauncherUI();
        }

        private void InvokeUnZipText()
        {
            textBlock.Text = "正在解压微端，请稍后...";
        }

        private void InvokeUnZipProgress(long maxValue, long curValue)
        {
            bar1.Maximum = maxValue;
            bar1.Value = curValue;
        }

        private void InvokeDownLoadText()
        {
            textBlock.Text = "正在下载微端，请稍后...";
        }

        private void InvokeDownLoadProgress(long maxValue, long curValue)
        {
            bar1.Maximum = maxValue;
            bar1.Value = curValue;
        }


        /// <summary>
        /// Called from the unzip on the worker thread. When curvalue reaches maxValue, the zip is
        /// deleted, "ready" is shown and, after a one-second pause, ShowLauncherUI runs on the UI
        /// thread. Note that the progress delegate takes (max, current), the reverse of this
        /// callback's order.
        /// </summary>
        private void OnUnZip(long curvalue, long maxValue, string name)
        {
            if (curvalue == maxValue)
            {
                FileHelper.Instance.FileDelete((string) registryDict[DOWNLOAD_FILE]);
                this.Dispatcher.Invoke(DispatcherPriority.Render, invokeReady);
                Thread.Sleep(1000);
                this.Dispatcher.Invoke(DispatcherPriority.Render, invokeLauncherUI);
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Render, invokeUnZipText);
                this.Dispatcher.Invoke(DispatcherPriority.Render, invokeUnZipProgress, maxValue, curvalue);
            }
        }


        private long curDownLoadValue = 0;
        private long maxDownLoadValue = 0;

        /// <summary>
        /// cv is added to a running total, so it is treated as the bytes received since the last
        /// call. For example, two 4096-byte chunks give 8192. mv is ignored; the bar's maximum
        /// comes from maxDownLoadValue.
        /// </summary>
        private void OnProgress(long cv, long mv)
        {
            curDownLoadValue += cv;
            this.Dispatcher.Invoke(DispatcherPriority.Render, invokeDownLoadText);
            this.Dispatcher.Invoke(DispatcherPriority.Render, invokeDownLoadProgress, maxDownLoadValue, curDownLoadValue);
        }


        /// <summary>
        /// Set only by the browser login path; TickHandler polls it to bring the launcher back when
        /// the game exits.
        /// </summary>
        private Process _gameProcess;

        /// <summary>
        /// Builds a windowed command line sized to the desktop minus the taskbar, then appends each
        /// argument. For example, a 1920x1080 desktop with a 40 px taskbar and uid 42 gives
        /// "-screen-fullscreen 0 -screen-width 1920 -screen-height 1040 -uid 42 ". The executable
        /// path comes from registryDict.
        /// </summary>
        private Process StartGame(Dictionary<string, string> arguments)
        {
            Process gameProcess = new Process();
            System.Text.StringBuilder sbCommandLine = new System.Text.StringBuilder(2048);
            sbCommandLine.AppendFormat("-screen-fullscreen 0 -screen-width {0} -screen-height {1} ", DpiArea.Desktop.Width,
                DpiArea.Desktop.Height - DpiArea.TaskBarHeight);
            foreach (var argument in arguments)
            {
                sbCommandLine.AppendFormat("-{0} {1} ", argument.Key, argument.Value);
            }
            gameProcess.StartInfo.FileName =(string) registryDict[EXE_FILE];
            gameProcess.StartInfo.UseShellExecute = true;
            gameProcess.StartInfo.Arguments = sbCommandLine.ToString();
            gameProcess.Start();

            return gameProcess;
        }






        /// <summary>
        /// Counts CheckStatus calls and passes (count, max) to the callback on each one. When the
        /// count equals maxCount, it resets to zero and signals the AutoResetEvent passed as the
        /// state object. The state must be an AutoResetEvent, or the cast throws.
        /// </summary>
        private class StatusChecker
        {
            private int invokeCount;
            private int maxCount;
            private Action<int, int> action;

            public StatusChecker(int count, Action<int, int> callBack)
            {
                invokeCount = 0;
                maxCount = count;
                action = callBack;
            }

            public void SetMaxCount(int count)
            {
                maxCount = count;
            }

            public void SetAction(Action<int, int> callBack = null)
            {
                action = callBack;
            }

            public void CheckStatus(Object stateInfo)
            {
                AutoResetEvent autoEvent = (AutoResetEvent) stateInfo;
                invokeCount++;
                action?.Invoke(invokeCount, maxCount);
                if (invokeCount == maxCount)
                {
                    invokeCount = 0;
                    autoEvent.Set();
                }
            }
        }

        /// <summary>
        /// Killing the launcher's own process also stops foreground threads such as a running
        /// download, which would otherwise keep the process alive after the window closes.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            Process currentProcess = Process.GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.Kill();
            }
        }

        /// <summary>
        /// A leftover zip means an interrupted download, so that download resumes. If the
        /// executable and version file both exist, the game starts directly when SkipVersion is set
        /// or CheckVersion returns false; otherwise the client is downloaded. Any other state
        /// downloads from scratch.
        /// </summary>
        private void InitLogic(object sender, EventArgs e)
        {
            var exeFile = (string)registryDict[EXE_FILE];
            var versionFile = (string)registryDict[VERSION_FILE];
            remoteUrlZip = VersionManager.Instance.GetDownLoadURL();
            if (FileHelper.Instance.FileIsExists(Path.GetDirectoryName(exeFile) + ".zip"))
            {
                GotoDownLoad();
            }
            else if (FileHelper.Instance.FileIsExists(exeFile) && FileHelper.Instance.FileIsExists(versionFile))
            {
                if (VersionManager.Instance.SkipVersion)
                {
                    ShowLauncherUI();
                }
                else
                {
                    string value = string.Empty;
                    if (VersionManager.Instance.CheckVersion(versionFile, ref value))
                    {
                        GotoDownLoad();
                    }
                    else
                    {
                        ShowLauncherUI();
                    }
                }

                return;
            }
            else GotoDownLoad();
        }

        /// <summary>
        /// Every second, if the tracked game process has exited, it clears the reference and shows
        /// the launcher window again.
        /// </summary>
        private void TickHandler()
        {
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(1000);
            dt.Tick += (object sender, EventArgs e) =>
            {
                if (_gameProcess != null)
                {
                    if (_gameProcess.HasExited)
                    {
                        _gameProcess = null;
                        ShowLauncherWindow();
                    }
                }
            };
            dt.Start();
        }

        private string gameDataUrl = "https://pay.example/servlet/QiHooLoginServlet";
        private List<string> builtInWebSiteUrl = new List<string>
        {
             "http://wzzs.wan.360.cn/mini/login.html",
             "http://wzzs.wan.360.cn/mini/register.html",
             "http://wzzs.wan.360.cn/mini/zonelist.html"
        };

        private bool _isStart = false;
        private WebbrowserOnNewWindow webbrowserOnNew;

        /// <summary>
        /// _isStart ensures the browser wrapper and its two event handlers are created and attached
        /// once only.
        /// </summary>
        private void WBReplace()
        {
            if (!_isStart)
            {
                webbrowserOnNew=new WebbrowserOnNewWindow(new System.Windows.Forms.WebBrowser(), IEcontainer);
                webbrowserOnNew.InitialShow();
                webbrowserOnNew.NewNavigate += OnNewNavigate;
                webbrowserOnNew.BeforeNewWindow += OnNewWindowBeforeNewWindow;
                _isStart = true;

            }
        }
        /// <summary>
        /// For a navigation to the servlet prefix, it requests the same URL with "&amp;format=json"
        /// appended and starts the game from the JSON values. The JSON keys differ from those
        /// GetToken reads: qid feeds uid, server_id feeds skey and isAdult feeds is_adult. The
        /// request is synchronous inside the navigation event.
        /// </summary>
        private void OnNewNavigate(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent)
        {
            if (webBrowserUrl.Url.StartsWith(gameDataUrl))
            {
                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(webBrowserUrl.Url+"&format=json");
                // 获取响应内容
                using (HttpWebResponse myWebResponse = (HttpWebResponse)myWebRequest.GetResponse())
                {
                    Stream responseStream = myWebResponse.GetResponseStream();
                    if (responseStream != null)
                    {
                        StreamReader reader = new StreamReader(responseStream, System.Text.Encoding.UTF8);
                        string jsonResult = reader.ReadToEnd();
                        responseStream.Close();
                    
                        jsonResult = jsonResult.Replace("\"", string.Empty);
                        var cmdParams = new Dictionary<string, string>();
                        cmdParams.Add("uid", GetJsonValue(jsonResult, "qid"));
                        cmdParams.Add("skey", GetJsonValue(jsonResult, "server_id"));
                        cmdParams.Add("exts", GetJsonValue(jsonResult, "accessToken"));
                        cmdParams.Add("is_adult", GetJsonValue(jsonResult, "isAdult"));
                        _gameProcess = StartGame(cmdParams);
                        // After the game starts, the browser goes to the logout address, which
                        // leads back to the login page for the next sign-in.
                        webbrowserOnNew.WB.Navigate("http://login.360.cn/?op=logout&destUrl=http%3A%2F%2Fwzzs.wan.360.cn%2Fmini%2Flogin.html%3F");

                    }
                }
            }
        }

        /// <summary>
        /// Same parsing as App.GetJsonValue, with the same first-match and colon-splitting
        /// behaviour.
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

        /// <summary>
        /// 不再这里执行逻辑,放在 InitLogic 内
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Creates the embedded browser and hides both panels; InitLogic decides which panel to
            // show.
            WBReplace();
            DownLoadGrid.Visibility = Visibility.Hidden;
            LauncherGrid.Visibility = Visibility.Hidden;

        }

        private void OnNewWindowBeforeNewWindow(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent)
        {
            // Only the listed pages are opened in the embedded browser; for any other URL, no
            // navigation is made here.
            if (builtInWebSiteUrl.Contains(webBrowserUrl.Url))
            {
                webbrowserOnNew.WB.Navigate(webBrowserUrl.Url);
            }
            else
            {
                var newWindowUri = new Uri(webBrowserUrl.Url);
            }

        }

        private void OnMinizedWindow(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void HideTaskBar()
        {
        }

        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
