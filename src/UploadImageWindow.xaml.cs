/*
 * A child window that uploads an image stream to the gallery server under a generated file name,
 * then offers a link to the user's gallery page. When its layout loads, it builds the name from
 * the current time, three random letters and the tag passed in. It then starts an asynchronous
 * WebClient write and runs a timer that moves a simulated progress bar sized to the stream length.
 * When the server write stream closes, the bar is filled, the gallery address goes into the text
 * box and the open button is enabled. That button opens the address in a new browser window and
 * closes the dialog.
 */
using System;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Windows.Threading;
using System.Windows.Browser;
using ViscomsoftImageExt.IO.Jpeg;



namespace Face_Photo
{
    public partial class UploadImageWindow : ChildWindow
    {
        /// <summary>
        /// Simulated byte count shown on the bar; it follows the timer, not the real transfer.
        /// </summary>
        private double _ProBarCurValue;
        DispatcherTimer _Progressbartimer = new DispatcherTimer();
        string _strFileName = "";
        string _strFinalName = "";
        public string _strUserName = "";
        public string _strPassword = "";
        /// <summary>
        /// Seeded from the caller's irand, so the same seed yields the same three letters.
        /// </summary>
        Random rand;
        private Stream _streamData = null;
        #region  Constructor

        public UploadImageWindow(int irand, Stream stream, string Tag, string strUserName, string strPassword)
        {
            InitializeComponent();
            Title = (Application.Current as App).strbinding.strUpload;
            // The progress timer ticks every 300 ms.
            _Progressbartimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            _Progressbartimer.Tick += new EventHandler(_Progressbartimer_Tick);
            rand = new Random(irand);
            _streamData = stream;
            _strFinalName = Tag;
            _strUserName = strUserName;
            _strPassword = strPassword;
        }

        /// <summary>
        /// Adds 1 KB per tick until the value is within 35 KB of the maximum, then 256 bytes per
        /// tick, and stops once the maximum is reached. For a 100 KB stream that is about 66 fast
        /// ticks followed by slow ones.
        /// </summary>
        void _Progressbartimer_Tick(object sender, EventArgs args)
        {
            if (_ProBarCurValue >= progressBar1.Maximum)
            {
                _Progressbartimer.Stop();
                return;
            }
            // Slower steps near the end keep the bar from filling long before the upload reports
            // completion.
            if (_ProBarCurValue > progressBar1.Maximum - 35 * 1024)
            {
                _ProBarCurValue += 256.0;
            }
            else
            {
                _ProBarCurValue += 1 * 1024;
            }
            progressBar1.Value = _ProBarCurValue;
        }


        #endregion

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// SetRandName must run before UploadFile because it fills _strFileName, which becomes the
        /// upload's query.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            stackPanel1.Visibility = Visibility.Collapsed;
            SetRandName();
            UploadFile(_strFileName, _streamData);
            progressBar1.Maximum = _streamData.Length;
            _ProBarCurValue = 0.0;
            progressBar1.Value = _ProBarCurValue;
        }
        private   void   UploadFile(string fileName, Stream   data)   
        {   

            // The user name goes into the path. Setting Query then replaces the trailing "?" with
            // filename=<name>.
            UriBuilder   builder   =   new   UriBuilder("http://www.gallery-host.example/social-galleries/index.php/uploader/" + _strUserName + "/?");
            builder.Query = string.Format("filename={0}", fileName);
            WebClient   client   =   new   WebClient();   
            // When the request stream opens without error, the whole image is copied in and the
            // request stream is closed, which raises WriteStreamClosed. The source stream is
            // closed whether or not the open succeeded.
            client.OpenWriteCompleted   +=   delegate(object   sender,   OpenWriteCompletedEventArgs   e)   
            {   
                if (e.Error == null)
                {
                    PushData(data,e.Result);   
                e.Result.Close();   
                }
                data.Close();   
            };   
            client.WriteStreamClosed +=   
                    new WriteStreamClosedEventHandler(c_WriteStreamClosed);   
            client.OpenWriteAsync(builder.Uri);
            _Progressbartimer.Start();
        }   

         /// <summary>
         /// On error, stops the fake progress and shows the message. On success, fills the bar,
         /// shows the user's gallery address and enables the button that opens it.
         /// </summary>
         void   c_WriteStreamClosed(object   sender,   WriteStreamClosedEventArgs   args)   
        {   
            ((WebClient)sender).CancelAsync();
            if (args.Error != null)
            {
                _Progressbartimer.Stop();
                MessageBox.Show(args.Error.Message);
                return;
            }
            stackPanel1.Visibility = Visibility.Visible;
            _ProBarCurValue = progressBar1.Maximum;
            progressBar1.Value = _ProBarCurValue;
            String strUrl =  "http://www.gallery-host.example/social-galleries/index.php/"+_strUserName ;
            textBox1.Text = strUrl ;
            button1.IsEnabled =  true;
        }   

        /// <summary>
        /// The buffer is the full input length, so one Read normally copies everything. The loop
        /// still repeats until Read returns 0 and starts from the stream's current position.
        /// </summary>
        private   void   PushData(Stream   input,   Stream   output)   
        {   
                byte[]   bytes   =   new   byte[input.Length];   
                int   n;   
                 while   ((n   =   input.Read(bytes,   0,   bytes.Length))   !=   0)   
                    {                      
                        output.Write(bytes,   0,   n);   
                    }   
        }

