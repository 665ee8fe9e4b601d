/*
 * Runs as an update launcher: on construction it reads a sibling config to pick fileType, asks a
 * web API whether a newer version than ver exists, and then either starts the main program and
 * exits or downloads the new package. The download runs in a background response callback that
 * streams the zip into a FileDownload folder and updates DownloadBytes and TotalBytes as it goes.
 * When it ends, Complete hands the file to a separate unzip helper and the process exits. The
 * window is its own DataContext, so each property setter raises PropertyChanged to refresh
 * bindings.
 */
using HttpHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Update
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private WebClient client;
        /// <summary>
        /// Shared lock around the speed sample in InitSpeed, so the byte difference and the new
        /// baseline are taken together.
        /// </summary>
        private static object syncObject = new object();
        private string _downloadUrl;
        private long _downloadBytes;
        private long _totalBytes;
        private bool _isDownloading;
        private double _speed;
        private bool _isCompleted;
        private string _fileName;

        /// <summary>
        /// Version of this install: it is sent to the server in the query URL, compared with the
        /// server's ver, and passed to the main program as its first argument.
        /// </summary>
        private double ver = 1.27;
        /// <summary>
        /// Set to 1 only when the config text contains that exact add element; otherwise it stays
        /// 0. It is passed to the main program as its second argument.
        /// </summary>
        public int fileType = 0;
        private mainfile mainFile = null;

        /// <summary>
        /// Shape of the server's JSON reply, filled by Json.NET from properties with matching
        /// names; url is the package to download and info is shown to the user.
        /// </summary>
        public class mainfile
        {
            public int id { get; set; }
            public double ver { get; set; }
            public string url { get; set; }
            public string info { get; set; }
        }

        /// <summary>
        /// Byte count at the previous speed sample; InitSpeed subtracts it from DownloadBytes to
        /// get the bytes transferred since then.
        /// </summary>
        private long downloadedBytes = 0;

        /// <summary>
        /// Chunk size for each read in the download loop: 102400 bytes.
        /// </summary>
        private int readBytes = 1024 * 100;

        private double progress = 0;
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            // The config check is a plain substring match on the file text, so different spacing
            // or attribute order leaves fileType at 0.
            if(File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\UnZiper.exe.config"))
            {
                string sConfig = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\UnZiper.exe.config");
                if(sConfig.Contains("<add key=\"file\" value=\"1\"/>"))
                {
                    fileType = 1;
                }
            }
            // Runs synchronously inside the constructor, so the network call and any dialogs
            // happen before the window is shown; if no update is taken, the process exits here.
            CheckUpdate();
        }

        private void CheckUpdate()
        {
            if (CheckeUpdate())
            {
                StartDown();

            }
            else
            {
                StartExe();
                // Exit follows StartExe even when starting the main program failed, so the updater
                // does not stay open in this branch.
                System.Environment.Exit(System.Environment.ExitCode);
            }
        }

        /// <summary>
        /// Returns true only when the server reports a higher version and the user answers Yes. An
        /// empty reply returns false silently, and any exception from the request or the JSON shows
        /// a failure message and returns false. For example, with ver 1.27 and a server ver of 1.3,
        /// the prompt shows 1.30 and 1.27.
        /// </summary>
        public bool CheckeUpdate()
        {
            string json = "";
            try
            {
                json = HttpHelper.Http.GetHtml(new HttpItem()
                {
                    URL = "http://jd.updates.example/WebApi/GetMainFileVer/" + ver,
                    Encoding = Encoding.UTF8
                }).Html;
                if (String.IsNullOrEmpty(json))
                    return false;
                mainFile = JsonConvert.DeserializeObject<mainfile>(json);
                if (mainFile.ver > ver)
                {
                    if (MessageBox.Show($"最新版本为:{mainFile.ver.ToString("0.00")}" + "\r\n" + "当前版本为" + ver.ToString("0.00") + "\r\n" + "是否进行更新？", "确认更新", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        MessageBox.Show("本次更新内容如下：" + "\r\n" + mainFile.info);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("检测更新失败！");
            }
            return false;
        }

        public string DownloadUrl
        {
            get { return _downloadUrl; }
            set
            {
                _downloadUrl = value;
                OnPropertyChanged("DownloadUrl");
            }
        }

        /// <summary>
        /// Assigning Progress = 0 does not fix the shown value; it only raises PropertyChanged for
        /// Progress so bindings re-read its computed getter.
        /// </summary>
        public long DownloadBytes
        {
            get { return _downloadBytes; }
            set
            {
                _downloadBytes = value;
                OnPropertyChanged("DownloadBytes");
                Progress = 0;
            }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
            set
            {
                _totalBytes = value;
                OnPropertyChanged("TotalBytes");
            }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                _isDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        public double Progress
        {
            // Percentage rounded down from the byte counts: 51200 of 102400 bytes gives 50.
            get { return Math.Floor((DownloadBytes * 100d) / TotalBytes); }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }


        public double Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                _isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void StartDown()
        {
            DownloadUrl = mainFile.url;
            if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\FileDownload"))
            {
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\FileDownload");
            }
            // The current time's tick count names the zip, giving a distinct file on each run.
            FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\FileDownload\\" + DateTime.Now.Ticks + ".zip";
            StartDownload();
        }

        /// <summary>
        /// Copies WebClient progress figures into the bound properties; TotalBytes is set first so
        /// the Progress notification raised by DownloadBytes uses the new total.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            TotalBytes = e.TotalBytesToReceive;
            DownloadBytes = e.BytesReceived;
        }

        /// <summary>
        /// When a WebClient transfer finishes, clears the download state and marks it completed
        /// unless it was cancelled.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IsDownloading = false;
            Speed = 0;

            if (!e.Cancelled)
            {
                IsCompleted = true;
            }
        }

        /// <summary>
        /// 初始化下载速度
        /// </summary>
        /// <param name="milliseconds"></param>
        public void InitSpeed(int milliseconds)
        {
            // Skipped once finished or paused, and for a zero or negative interval, which would
            // otherwise divide by zero below.
            if (IsCompleted) return;
            if (!IsDownloading) return;

            if (milliseconds > 0)
            {
                lock (syncObject)
                {
                    // Speed is the bytes since the previous sample per second, in KB rounded up:
                    // 204800 bytes over 200 ms gives 1024000 B/s, which becomes 1000 KB/s.
                    long bytes = DownloadBytes - downloadedBytes;
                    Speed = bytes * 1000.0 / milliseconds;
                    Speed = Math.Ceiling(Speed / 1024);
                    downloadedBytes = DownloadBytes;
                }
            }
        }


        /// <summary>
        /// 开始下载文件
        /// </summary>
        public void StartDownload()
        {
            // Must be true before the callback starts, because it is the read loop's condition.
            IsDownloading = true;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DownloadUrl);
            if (DownloadBytes > 0)
            {
                // When bytes are already counted, asks the server only for the remainder through a
                // Range header starting at that offset.
                request.AddRange(DownloadBytes);
            }
            request.BeginGetResponse(ar =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(ar);
                    // ContentLength is taken only when no total is known yet. It is -1 when the
                    // server sends no length; then the DownloadBytes == TotalBytes test never
                    // matches and only a zero read ends the loop.
                    if (TotalBytes <= 0) TotalBytes = response.ContentLength;
                    using (FileStream fs = new FileStream(FileName, FileMode.OpenOrCreate))
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            while (IsDownloading)
                            {
                                // A zero read means the stream ended. If a positive total is known
                                // but not reached, the IOException goes to the catch below, which
                                // clears IsDownloading and reports the failure.
                                byte[] bytes = new byte[readBytes];
                                int count = stream.Read(bytes, 0, bytes.Length);
                                if (count > 0)
                                {
                                    fs.Write(bytes, 0, count);
                                    DownloadBytes += count;
                                }
                                else if (TotalBytes > 0 && DownloadBytes != TotalBytes)
                                {
                                    throw new IOException("连接在下载完成前断开");
                                }
                                // The file stream is disposed first so the zip is closed before
                                // the unzip helper starts; Complete then clears IsDownloading,
                                // which ends the loop.
                                if (DownloadBytes == TotalBytes || count == 0)
                                {
                                    fs.Dispose();
                                    Complete();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    IsDownloading = false;
                    MessageBox.Show("下载更新失败！");
                }
            }, null);
        }

        /// <summary>
        /// 下载完成
        /// </summary>
        public void Complete()
        {
            // Runs on the download callback thread; when UnZip starts the helper it ends the
            // process.
            IsCompleted = true;
            IsDownloading = false;
            Speed = 0;
            this.UnZip();
        }

        /// <summary>
        /// 暂停下载
        /// </summary>
        public void PauseDownload()
        {
            // Clearing IsDownloading stops the read loop after its current chunk and ends
            // GetSpeed's sampling loop.
            IsDownloading = false;
            Speed = 0;
        }

        /// <summary>
        /// 获取下载速度
        /// </summary>
        private void GetSpeed()
        {
            // Samples speed every 200 ms on a pool thread while IsDownloading stays true;
            // milliseconds starts at 1 and grows by 200 on each pass.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                int milliseconds = 1;

                while (IsDownloading)
                {
                    InitSpeed(milliseconds);
                    Thread.Sleep(200);
                    milliseconds += 200;
                }
            });
        }

        private void UnZip()
        {
            // Two levels up from ApplicationBase: with C:\App\Update\ the trailing separator makes
            // GetParent return C:\App\Update, and Parent then gives C:\App.
            string baseDir = System.IO.Directory.GetParent(AppDomain.CurrentDomain.SetupInformation.ApplicationBase).Parent.FullName;
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            
            processStartInfo.FileName = baseDir + "\\Update\\UnZiper.exe";
            // Spaces become asterisks so the path is passed as a single command-line argument.
            processStartInfo.Arguments = FileName.Replace(" ", "*");
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show(String.Format("系统找不到指定的文件。\r{0}", processStartInfo.FileName));
                return;
            }
            // Reached only after the helper started; a start failure returns instead and leaves
            // this window open.
            Environment.Exit(Environment.ExitCode);
            Process.GetCurrentProcess().Kill();
        }


        private void StartExe()
        {
            string baseDir = System.IO.Directory.GetParent(AppDomain.CurrentDomain.SetupInformation.ApplicationBase).Parent.FullName;
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
            // The version and fileType separated by a space; for example, 1.27 and 1 give "1.27 1"
            // under a culture that uses a dot as the decimal separator.
            processStartInfo.Arguments = ver+" "+ fileType;
            processStartInfo.FileName = baseDir + "\\hdkmainFile.exe";
            try
            {
                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Windows.MessageBox.Show(System.String.Format("系统找不到指定的文件。\r{0}", processStartInfo.FileName));
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between minimized and normal.
            this.WindowState = this.WindowState == WindowState.Minimized ? WindowState.Normal : WindowState.Minimized;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be moved by dragging this grid with the left button.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }


    }
}