        /// <summary>
        /// Concatenates year, month, day, hour, minute, second and millisecond without padding,
        /// adds three letters, and ends with ".gif" or "-&lt;tag&gt;.gif" when a tag was passed.
        /// </summary>
        private void SetRandName()
        {
            _strFileName = "";
            int iMillisecond = DateTime.Now.Millisecond; //获取当前毫秒数
            int iSecond = DateTime.Now.Second;   // 获取当前的秒数
            int iMinute = DateTime.Now.Minute; // 获取当前分钟数
            int iHour = DateTime.Now.Hour;  // 获取当前小时数
            int iMonth = DateTime.Now.Month ; // 获取当前月
            int iYear = DateTime.Now.Year ; // 获取当前年
            int iDay = DateTime.Now.Day; // 获取当前的天
            _strFileName = iYear.ToString() + iMonth.ToString() + iDay.ToString() + iHour.ToString() + iMinute.ToString() + iSecond.ToString() + iMillisecond.ToString(); 
            // rand.Next(1, 10) returns 1 through 9.
            FindWord(rand.Next(1, 10));
            FindWord(rand.Next(1, 10));
            FindWord(rand.Next(1, 10));
            if (_strFinalName.Length <= 0)
            {
                _strFileName += ".gif";
            }
            else
            {
                _strFileName += "-" + _strFinalName + ".gif" ;
            }
        }

        /// <summary>
        /// Appends the letter for the given index. An index outside the listed cases appends
        /// nothing.
        /// </summary>
        private void FindWord(int iIndex)
        {
            switch (iIndex)
            {
                case 1:
                    _strFileName += "a";
                    break;
                case 2:
                    _strFileName += "c";
                    break;
                case 3:
                    _strFileName += "d";
                    break;
                case 4:
                    _strFileName += "e";
                    break;
                case 5:
                    _strFileName += "f";
                    break;
                case 6:
                    _strFileName += "g";
                    break;
                case 7:
                    _strFileName += "h";
                    break;
                case 8:
                    _strFileName += "i";
                    break;
                case 9:
                    _strFileName += "j";
                    break;
                case 10:
                    _strFileName += "k";
                    break;
               
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Out of browser, the address is opened through MyHyperlinkButton's ClickMe. In the
            // browser, HtmlPage opens it in a new window.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                MyHyperlinkButton mybutton = new MyHyperlinkButton();
                mybutton.NavigateUri = new Uri(textBox1.Text );
                mybutton.TargetName = "_blank";
                mybutton.ClickMe();
            }
            else
            {
                HtmlPage.Window.Navigate(new Uri(textBox1.Text), "_blank");
            }
            this.DialogResult = true;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Scales an image whose larger side exceeds 1000 pixels, keeping the aspect ratio: to 60%
        /// when that side is over 2000, otherwise to 40%. So 3000x1500 becomes 1800x900 and
        /// 1500x1000 becomes 600x400. It then re-encodes the result as JPEG into a MemoryStream.
        /// </summary>
        private Stream setBitmap(Stream stream)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);
            int iWidth = bitmap.PixelWidth;
            int iHeight = bitmap.PixelHeight;
            double nWidth = 0.0;
            double nHeight = 0.0;
            if (iWidth > 1000 || iHeight > 1000)
            {
                if (iWidth >= iHeight)
                {
                    if (iWidth > 2000)
                    {
                        double nValue = (double)iWidth /(double)iHeight;
                        nWidth = iWidth * 0.6;
                        nHeight = nWidth / nValue;
                    }
                    else
                    {
                        double nValue = (double)iWidth / (double)iHeight;
                        nWidth = iWidth * 0.4;
                        nHeight = nWidth / nValue;
                    }
                }
                else
                {
                    if (iHeight > 2000)
                    {
                        double nValue = (double)iWidth /(double)iHeight ;
                        nHeight = iHeight * 0.6;
                        nWidth = nHeight * nValue;
                    }
                    else
                    {
                        double nValue = (double)iWidth /(double)iHeight;
                        nHeight = iHeight * 0.4;
                        nWidth = nHeight * nValue;
                    }
                }
            }
            // Both sizes are still zero only when no scaling branch ran, so the original size is
            // kept.
            if (nWidth == 0 && nHeight == 0)
            {
                nWidth = iWidth;
                nHeight = iHeight;
            }
            Image myImage = new Image();
            myImage.Stretch = System.Windows.Media.Stretch.Fill;
            myImage.Width = Convert.ToInt32(nWidth);
            myImage.Height =  Convert.ToInt32(nHeight);
            myImage.Source = bitmap;
            WriteableBitmap wbmp = new WriteableBitmap(Convert.ToInt32(nWidth),Convert.ToInt32(nHeight));
            // Stretch.Fill makes the Image fill the target size when it is rendered into the
            // bitmap.
            wbmp.Render(myImage, null);
            wbmp.Invalidate();
            JpegEncoder encoder = new JpegEncoder();
            string base64Encoded = encoder.EncodeToString(wbmp);
            // The encoder returns base64 text, which is decoded back into raw JPEG bytes for the
            // stream.
            byte[] sourceDecoded = Convert.FromBase64String(base64Encoded);
            Stream data = new MemoryStream(sourceDecoded);
            return data;
        }

    }
}
