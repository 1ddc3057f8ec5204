/*
 * Runs a three-step editor that pastes a face cut from a local JPEG onto an animated GIF
 * background and saves the result as a new GIF. Step one pages through server thumbnails of
 * backgrounds, 18 at a time, and a double-click downloads one GIF whose frames ReadGifThread
 * decodes. Step two loads the photo and lets the user draw a polygon of points that becomes
 * PhotoImage's clip. Step three renders the clipped region into _wbClipBitmapNew, applies tone,
 * saturation, hue and rotation, and draws it over the background where the ClipRectangle frame
 * sits. Network requests start from flags polled in the CompositionTarget.Rendering handler, which
 * also steps the preview animation and caches composed frames in prevBitmaplist. Saving re-merges
 * every second cached frame, adds the watermark held on App when one is loaded, encodes with NGif
 * and can pass the bytes to an upload window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Resources;
using Viscomsoft.Silverlight.ImageEffect;
using LtdInternational; 
using ViscomsoftImageExt;


namespace Face_Photo
{
    public partial class MainPage : UserControl
    {
        
        #region//new

        /// <summary>
        /// Backing fields for the FrameRate, OutputWidth, OutputHeight, Loop, TransparentColor,
        /// EffectNumber and Repeat properties. functionDialog_Closed reads them when it configures
        /// the GIF encoder; for example FrameRate 10 gives a frame delay of 1000 / 10 = 100 ms.
        /// </summary>
        private int _frame_rate;
        private int _width;
        private string _FinalName;
        private int _height;
        private bool _loop;
        private string _transparent_color;
        private int _effect_number;
        private int _repeat;
        /// <summary>
        /// The user's JPEG as loaded, never flipped or edited. Many handlers treat null here as "no
        /// photo chosen yet" and return early.
        /// </summary>
        private WriteableBitmap _wbitmapSource;
        /// <summary>
        /// Background the cut-out is drawn onto. ReadComplete sets it from the first GIF frame,
        /// Openbtn_Click from a local file, and during saving each decoded frame replaces it in
        /// turn before MergerBitmap runs.
        /// </summary>
        private WriteableBitmap _wbitmapface;
        /// <summary>
        /// Composite of background plus cut-out; MergerBitmap rebuilds it from _wbitmapface each
        /// time, and the photo effects, the Adjust window and the encoder read it.
        /// </summary>
        private WriteableBitmap _wbitmapFinal;
        private WriteableBitmap _wbitmapFinal2;
        private WriteableBitmap _wbitmapBlur;
        /// <summary>
        /// Last rotated cut-out produced by the rotate slider release.
        /// </summary>
        private WriteableBitmap wbRotate;
        /// <summary>
        /// Local copy of the watermark stored on App; null when the stored login state is true,
        /// which skips the watermark when saving.
        /// </summary>
        private WriteableBitmap logo_bitmap;
        /// <summary>
        /// Current size of the PhotoImage control, updated by PhotoImage_SizeChanged; zoom and pan
        /// renders produce bitmaps of exactly this size.
        /// </summary>
        private double _ImageCtrlWidth;
        private double _ImageCtrlHeight;
        /// <summary>
        /// Pan state. _ImageCtrlLeft/Top hold the offset of the drag in progress from
        /// MouseDownPoint; _ImageCtrlPrevLeft/Top hold the committed render offset, including the
        /// zoom centring; _ImageMoveOffsetX/Y hold committed pan only, so a zoom can re-centre and
        /// still keep it.
        /// </summary>
        private bool _IsImageCtrlMove = false;
        private double _ImageCtrlLeft = 0.0;
        private double _ImageCtrlTop = 0.0;
        private double _ImageCtrlPrevLeft = 0.0;
        private double _ImageCtrlPrevTop = 0.0;
        private double _ImageMoveOffsetX = 0.0;
        private double _ImageMoveOffsetY = 0.0;

        private double _ImageClipWidth;
        private double _ImageClipHeight;
        /// <summary>
        /// Face scan over the background; FindFaceRect, OverlayFaceUseGray and setFacePosition read
        /// its point list and face rectangle, so it must be rebuilt whenever the background
        /// changes.
        /// </summary>
        private ScanBitmapFace scanface;
        /// <summary>
        /// Frames decoded back from the cached preview bitmaps during saving; the encoder loop
        /// iterates over them.
        /// </summary>
        private ObservableCollection<SourceImage> _srcimages = new ObservableCollection<SourceImage>();
        RotateTransform ImageCtrlRotate = new RotateTransform();
        /// <summary>
        /// Press position in PhotoImage coordinates, shared by panning and by clip-point dragging.
        /// </summary>
        Point MouseDownPoint = new Point(0.0, 0.0);
        
        /// <summary>
        /// Off-screen Image used as the render source for zoom and pan. Its Width and Height set
        /// the zoomed size; it is never added to the visual tree.
        /// </summary>
        private Image imageCanvas = new Image();
        /// <summary>
        /// Zoom factor, kept between 0.5 and 3.0 in steps of 0.1.
        /// </summary>
        private double ZoomRatio = 1.0;
        /// <summary>
        /// Index of the clip point being dragged. ClipCanvas.Children and ClipPointCollectionList
        /// are filled and cleared together, so one index addresses both the marker and its vertex.
        /// </summary>
        private int _iClipPointIndex = -1;
        /// <summary>
        /// Clip point under drag; non-null tells the move handlers to re-merge the composite as the
        /// point moves.
        /// </summary>
        UIElement element;
        bool _bIsAddClipPoint = false;
        bool _bIsMoveClipPoint = false;
        /// <summary>
        /// Polygon vertices in PhotoImage coordinates, in the order drawn; getClipImage joins them
        /// in this order and closes the figure.
        /// </summary>
        List<ClipPointCollection> ClipPointCollectionList = new List<ClipPointCollection>();
        /// <summary>
        /// Parity of vertical flips made by DelPoint_Click, so InitUndoData can flip the working
        /// copies back once.
        /// </summary>
        bool _bIsFlip = false;
        /// <summary>
        /// Gate for the photo-editing handlers. FindTitle sets it to true when it finds one of its
        /// markers in the page loaded at start-up.
        /// </summary>
        private bool _bIsUse = false;
        private bool _bIsDisplayAdver = false;

        private ReadGifThread _readGifThread;
        /// <summary>
        /// Number of backgrounds on the server, parsed by getTotalFace; 0 blocks paging and
        /// background downloads.
        /// </summary>
        private int _iTotalFace;
        /// <summary>
        /// Cache of composed preview frames, one added per animation step until it holds
        /// iGifFrameCount entries. Saving encodes every second entry.
        /// </summary>
        List<GifFrameBitmap> prevBitmaplist = new List<GifFrameBitmap>();
        /// <summary>
        /// Cleared by the first PhotoImage_SizeChanged; SelectPhoto_Click shows the demo window
        /// only while it is still true.
        /// </summary>
        private bool _bIsFirstLoadImage = true;
        /// <summary>
        /// Index of the next thumbnail to fetch; once a page finishes it points just past that
        /// page, and the paging buttons work from that value.
        /// </summary>
        private int _iFaceIndex;
        /// <summary>
        /// Set to request work from CompositionTarget_Rendering, which starts the request and
        /// clears the flag, so each setting triggers exactly one request.
        /// </summary>
        private bool _bIsStartDownloadThumbnail;
        private bool _bIsStartReadTotalFace;
        private string _strTitle = "";
        /// <summary>
        /// Parallel lists built by getTotalFace: entry k holds the names numbered k + 1 for the
        /// thumbnail PNG and the full GIF.
        /// </summary>
        List<string> facenamelist = new List<string>(); 
        List<string> bigfacenamelist = new List<string>();
        /// <summary>
        /// True when no thumbnail page or background download is running. Paging, double-click and
        /// step buttons test it as a busy lock, and mergerPhoto returns at once while it is false.
        /// </summary>
        private bool _bIsStopDownloadThumbnail;
        /// <summary>
        /// Position in the full background list of the background chosen by double-click, computed
        /// from the page label and the slot.
        /// </summary>
        private int _iCurDownloadFaceIndex = -1;
        /// <summary>
        /// The 18 thumbnail Image controls in slot order; slot = face index % _iCountEachPage.
        /// </summary>
        List<Image> ImageCtrlList = new List<Image>();
        /// <summary>
        /// Set by MergerBitmap; after the first merge, pan, zoom, flip and drag handlers re-merge
        /// live whenever AddPoint is disabled.
        /// </summary>
        private bool _bIsMerger = false;
        /// <summary>
        /// Holds the adjusted but unrotated cut-out, so each rotation starts from unrotated pixels
        /// instead of rotating an already rotated bitmap again.
        /// </summary>
        private Image _ImageTemp;
        /// <summary>
        /// Both must be true for setFacePosition to fetch a new face rectangle; selbg_NextStep arms
        /// them, and the rescan clears _bIsReScanRect.
        /// </summary>
        private bool _bIsDownBigFace = false;
        /// <summary>
        /// Throttles vertex capture while drawing. It starts at 50 so the first move records a
        /// point; after that a point is recorded on every tenth move event.
        /// </summary>
        private int _iDrawLineInterval = 50;
        private bool _bIsReScanRect = true;
        private double rotateangle;
         
        /// <summary>
        /// Ensures the stored login state and user name are read once, in the constructor.
        /// </summary>
        private bool _bDetectionLoginState = true;
        private bool _bIsAdjustBitmap = false;
        /// <summary>
        /// Message text held on the App instance.
        /// </summary>
        public string MessageContent
        {
            get
            {
                return (Application.Current as App)._AppMessageContent;
            }
        }
        /// <summary>
        /// True while a whole-picture colour effect (gray, red, green, blue) is active; the cut-out
        /// overlay is hidden and its sliders are disabled.
        /// </summary>
        private bool _bClickEffect;

        /// <summary>
        /// One entry per background, marking which have been downloaded so their thumbnails show
        /// fully opaque.
        /// </summary>
        List<DownloadFace> DownloadFaceList = new List<DownloadFace>();
        /// <summary>
        /// Client of the current background download; timer_Tick polls IsBusy on it.
        /// </summary>
        private WebClient _webClient;
        private string _strFinalName = "";
        /// <summary>
        /// One-second ticks counted by timer_Tick; 120 ends the wait.
        /// </summary>
        private int _iDownloadIntervalTimer = 0;

        /// <summary>
        /// Working copies of the photo. Both are flipped by DelPoint_Click; _wbEffectBitmap is the
        /// source for the zoom and pan renders.
        /// </summary>
        private WriteableBitmap _wbClipBitmap;
        /// <summary>
        /// Hides the tooltip panel about six seconds after it starts, counted in
        /// _VisibleIntervalTime.
        /// </summary>
        private DispatcherTimer VisibleTimer = new DispatcherTimer();
        private WriteableBitmap _wbEffectBitmap; 
        /// <summary>
        /// Set once AddPoint_Click has applied the polygon; while false, releasing the mouse after
        /// drawing enables AddPoint again.
        /// </summary>
        private bool _bIsAlReadyClip = false;
        double iAlpha = 255.0;
        private int _VisibleIntervalTime = 0;

        private double _dSliderValue = 0.0;
        private bool _bIsRowScanPoint = true;

        private int _icurrentPixelPos = 0;
        /// <summary>
        /// Face rectangle from scanface in background pixel coordinates; display positions are
        /// derived by dividing by the Right ratios.
        /// </summary>
        private Rect _rectScan = new Rect(0.0, 0.0, 0.0, 0.0);
        private WriteableBitmap _wbClipRectBitmap;
        private bool _bIsMergerFinalBitmap = false;
        private bool _bIsMergerFinal = false; 

        /// <summary>
        /// Cut-out placement in background pixels, computed by getFacePosition and passed to the
        /// Adjust window.
        /// </summary>
        private double rect_left = 0.0, rect_top = 0.0, rect_Width = 0.0, rect_Height = 0.0;
        /// <summary>
        /// Pixel indexes passed to the Adjust window; MergerBitmap clears it.
        /// </summary>
        private List<blurPosition> blurPositionList = new List<blurPosition>();
        private int _iPosIndex = 0;
        private int _iRValue;
        private int _iGValue;
        private int _iBValue;
        /// <summary>
        /// Draggable frame on RightCanvas with four corner handles, a rotate handle and an inner
        /// ClipImage preview.
        /// </summary>
        private Circle ClipRectangle = new Circle();
        /// <summary>
        /// Handle being dragged: 1 left-top, 2 right-top, 3 left-bottom, 4 right-bottom, 5 rotate,
        /// -1 none.
        /// </summary>
        private int _iClipRectangle = -1;
        private Point _iClipRectanglePointDown = new Point();
        private Point _iClipRectanglePointMove = new Point();
        private Point _iClipImagePointDown = new Point();
        private Point _iClipImagePointMove = new Point();

        private bool _bIsClipImage = false;
        private bool _bIsMoveClipImage = false;
        private WriteableBitmap _wbClipBitmapNew;
        /// <summary>
        /// Pixel size of the downloaded background's first frame.
        /// </summary>
        private int RightImageSourceWidth;
        private int RightImageSourceHeight;
        /// <summary>
        /// Displayed size of PhotoImage2, from PhotoImage2_SizeChanged.
        /// </summary>
        private double _iRightImageGridWidth;
        private double _iRightImageGridHeight;
        /// <summary>
        /// Background pixels per display unit. A 512-pixel-wide background shown 256 wide gives
        /// 2.0; display positions are multiplied by it to reach pixels.
        /// </summary>
        private double RightWidthRatio = 0.0;
        private double RightHeightRatio = 0.0;
        private double RightImageCtrlWidth;
        private double RightImageCtrlHeight;
        private double PrevWidth = 0.0;
        private double PrevHeight = 0.0;
        private double PrevLeft = 0.0;
        private double PrevTop = 0.0;
        /// <summary>
        /// Thumbnails per page, equal to the 18 controls in ImageCtrlList.
        /// </summary>
        private int _iCountEachPage = 18;
        /// <summary>
        /// Copy of the first GIF frame kept for face scanning and for sizing the masks in
        /// FindFaceRect and OverlayFaceUseGray.
        /// </summary>
        private WriteableBitmap wbitmap_Background;
        /// <summary>
        /// Wizard step 1 to 3, clamped by the step buttons.
        /// </summary>
        private int _iCurrentStep = 1;
        /// <summary>
        /// Tone effect applied to the cut-out: -1 none, 1 brightness, 2 contrast, 3 gamma.
        /// </summary>
        private int _iEffectIndex = -1;
        /// <summary>
        /// Whole-picture effect: -1 none, 1 gray, 2 red, 3 green, 4 blue.
        /// </summary>
        private int _iPhotoEffectIndex = -1;
        private double SaturValue = 0;
        private double hueValue = 0;
         
        private double BrightnessValue = 0;
        private double ContrastValue = 0;
        private double GammaValue = 0;
        /// <summary>
        /// Watchdog for thumbnail downloads; fires ten seconds after a request unless the
        /// completion handler stops it.
        /// </summary>
        private DispatcherTimer downthumbnailtimer = new DispatcherTimer();
        /// <summary>
        /// Rendering-event counter; the preview animation advances on every fourth Rendering event.
        /// </summary>
        private int _iIntervalTime = 0;
        WebClient webClientdownloadthumbnail;
        private bool _bIsNeedLogin;
        public string strUserName = "";
        private string strPassword = "";
        private bool _bIsConnectHttp = true;
        private UIElement _elementImage;
        /// <summary>
        /// While true, CompositionTarget_Rendering stops writing preview frames to PhotoImage2 so
        /// an effect or merge result stays on screen.
        /// </summary>
        private bool _bIsUseEffect = false;
        private int iIIndex;
         
      
     

        #endregion
         
      

        public MainPage()
        {
            InitializeComponent();
            // Ten seconds, counted from each thumbnail request.
            downthumbnailtimer.Interval = new TimeSpan(0, 0, 0, 10);
            downthumbnailtimer.Tick += new EventHandler(downthumbnailtimer_Tick);
            // The property setters only store the value, so each default is announced by name
            // below.
            FrameRate = 10;
            OutputWidth = 256;
            OutputHeight = 192;
            Loop = true;
            TransparentColor = "FFFFFF";
            EffectNumber = 1;
            Repeat = 1;  //loop for 1 time  
            FirePropertyChanged("OutputWidth");
            FirePropertyChanged("OutputHeight");
            FirePropertyChanged("FrameRate"); 
            FirePropertyChanged("Loop");
            FirePropertyChanged("TransparentColor");
            FirePropertyChanged("EffectNumber");
            FirePropertyChanged("Repeat");

            ToolTipService.SetToolTip(btnSignup, (Application.Current as App).strbinding.strSignUp);
          
             
            // Rotation in degrees; handlers read it cast to int, so 45.7 becomes 45.
            RotatePhotoSlider.Minimum = 0;
            RotatePhotoSlider.Maximum = 360;
            RotatePhotoSlider.Value = 0;
            

            // Order matters: list index is the page slot, and image_MouseLeftButtonDown lays the
            // highlight out as three rows of six by this index.
            ImageCtrlList.Add(image1);
            ImageCtrlList.Add(image2);
            ImageCtrlList.Add(image3);
            ImageCtrlList.Add(image4);
            ImageCtrlList.Add(image5);
            ImageCtrlList.Add(image6);
            ImageCtrlList.Add(image7);
            ImageCtrlList.Add(image8);
            ImageCtrlList.Add(image9);
            ImageCtrlList.Add(image10);
            ImageCtrlList.Add(image11);
            ImageCtrlList.Add(image12);
            ImageCtrlList.Add(image13);
            ImageCtrlList.Add(image14);
            ImageCtrlList.Add(image15);
            ImageCtrlList.Add(image16);
            ImageCtrlList.Add(image17);
            ImageCtrlList.Add(image18);

            // Brightness runs -255..255 with 0 neutral; contrast 0..255.
            BrightnessSlider.Minimum = -255.0;
            BrightnessSlider.Maximum = 255.0;
            BrightnessSlider.Value = 0;

            ContrastSlider.Maximum = 255.0;
            ContrastSlider.Minimum = 0.0;
            ContrastSlider.Value = 0;

            // Gamma starts at its minimum 0.10, not at 1.0.
            GammaSlider.Maximum = 3.0;
            GammaSlider.Minimum = 0.10;
            GammaSlider.Value = 0.10;
           
            SaturationSlider.Minimum = -255;  //[-255,255]
            SaturationSlider.Maximum = 255;
            SaturationSlider.Value = 0;

            HueSlider.Minimum = -255;       //[-255,255]
            HueSlider.Maximum = 255;
            HueSlider.Value = 0;

            // One-second tick; VisibleTimer_Tick counts these to hide the tooltip.
            VisibleTimer.Interval = new TimeSpan(0, 0, 0, 1);
            VisibleTimer.Tick += new EventHandler(VisibleTimer_Tick);
          
            ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
             
            //左上
            ClipRectangle.LeftTop.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            // All four corner handles share the same handlers, which tell the corners apart by
            // sender.
            ClipRectangle.LeftTop.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.LeftTop.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);
            ClipRectangle.LeftTop.MouseLeave += new MouseEventHandler(Circle_MouseLeave);


            //左下
            ClipRectangle.LeftBottom.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.LeftBottom.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.LeftBottom.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);
            ClipRectangle.LeftBottom.MouseLeave += new MouseEventHandler(Circle_MouseLeave);


            //右上角
            ClipRectangle.RightTop.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.RightTop.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.RightTop.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);
            ClipRectangle.RightTop.MouseLeave += new MouseEventHandler(Circle_MouseLeave);
             //右下角
            ClipRectangle.RightBottom.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.RightBottom.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.RightBottom.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);
            ClipRectangle.RightBottom.MouseLeave += new MouseEventHandler(Circle_MouseLeave);

            // Enter and leave only switch the cursor and end a body drag.
            ClipRectangle.MouseLeave += new MouseEventHandler(ClipRectangle_MouseLeave);
            ClipRectangle.MouseEnter += new MouseEventHandler(ClipRectangle_MouseEnter);

            // Dragging the inner image moves the whole frame without resizing it.
            ClipRectangle.ClipImage.MouseMove += new MouseEventHandler(ClipImage_MouseMove);
            ClipRectangle.ClipImage.MouseLeftButtonDown += new MouseButtonEventHandler(ClipImage_MouseLeftButtonDown);
            ClipRectangle.ClipImage.MouseLeftButtonUp += new MouseButtonEventHandler(ClipImage_MouseLeftButtonUp);

            //旋转
            ClipRectangle.RotateEllipse.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.RotateEllipse.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.RotateEllipse.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);

            // The frame lives on RightCanvas, which PhotoImage2_SizeChanged keeps the size of the
            // displayed background, so its coordinates are display units.
            RightCanvas.Children.Add(ClipRectangle);

            StackMessageBox.Visibility = System.Windows.Visibility.Collapsed;
            // Runs once per rendered frame: starts queued downloads and drives the preview
            // animation.
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            // The flag is cleared before reading, so the stored login state and user name are
            // loaded once.
            if (_bDetectionLoginState)
            {
                _bDetectionLoginState = false;
                DetectionLoginState();
                DetectionUserLoginState();  //  detection user login info
            }
        }

        void ClipImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // Ends the body drag. With a whole-picture effect active the composite is rebuilt;
            // otherwise only the overlay is redrawn, rotated from the adjusted cut-out if one
            // exists, else from the raw cut-out.
            _bIsMoveClipImage = false;
            if (_bClickEffect)
            {
                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
            }
            else
            {
                WriteableBitmap wbitmaprotate = null;
                if (_ImageTemp != null)
                {
                    wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                    wbitmaprotate.Invalidate();
                }
                else
                {
                    wbitmaprotate = _wbClipBitmapNew;
                }
                ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            }
        }

        void ClipImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Drag origin in RightCanvas coordinates; ClipImage_MouseMove replaces it after each
            // step.
            _iClipImagePointDown.X = args.GetPosition(RightCanvas).X;
            _iClipImagePointDown.Y = args.GetPosition(RightCanvas).Y;
            _bIsMoveClipImage = true;
            // Outside effect mode the plain background is shown during the drag, and
            // _bIsMergerFinal is cleared so btnAdjust merges again.
            if (!_bClickEffect)
            {
                PhotoImage2.Source = _wbitmapface;
                _bIsMergerFinal = false;
            }
           
        }

        void ClipImage_MouseMove(object sender, MouseEventArgs args)
        {

            // Moves the frame by this event's delta and re-anchors the origin, so the frame
            // follows the pointer without drift. SetClipImagePosition then keeps ClipImage2 at
            // (10, 60) inside the frame.
            if (_bIsMoveClipImage)
            {
                _iClipImagePointMove.X = args.GetPosition(RightCanvas).X;
                _iClipImagePointMove.Y = args.GetPosition(RightCanvas).Y;


                double xValue = _iClipImagePointMove.X - _iClipImagePointDown.X;
                double yValue = _iClipImagePointMove.Y - _iClipImagePointDown.Y;

                double left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + xValue;
                double top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + yValue;

                ClipRectangle.SetValue(Canvas.LeftProperty, left);
                ClipRectangle.SetValue(Canvas.TopProperty, top);

                _iClipImagePointDown.X = args.GetPosition(RightCanvas).X;
                _iClipImagePointDown.Y = args.GetPosition(RightCanvas).Y;
                SetClipImagePosition();

            }


        }



        void ClipRectangle_MouseEnter(object sender, MouseEventArgs args)
        {
            ClipRectangle.Cursor = Cursors.Hand;
        }

        void ClipRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // Ends any handle or body drag, then re-merges if a merge already happened and
            // clipping is confirmed.
            _iClipRectangle = -1;
            _bIsMoveClipImage = false;
            if (_bIsMerger && !AddPoint.IsEnabled)
            {
                mergerPhoto();
            }
        }

        void ClipRectangle_MouseLeave(object sender, MouseEventArgs args)
        {
            ClipRectangle.Cursor = Cursors.Arrow;
            _bIsMoveClipImage = false;
        }

        void Circle_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // Releases the capture taken in Circle_MouseLeftButtonDown; then the same redraw as on
            // ClipImage release.
            _iClipRectangle = -1;
            (sender as UIElement).ReleaseMouseCapture();
            if (_bClickEffect)
            {
                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
            }
            else
            {
                WriteableBitmap wbitmaprotate = null;
                if (_ImageTemp != null)
                {
                    wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                    wbitmaprotate.Invalidate();
                }
                else
                {
                    wbitmaprotate = _wbClipBitmapNew;
                }
                ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            }

        }

        void Circle_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {

            //确定是那个源

            if (sender == ClipRectangle.LeftTop)
            {
                _iClipRectangle = 1;
            }
            else if (sender == ClipRectangle.LeftBottom)
            {
                _iClipRectangle = 3;
            }
            else if (sender == ClipRectangle.RightTop)
            {
                _iClipRectangle = 2;
            }
            else if (sender == ClipRectangle.RightBottom)
            {
                _iClipRectangle = 4;
            }
            else if (sender == ClipRectangle.RotateEllipse)
            {
                _iClipRectangle = 5;
            }
            else
            {
                _iClipRectangle = -1;
            }

            // Start point in RightCanvas coordinates for the first delta.
            _iClipRectanglePointDown.X = args.GetPosition(RightCanvas).X;
            _iClipRectanglePointDown.Y = args.GetPosition(RightCanvas).Y;

            (sender as UIElement).CaptureMouse();
            // Capturing the mouse keeps move and up events coming to the small handle even when
            // the pointer leaves it.
            if (!_bClickEffect)
            {
                PhotoImage2.Source = _wbitmapface;
                _bIsMergerFinal = false;
            }
        }
        void Circle_MouseLeave(object sender, System.EventArgs args)
        {

        }

        /// <summary>
        /// Resizes the frame from the dragged corner; the rotate handle keeps its size. Left and
        /// top handles move the frame by the delta and shrink it by the same amount, keeping the
        /// opposite edges in place. Size is clamped to at least 50 wide and 100 high. The start
        /// point is reset on every event, so each delta is only that event's step.
        /// </summary>
        void Circle_MouseMove(object sender, MouseEventArgs args)
        {

            if (_iClipRectangle != -1)
            {
                _iClipRectanglePointMove.X = args.GetPosition(RightCanvas).X;
                _iClipRectanglePointMove.Y = args.GetPosition(RightCanvas).Y;
                double iValueX = _iClipRectanglePointMove.X - _iClipRectanglePointDown.X;
                double iValueY = _iClipRectanglePointMove.Y - _iClipRectanglePointDown.Y;


                double width = 0;
                double height = 0;
                double left = 0;
                double top = 0;


                // Left-top example: a 200x300 frame at (40, 60) dragged by (+10, +5) becomes
                // 190x295 at (50, 65), so its right and bottom edges stay put.
                if (_iClipRectangle == 1)
                {
                    width = ClipRectangle.LayoutRoot.Width - iValueX;
                    height = ClipRectangle.LayoutRoot.Height - iValueY;


                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + iValueX;
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + iValueY;

                    ClipRectangle.SetValue(Canvas.LeftProperty, left);
                    ClipRectangle.SetValue(Canvas.TopProperty, top);

                }
                else if (_iClipRectangle == 2)
                {
                    width = ClipRectangle.LayoutRoot.Width + iValueX;
                    height = ClipRectangle.LayoutRoot.Height - iValueY;

                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + iValueY;

                    ClipRectangle.SetValue(Canvas.TopProperty, top);
                }
                else if (_iClipRectangle == 4)
                {
                    width = ClipRectangle.LayoutRoot.Width + iValueX;
                    height = ClipRectangle.LayoutRoot.Height + iValueY;

                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty);

                }
                else if (_iClipRectangle == 3)
                {
                    width = ClipRectangle.LayoutRoot.Width - iValueX;
                    height = ClipRectangle.LayoutRoot.Height + iValueY;

                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + iValueX;
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty);

                    ClipRectangle.SetValue(Canvas.LeftProperty, left);
                }
                else if (_iClipRectangle == 5)
                {
                    width = ClipRectangle.LayoutRoot.Width;
                    height = ClipRectangle.LayoutRoot.Height;
                }

                if (width < 50) width = 50;
                if (height < 100) height = 100;


                ClipRectangle.LayoutRoot.Width = width;
                ClipRectangle.LayoutRoot.Height = height;
                _iClipRectanglePointDown.X = args.GetPosition(RightCanvas).X;
                _iClipRectanglePointDown.Y = args.GetPosition(RightCanvas).Y;
                SetClipImagePosition();

            }

        }

        private void RectangleRotate(MouseEventArgs args)
        {
            // Needs a cut-out to rotate.
            if (_wbClipBitmapNew == null) return;

            // Pivot is 25 units right and down from the frame's top-left.
            Point pt1 = new Point();
            pt1.X = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + 25;
            pt1.Y = (double)ClipRectangle.GetValue(Canvas.TopProperty) + 25;

            Point pt2 = args.GetPosition(RightCanvas);

            // Only below the pivot: acos(dx / distance) gives 0..180 degrees, so a pointer at
            // (+10, +10) from the pivot gives cos 0.707 and 45 degrees. The angle is written to
            // YourPhotoFilePath.
            if (pt2.Y >= pt1.Y)
            {


                double fx = pt2.X - pt1.X;
                double fy = pt2.Y - pt1.Y;

                double div = Math.Sqrt(fx * fx + fy * fy);
                double value = fx / div;
                double len = Math.Acos(value);//转为弧度
                double angle = len * 180.0 / Math.PI; //转换为度
                rotateangle = angle;
                YourPhotoFilePath.Text = rotateangle.ToString();
            }
            else
            {
                YourPhotoFilePath.Text = 0.ToString() + " D " + pt2.Y.ToString() + "xxx" + pt1.Y.ToString();

            }



        }

        void downthumbnailtimer_Tick(object sender, EventArgs e)
        {
          // The request is cancelled and the start flag set, so the Rendering handler asks again
          // for the same _iFaceIndex, which only advances after a success.
          downthumbnailtimer.Stop();
          webClientdownloadthumbnail.CancelAsync();
          _bIsStartDownloadThumbnail = true;

        }

        void CompositionTarget_Rendering(object sender, EventArgs args)
        {

            // Set by FindTitle once the start-up page has been read; fetches the text holding the
            // background count.
            if (_bIsStartReadTotalFace)
            {
                WebClient webClient = new WebClient();
                webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClientdownload_OpenReadCompleted);
                webClient.OpenReadAsync(new Uri("http://www.gifface-host.example/testing/giffaceoffmaker/totalgifface.txt", UriKind.Absolute));
                _bIsStartReadTotalFace = false;
            }

            // One thumbnail at a time: the flag is cleared here and set again by the completion
            // handler while the page still has slots, chaining the downloads. Paging is disabled
            // until the chain stops.
            if (_iTotalFace != 0 && _bIsStartDownloadThumbnail)
            {
                btnPrev.IsEnabled = false;
                btnNext.IsEnabled = false;
                webClientdownloadthumbnail = new WebClient();
                webClientdownloadthumbnail.OpenReadCompleted += new OpenReadCompletedEventHandler(webClientdownloadthumbnail_OpenReadCompleted);
                webClientdownloadthumbnail.OpenReadAsync(new Uri("http://www.gifface-host.example/testing/giffaceoffmaker_png/" + facenamelist[_iFaceIndex], UriKind.Absolute));

                _bIsStartDownloadThumbnail = false;
                downthumbnailtimer.Start();
            }


            // Animates only on step 3 with a decoded GIF.
            if (_iIntervalTime > 3)
            {
                _iIntervalTime = 0;
                if (AdjustGrid.Visibility == System.Windows.Visibility.Visible && (Application.Current as App).App_CustomEx.Count > 0)
                {
                    // Post-increment: i is the frame shown now and the stored index wraps to 0
                    // after the last frame, so with 4 frames i runs 0, 1, 2, 3, 0, ...
                    int i = (Application.Current as App).App_CustomEx[0].iGifPositionIndex++;
                    if ((Application.Current as App).App_CustomEx[0].iGifPositionIndex > (Application.Current as App).App_CustomEx[0].iGifFrameCount - 1)
                    {
                        (Application.Current as App).App_CustomEx[0].iGifPositionIndex = 0;
                    }
                    try
                    {
                        // During the first cycle through the frames, i equals prevBitmaplist.Count
                        // before the add, so prevBitmaplist[i] below is the entry just added. Once
                        // the cache holds iGifFrameCount entries, nothing more is added and the
                        // step-back button is shown.
                        if (prevBitmaplist.Count < (Application.Current as App).App_CustomEx[0].iGifFrameCount)
                        {
                            GifFrameBitmap gifFrameBitmap = new GifFrameBitmap();
                            gifFrameBitmap.currentBitmap = GeneratePreviewEffect(i).Clone();
                            prevBitmaplist.Add(gifFrameBitmap);
                        }
                        else
                        {
                            BtnPrevStep.Visibility = System.Windows.Visibility.Visible;
                        }
                        // While an effect or merge result is showing, the cached frame is not put
                        // on screen.
                        if (!_bIsUseEffect)
                        {
                            PhotoImage2.Source = prevBitmaplist[i].currentBitmap;
                        }
                       

                    }
                    catch
                    {
                        // Any failure while building or showing the frame is reported in a message
                        // box, and the loop carries on at the next step.
                        MessageBox.Show(i.ToString() + "wwww" + ((Application.Current as App).App_CustomEx[0].iGifFrameCount / 2 - 1).ToString() + "xxxx" + prevBitmaplist.Count.ToString());
                    }

                }
            }
            _iIntervalTime++;
        }

        void webClientdownloadthumbnail_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                try
                {
                    WriteableBitmap TempBitmap = null;

                    // Decode the PNG and show it in the slot for this index on the current page.
                    StreamResourceInfo sri = new StreamResourceInfo(e.Result, null);

                    BitmapImage StaticImage = new BitmapImage();
                    StaticImage.SetSource(sri.Stream);
                    TempBitmap = new WriteableBitmap(StaticImage);
                    TempBitmap.Invalidate();
                    ImageCtrlList[_iFaceIndex % _iCountEachPage].Source = TempBitmap;

                   
                   
                           
                    // Backgrounds already downloaded show fully opaque; others are dimmed to 0.3.
                    if (DownloadFaceList[_iFaceIndex]._bIsDownload)
                    {
                        ImageCtrlList[_iFaceIndex % _iCountEachPage].Opacity = 1.0;
                    }
                    else
                    {
                        ImageCtrlList[_iFaceIndex % _iCountEachPage].Opacity = 0.3;
                    }


                    sri.Stream.Dispose();
                    sri.Stream.Close();

                    // Advances only on success. On a download error or a decode exception the
                    // watchdog stays running, fires and requests the same thumbnail again.
                    _iFaceIndex = _iFaceIndex + 1;


                    // Last background reached: stop the chain; only Prev stays usable.
                    if (_iFaceIndex > _iTotalFace - 1)
                    {
                        _bIsStopDownloadThumbnail = true;
                        _bIsStartDownloadThumbnail = false;
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = false;
                    }
                    else
                    {
                         // Page full. For example after the second page _iFaceIndex is 36 > 18, so
                         // Prev is enabled; after the first page it is 18, so Prev stays disabled.
                         if (_iFaceIndex % _iCountEachPage == 0)
                         {
                             _bIsStopDownloadThumbnail = true;
                             _bIsStartDownloadThumbnail = false;
                             if (_iFaceIndex > _iCountEachPage)
                             {
                                 btnPrev.IsEnabled = true;
                             }
                             else
                             {
                                 btnPrev.IsEnabled = false;
                             }
                             btnNext.IsEnabled = true;
                         }
                         else
                         {
                             // Page not full yet: queue the next thumbnail.
                             _bIsStopDownloadThumbnail = false;
                             _bIsStartDownloadThumbnail = true;

                         }
                     }
                    downthumbnailtimer.Stop();

                }
                catch
                {

                }
            }
        }

        void webClientdownload_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The body is the background count as plain text.
                System.IO.StreamReader sr = new StreamReader(e.Result);
                string strResult = sr.ReadToEnd();
                sr.Close();
                getTotalFace(strResult);
            }
        }

        private void getTotalFace(string strValue)
        {
            try
            {
                // Non-numeric text throws and the catch sets the count to 0, so no thumbnails are
                // fetched.
                _iTotalFace = Convert.ToInt32(strValue);
                  
                if (_iTotalFace > 0)
                {
                    // Names are numbered from 1: a count of 3 gives PNG and GIF names for 1, 2 and
                    // 3, stored at list positions 0 to 2.
                    for (int i = 1; i <= _iTotalFace; i++)
                    {
                        string strfacename = "giffaceoffmaker"+i.ToString()+".png";
                        facenamelist.Add(strfacename);
                        string strfacegif = "giffaceoffmaker" + i.ToString() + ".gif";
                        bigfacenamelist.Add(strfacegif);
                        DownloadFace ds = new DownloadFace();
                        ds._bIsDownload = false;
                        ds._iCurrentIndex = i - 1;
                        DownloadFaceList.Add(ds);
                    }
                    // Starts the thumbnail chain from the Rendering handler.
                    _bIsStartDownloadThumbnail = true;

                }
            }
            catch
            {
                _iTotalFace = 0;
            }
        }

        private void SelectPhoto_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse) return;
            //打开文件
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = "JPEG File(*.jpg)|*.jpg";
            openDlg.Multiselect = false;
            if (openDlg.ShowDialog() == true)
            {
                // Clears any previous polygon, zoom, pan and adjustments before the new photo
                // arrives.
                InitData();
                //设置选择的原图像
                YourPhotoFilePath.Text = openDlg.File.Name;
                Stream fs = openDlg.File.OpenRead();
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(fs);
                // Three separate bitmaps from one decode: the source stays untouched, while the
                // clip and effect copies can be flipped.
                _wbitmapSource = new WriteableBitmap(bitmap);
                _wbitmapSource.Invalidate();
                _wbClipBitmap = new WriteableBitmap(bitmap);
                _wbClipBitmap.Invalidate();
                _wbEffectBitmap = new WriteableBitmap(bitmap);
                _wbEffectBitmap.Invalidate();
                PhotoImage.Source = _wbitmapSource;
                imageCanvas.Source = _wbitmapSource;
                fs.Dispose();
                fs.Close();
                // A new polygon has no points yet, so confirming is disabled until the first
                // stroke ends.
                AddPoint.IsEnabled = false;
                BtnUndo.IsEnabled = true;
                string strTooltipTip = (Application.Current as App).strbinding.strHowClipTooltipws;
                TooltipText.Text = strTooltipTip;
                TooltipStackPanel.Visibility = System.Windows.Visibility.Visible;
                TooltipStackPanel.Height = 100;
                ClipRectangle.Visibility = System.Windows.Visibility.Collapsed; 
            } 
            // The demo plays only before the first PhotoImage_SizeChanged and only if DemoPlay is
            // ticked.
            if (_wbitmapSource != null)
            {
                if (DemoPlay.IsChecked == true && _bIsFirstLoadImage)
                {
                    Demo DemoWindow = new Demo();
                    DemoWindow.Show();
                }
            }
        }
        private void RotatePhotoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Rotation is applied on release, in RotatePhotoSlider_MouseLeftButtonUp.
            if (_wbitmapSource == null) { return; }
        }
        //图片加载完毕事件
        private void PhotoImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // imageCanvas and ClipCanvas follow PhotoImage's size so clip points, the clip
            // geometry and rendered bitmaps share one coordinate space.
            _ImageCtrlWidth = e.NewSize.Width;  
            _ImageCtrlHeight = e.NewSize.Height;
            imageCanvas.Width = _ImageCtrlWidth;
            imageCanvas.Height = _ImageCtrlHeight;
            ClipCanvas.Width = _ImageCtrlWidth;
            ClipCanvas.Height = _ImageCtrlHeight;
            if (_bIsFirstLoadImage)
            {
                _bIsFirstLoadImage = false;
            }
        }

        private void PhotoImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_bIsUse) return;
            // With UseClip ticked, a press starts a freehand stroke; otherwise it starts a pan of
            // the photo.
            if (UseClip.IsChecked == true)
            {
                _bIsAddClipPoint = true;
            }
            else
            {
                MouseDownPoint.X = e.GetPosition(PhotoImage).X;
                MouseDownPoint.Y = e.GetPosition(PhotoImage).Y;
                this.Cursor = Cursors.Hand;
                _IsImageCtrlMove = true;
                _bIsAddClipPoint = false;
            }
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
           
        }
        private void PhotoImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Commits the pan by folding the drag offset into both totals. Example: totals 0, drag
            // 30 gives 30; a later drag of -10 gives 20.
            if (_IsImageCtrlMove)
            {
                _IsImageCtrlMove = false;
                this.Cursor = Cursors.Arrow;
                _ImageCtrlPrevLeft = _ImageCtrlLeft + _ImageCtrlPrevLeft;
                _ImageCtrlPrevTop = _ImageCtrlTop + _ImageCtrlPrevTop;
                _ImageMoveOffsetX = _ImageMoveOffsetX + _ImageCtrlLeft;
                _ImageMoveOffsetY = _ImageMoveOffsetY + _ImageCtrlTop;
                if (_bIsMerger && !AddPoint.IsEnabled && !_bClickEffect)
                {
                    MergerBitmap();
                }
            }
            //继续加线
            _bIsMoveClipPoint = false;
            _bIsAddClipPoint = false;
            if (!_bIsAlReadyClip)
            {
                if (ClipPointCollectionList.Count > 0)
                {
                    AddPoint.IsEnabled = true;
                }
            }

        }
        private void PhotoImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Panning re-renders the photo at the committed plus current offset; the clip geometry
            // does not move, so the photo slides under a fixed outline.
            if (_IsImageCtrlMove)
            {
                _ImageCtrlLeft = e.GetPosition(PhotoImage).X - MouseDownPoint.X;
                _ImageCtrlTop = e.GetPosition(PhotoImage).Y - MouseDownPoint.Y;
                PhotoImage.Source = getCurrentMoveImage();
                // Panning keeps the tooltip timer counting from zero.
                _VisibleIntervalTime = 0;

                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }

            }
            else
            {
               
                //增加点
                if (UseClip.IsChecked == true && _bIsAddClipPoint)
                {
                    // Each recorded point gets both a vertex in ClipPointCollectionList and a
                    // marker on ClipCanvas, keeping their indexes aligned.
                    if (_iDrawLineInterval >= 10)
                    {
                        _iDrawLineInterval = 0;
                        getAllPoint(e.GetPosition(PhotoImage));
                        AddClipPoint(e.GetPosition(PhotoImage).X, e.GetPosition(PhotoImage).Y);
                    }
                    _iDrawLineInterval++;
                }
                else
                {
                    // Not drawing: a press on a clip point may be dragging it.
                    getClipPointMovePosition(e);
                    if (element != null)
                    { 
                        if (_bIsMerger && !AddPoint.IsEnabled)
                        {
                            mergerPhoto();
                        }
                    }
                }
            }
        }

        //Zoom In
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Each click adds 0.1 up to 3.0. The zoomed render is centred, and ComputeOffsetValue
            // keeps later pans continuing from this view.
            if (!_bIsUse) return;
            if (_wbitmapSource != null)
            {
                ZoomRatio = ZoomRatio + 0.1;
                if (ZoomRatio > 3.0)
                {
                    ZoomRatio = 3.0;
                }
                PhotoImage.Source = getCurrentImage();
                ComputeOffsetValue();
                
                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        //Zoom Out
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Each click removes 0.1 down to 0.5.
            if (!_bIsUse) return;
            if (_wbitmapSource != null)
            {
                ZoomRatio = ZoomRatio - 0.1;
                if (ZoomRatio < 0.5)
                {
                    ZoomRatio = 0.5;
                }
                PhotoImage.Source = getCurrentImage();
                ComputeOffsetValue();

                 if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
                 TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private WriteableBitmap getCurrentImage()
        { 
            // Renders imageCanvas at the zoomed size, cropped to the control size and centred.
            // Example: width 400 at zoom 1.5 makes the canvas 600 wide and shifts it by -(600 -
            // 400) / 2 = -100, plus the committed pan.
            imageCanvas.Source = _wbEffectBitmap;
            imageCanvas.Width = _ImageCtrlWidth * ZoomRatio;
            imageCanvas.Height = _ImageCtrlHeight * ZoomRatio;
            WriteableBitmap bmap = new WriteableBitmap((int)_ImageCtrlWidth, (int)_ImageCtrlHeight);
            double tempWidth = (_ImageCtrlWidth * ZoomRatio - _ImageCtrlWidth) / 2.0;
            double tempHeight = (_ImageCtrlHeight * ZoomRatio - _ImageCtrlHeight) / 2.0;
            TranslateTransform trans = new TranslateTransform();
            trans.X = -tempWidth + _ImageMoveOffsetX;
            trans.Y = -tempHeight + _ImageMoveOffsetY;
            bmap.Render(imageCanvas, trans);
            bmap.Invalidate();
            return bmap;
        }
        private void ComputeOffsetValue()
        {
            // Same offset that getCurrentImage used, so a following pan in getCurrentMoveImage
            // starts from the zoomed and centred view.
            _ImageCtrlPrevLeft = -(imageCanvas.Width - _ImageCtrlWidth) / 2.0 + _ImageMoveOffsetX;
            _ImageCtrlPrevTop = -(imageCanvas.Height - _ImageCtrlHeight) / 2.0 + _ImageMoveOffsetY;
        }
        private WriteableBitmap getCurrentMoveImage()
        {
            // Does not resize imageCanvas, so the current zoom is kept while panning.
            imageCanvas.Source = _wbEffectBitmap;
            WriteableBitmap bmap = new WriteableBitmap((int)_ImageCtrlWidth, (int)_ImageCtrlHeight);
            TranslateTransform trans = new TranslateTransform();
            trans.X = _ImageCtrlLeft + _ImageCtrlPrevLeft;
            trans.Y = _ImageCtrlTop + _ImageCtrlPrevTop;
            bmap.Render(imageCanvas, trans);
            bmap.Invalidate();
            return bmap;
        }


        private WriteableBitmap getCurrentMoveImage2(WriteableBitmap bmp)
        {
            // Same as getCurrentMoveImage but with the given bitmap as source; imageCanvas keeps
            // that source afterwards.
            imageCanvas.Source = bmp; 
            WriteableBitmap bmap = new WriteableBitmap((int)_ImageCtrlWidth, (int)_ImageCtrlHeight);
            TranslateTransform trans = new TranslateTransform();
            trans.X = _ImageCtrlLeft + _ImageCtrlPrevLeft;
            trans.Y = _ImageCtrlTop + _ImageCtrlPrevTop;
            bmap.Render(imageCanvas, trans);
            bmap.Invalidate();
            return bmap;
        }

        //确定
        private void AddPoint_Click(object sender, RoutedEventArgs e)
        {
            // At least two vertices are needed for a polygon.
            if (ClipPointCollectionList.Count > 1)
            {
                _bIsAddClipPoint = true;
                string strfinalAddPoint = (Application.Current as App).strbinding.strClipAfterTooltip;
                TooltipText.Text = strfinalAddPoint;
                TooltipStackPanel.Height = 40;
                TooltipImage.Visibility = System.Windows.Visibility.Collapsed;
                UseClip.IsChecked = false;
                RotatePhotoSlider.IsEnabled = true;
                // getClipImage must set PhotoImage.Clip first: mergerPhoto cuts the photo out by
                // that clip's bounds.
                getClipImage( );
                InitButtonState();
                 _bIsAlReadyClip = true;
                TooltipStackPanel.Visibility = System.Windows.Visibility.Visible;
                _VisibleIntervalTime = 0;
                VisibleTimer.Stop();
                VisibleTimer.Start();
                AddPoint.IsEnabled = false;
                // With a whole-picture effect active only Default is enabled; otherwise all
                // cut-out adjustment controls are.
                if (_bClickEffect)
                {
                    btnDefault.IsEnabled = true;
                }
                else
                {
                    InitButtonState2();
                }
                mergerPhoto();
            }
        }

        private void InitButtonState2()
        {
            btnDefault.IsEnabled = true;
            BrightnessSlider.IsEnabled = true;
            ContrastSlider.IsEnabled = true;
            GammaSlider.IsEnabled = true;
            btnAdjust.IsEnabled = true;
            SaturationSlider.IsEnabled = true;
            HueSlider.IsEnabled = true;
            RotatePhotoSlider.IsEnabled = true; 
        }
        private void VisibleTimer_Tick(object sender, EventArgs args)
        {
            // Hides the tooltip on the sixth tick after the counter was reset.
            if (_VisibleIntervalTime >= 5)
            {
                _VisibleIntervalTime = 0;
                (sender as DispatcherTimer).Stop();
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                _VisibleIntervalTime = _VisibleIntervalTime + 1;
            }
        }
        private void DelPoint_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse) return;
            // Flips the working copies vertically and re-renders at the current zoom;
            // _wbitmapSource stays unflipped, and _bIsFlip tracks parity for InitUndoData.
            if (_wbClipBitmap != null)
            {
                _wbClipBitmap = _wbClipBitmap.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                _wbEffectBitmap = _wbEffectBitmap.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                PhotoImage.Source = getCurrentImage();
                ComputeOffsetValue();
                if (_bIsFlip)
                {
                    _bIsFlip = false;
                }
                else
                {
                    _bIsFlip = true;
                }
                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
            }
        }
        //得到裁剪后的图片
        private void getClipImage( )
        { 
            // The first vertex is both the figure's start point and its first segment; IsClosed
            // joins the last vertex back to the first.
            if (ClipPointCollectionList.Count > 1)
            {
                PathSegmentCollection collection = getAllClipPointCollection();
                PathFigure pf = new PathFigure();
                pf.StartPoint = ((LineSegment)collection[0]).Point;
                pf.IsClosed = true;
                pf.Segments = collection;
                PathGeometry pg = new PathGeometry();
                PathFigureCollection pitem = new PathFigureCollection();
                pitem.Add(pf);
                pg.Figures = pitem;
                PhotoImage.Clip = pg;
            }
        }
        //得到所有的X,Y坐标值
        private PathSegmentCollection getAllClipPointCollection()
        {
            // One LineSegment per vertex, in drawing order.
            int index = ClipPointCollectionList.Count;
            PathSegmentCollection col = new PathSegmentCollection();
            for (int i = 0; i < index; i++)
            {
                Point value = ClipPointCollectionList[i].point;
                LineSegment line = new LineSegment();
                line.Point = value;
                col.Add(line);
            }
            return col;
        }
        //增加一个点，当鼠标按下后拖动即开始加点
        private void AddClipPoint(double X, double Y)
        {
            // Each marker wires its own press, move and release handlers so it can be dragged once
            // drawing has ended.
            ClipPoint pt = new ClipPoint();
            pt.MouseLeftButtonDown += new MouseButtonEventHandler(clippoint_MouseLeftButtonDown);
            pt.MouseLeftButtonUp += new MouseButtonEventHandler(clippoint_MouseLeftButtonUp);
            pt.MouseMove += new MouseEventHandler(clippoint_MouseMove);
            // Placed 5 units up and left of the pointer.
            pt.SetValue(Canvas.LeftProperty, X - 5);
            pt.SetValue(Canvas.TopProperty, Y - 5);
            ClipCanvas.Children.Add(pt);
        }

        private void clippoint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Points can only be dragged when not in drawing mode. The marker's index in
            // ClipCanvas is also its vertex index.
            if (UseClip.IsChecked == false)
            {
                element = sender as UIElement;
                MouseDownPoint.X = e.GetPosition(PhotoImage).X;
                MouseDownPoint.Y = e.GetPosition(PhotoImage).Y;

                int index = ClipCanvas.Children.Count;
                for (int i = 0; i < index; i++)
                {
                    if (ClipCanvas.Children[i] as ClipPoint == sender as ClipPoint)
                    {
                        _iClipPointIndex = i;
                        break;
                    }
                }

                _bIsMoveClipPoint = true;
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        void clippoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the point drag; element = null stops the move handlers from re-merging.
            if (UseClip.IsChecked == false)
            {
                if (_bIsMoveClipPoint)
                {
                    _bIsMoveClipPoint = false;
                    _bIsAddClipPoint = false;
                    element = null;
                }
            }
        }
        void clippoint_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the point, then re-merges only while a point drag is in progress.
            getClipPointMovePosition(e);
            if (element != null)
            { 
                if (_bIsMerger && !AddPoint.IsEnabled)
                {
                    mergerPhoto();
                }
            } 
        }

        private void getClipPointMovePosition(MouseEventArgs e)
        {
            // Moves the dragged marker and its vertex together, then rebuilds the clip geometry so
            // the outline follows the pointer.
            if (UseClip.IsChecked == false)
            {
                if (_bIsMoveClipPoint)
                {
                    if (_iClipPointIndex != -1)
                    {
                        double X = e.GetPosition(PhotoImage).X;
                        double Y = e.GetPosition(PhotoImage).Y;
                        ClipCanvas.Children[_iClipPointIndex].SetValue(Canvas.LeftProperty, X - 5);
                        ClipCanvas.Children[_iClipPointIndex].SetValue(Canvas.TopProperty, Y - 5);
                        ClipPointCollectionList[_iClipPointIndex].point = new Point(X, Y);
                        getClipImage();
                    }
                }
            }
        }
         
        //清空所有的点和删除所有已绘制区域
        private void InitData()
        {
            //清空图片剪切区域
            PhotoImage.Clip = null;
            //清空锚点 
            ClipPointCollectionList.Clear();
            ClipCanvas.Children.Clear();
            //重新设置ZoomRatio值
            ZoomRatio = 1.0;
            // imageCanvas goes back to the control size so zoom restarts at 1.0.
            imageCanvas.Width = _ImageCtrlWidth;
            imageCanvas.Height = _ImageCtrlHeight;
            PhotoImage.RenderTransform = null;
            _ImageCtrlPrevLeft = 0;
            _ImageCtrlPrevTop = 0;
            _ImageCtrlLeft = 0;
            _ImageCtrlTop = 0;
            _ImageMoveOffsetX = 0;
            _ImageMoveOffsetY = 0;
            // Back to drawing mode with all editing buttons disabled until a new polygon is
            // confirmed.
            UseClip.IsChecked = true;
            _bIsAlReadyClip = false; 
            Merger.IsEnabled = false;
            Savebtn.IsEnabled = false;
            DelPoint.IsEnabled = false;
            ZoomIn.IsEnabled = false;
            ZoomOut.IsEnabled = false;
            btnDefault.IsEnabled = false;
            btnAdjust.IsEnabled = false; 
            ClipImage2.Source = null;
            _bIsMergerFinal = false;
            _ImageTemp = null;
            _wbClipBitmapNew = null;
            _ImageTemp = null;
            ClipImage2.Source = null;
            ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
            btnMinus_Hue.IsEnabled = false;
            btnPlus_Hue.IsEnabled = false;
            btnMinus_Satur.IsEnabled = false;
            btnPlus_Satur.IsEnabled = false;
            // Resets the saturation, hue, effects and rotation state as well.
            InitUndo2();
            _bIsAddClipPoint = false;
            _bIsFlip = false;
            TooltipImage.Visibility = System.Windows.Visibility.Visible; 
        }

        private void InitUndo2()
        {
            // Clears both adjustment values, both effect indexes, disables the cut-out sliders and
            // resets rotation to 0.
            SaturationSlider.Value = 0;
            HueSlider.Value = 0; 
            SaturationSlider.Value = 0;
            HueSlider.Value = 0;
            HueSlider.IsEnabled = false;
            hueValue = 0;
            SaturValue = 0;
            SaturationSlider.IsEnabled = false;
            _iEffectIndex = -1;
            SliderState(false);
            _iPhotoEffectIndex = -1;
            _bClickEffect = false;
            RotatePhotoSlider.Value = 0;
            RotatePhotoSlider.IsEnabled = false;
        }

        private void SaveSource()
        {
            // Needs a photo; the aspect ratio passed to the settings window comes from the
            // background, for example 320x240 gives 1.333.
            if (_wbitmapSource == null) { return; }
            TooltipStackPanel.Visibility = Visibility.Collapsed;
            //文件另存为
            double ratio = (double)_wbitmapface.PixelWidth /(double)_wbitmapface.PixelHeight;
            FunctionSetWindow functionDialog = new FunctionSetWindow(ratio);
            functionDialog.textBox2.Text = OutputWidth.ToString();
            functionDialog.textBox3.Text = OutputHeight.ToString();
            functionDialog.Show();
            // Saving itself continues in functionDialog_Closed once the settings window closes.
            functionDialog.Closed += functionDialog_Closed;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Savebtn_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse) return;
            SaveSource();
        }  

        private void DetectionLoginState()
        {
            // LoginState.txt is created empty if missing. Text longer than 3 characters is parsed
            // as a Boolean ("True" has 4, "False" 5); anything shorter counts as not logged in.
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var s = file.GetFileNames();
                IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("LoginState.txt",
                    FileMode.OpenOrCreate, file);
                StreamReader sr = new StreamReader(fileStream);
                string strValue = sr.ReadToEnd();
                fileStream.Dispose();
                if( strValue.Length > 3)
                {
                    (Application.Current as App).App_LoginState = Convert.ToBoolean(strValue);
                    // Logged in: no watermark. Otherwise the watermark is loaded for the preview
                    // and for saving.
                    if ((Application.Current as App).App_LoginState)
                    {
                        (Application.Current as App).App_Logobitmap = null;
                    }
                    else //加载logo
                    {
                        AddLogoBitmap();
                    }
                }
                else
                {
                    (Application.Current as App).App_LoginState = false;
                    AddLogoBitmap();
                }
            }
        }

        private void DetectionUserLoginState()
        {
            // The user name is the text from index 9 up to the first ';' of Data.txt; with the
            // first ';' at index 14 it is the five characters at 9..13. Without a ';' the name is
            // empty.
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var s = file.GetFileNames();
                IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("Data.txt",
                    FileMode.OpenOrCreate, file);

                StreamReader sr = new StreamReader(fileStream);
                string strValue = sr.ReadToEnd();
                int Index = strValue.IndexOf(";");

                if (Index == -1)
                {
                    strUserName = "";
                }
                else
                {
                    strUserName = strValue.Substring(9, Index - 9);
                }
                fileStream.Dispose();
                fileStream.Close();
                file.Dispose();
            }
        }
        /// <summary>
        /// 未登录时加载默认的logo文件
        /// </summary>
        private void AddLogoBitmap()
        {
            // Loaded once and cached on App. The 1x1 bitmap takes the PNG's size from SetSource.
            if ((Application.Current as App).App_Logobitmap == null)
            {
                //加载logo
                StreamResourceInfo trackingImage = System.Windows.Application.GetResourceStream(new Uri("logo/watermark2.png", UriKind.RelativeOrAbsolute));
                (Application.Current as App).App_Logobitmap = new WriteableBitmap(1, 1);
                (Application.Current as App).App_Logobitmap.SetSource(trackingImage.Stream);
                (Application.Current as App).App_Logobitmap.Invalidate();
                trackingImage.Stream.Dispose();
                trackingImage.Stream.Close();
                trackingImage = null;
            }
        }

        private WriteableBitmap GeneratePreviewEffect(int iIndex)
        {
            // Blits frame iIndex onto frame 0 in place and returns frame 0 itself, so frame 0
            // builds up the picture over the steps; the caller clones the result before caching
            // it.
            WriteableBitmap firstbitmap = (Application.Current as App).App_CustomEx[0].gifFrameList[0];
            WriteableBitmap BitmapToBlit = (Application.Current as App).App_CustomEx[0].gifFrameList[iIndex];
            Rect r = new Rect(0, 0, BitmapToBlit.PixelWidth, BitmapToBlit.PixelHeight);
            firstbitmap.Blit(r, BitmapToBlit, r);
            return firstbitmap;
        }
       
        private WriteableBitmap AddEffect()
        {
            // Same build-up as GeneratePreviewEffect but driven by App_BitmapIndex, which wraps
            // after the last frame, and drawn with Render.
            int i = (Application.Current as App).App_BitmapIndex++;
            if ((Application.Current as App).App_BitmapIndex > (Application.Current as App).App_CustomEx[0].iGifFrameCount - 1)
            {
                (Application.Current as App).App_BitmapIndex = 0;
            }
            WriteableBitmap firstbitmap = (Application.Current as App).App_CustomEx[0].gifFrameList[0];
            WriteableBitmap BitmapToBlit = (Application.Current as App).App_CustomEx[0].gifFrameList[i];
            Image r = new Image();
            r.Source = BitmapToBlit;
            firstbitmap.Render(r, null);
            firstbitmap.Invalidate();
            return firstbitmap;
        }

        private WriteableBitmap GenerateLogoBitmap()
        {
            // Returns null when no watermark is loaded. Otherwise returns a transparent bitmap of
            // the background's size with the watermark in the bottom-right corner.
            logo_bitmap = (Application.Current as App).App_Logobitmap;
            WriteableBitmap wbitmap = null;
            if (logo_bitmap != null)
            {
                wbitmap = new WriteableBitmap(_wbitmapface.PixelWidth, _wbitmapface.PixelHeight);
                Image image2 = new Image();
                image2.Source = logo_bitmap;
                image2.Width = logo_bitmap.PixelWidth;
                image2.Height = logo_bitmap.PixelHeight;

                // A watermark wider than the background is scaled to its width, keeping aspect:
                // 300x60 on a 200-wide background becomes 200x40 at (0, height - 40).
                if (logo_bitmap.PixelWidth > wbitmap.PixelWidth)
                {
                    image2.Width = wbitmap.PixelWidth;
                    image2.Height = ((double)wbitmap.PixelWidth / (double)logo_bitmap.PixelWidth) * logo_bitmap.PixelHeight;
                }
                TranslateTransform trans = new TranslateTransform();
                trans.X = wbitmap.PixelWidth - image2.Width;
                trans.Y = wbitmap.PixelHeight - image2.Height;
                wbitmap.Render(image2, trans);
                wbitmap.Invalidate();
            }
            return wbitmap;
        }
         
        private void functionDialog_Closed(object sender, EventArgs args)
        {
            if ((sender as FunctionSetWindow).DialogResult == true)
            {
                // Runs only when the settings window was confirmed, and writes only if a target
                // file is chosen.
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.DefaultExt = ".gif";
                dlg.Filter = "GIF files (*.gif)|*.gif";

                dlg.FilterIndex = 1;
                Stream stream_temp=null;

                if (dlg.ShowDialog() == true)
                {
                    // Custom size from the settings window replaces the defaults set from the
                    // GIF's first frame.
                    if ((sender as FunctionSetWindow)._bIsCustomSize)
                    {
                        OutputWidth = (sender as FunctionSetWindow).iWidth;
                        OutputHeight = (sender as FunctionSetWindow).iHeight;
                    }
                    Stream saveLocalFile = null;
                    try
                    {
                        saveLocalFile = dlg.OpenFile();

                        SrcImages.Clear();

                        // Every second cached preview frame is used: with 10 cached frames,
                        // entries 0, 2, 4, 6, 8 give 5 GIF frames. Each is turned into a stream
                        // and decoded back into SrcImages.
                        for (int i = 0; i < prevBitmaplist.Count; i += 2)
                        {
                            GifFrameBitmap bitmapEx = prevBitmaplist[i];
                            AddGifSource(bitmapEx.currentBitmap.ToImage().ToStream());
                        }
                        // encoder 
                        var encoder = new NGif.AnimatedGifEncoder();
                        encoder.Start(saveLocalFile);
                        HexColor(TransparentColor);
                        // HexColor of the default "FFFFFF" gives white with alpha 0.
                        encoder.SetTransparent(HexColor(TransparentColor));
                        // NGif repeat count 0 loops forever; 1 is passed when Loop is off.
                        encoder.SetRepeat(Loop ? 0 : 1);
                        encoder.SetDelay(1000 / FrameRate);
                        encoder.SetSize(OutputWidth, OutputHeight);
                        encoder.SetEffect(EffectNumber);

                        //add each photo in the slideshow
                        foreach (SourceImage src in SrcImages)
                        {
                            // Each frame becomes the background and MergerBitmap draws the cut-out
                            // onto it, so after saving _wbitmapface holds the last frame.
                            _wbitmapface = src.Wb; 
                            MergerBitmap();
                            // The chosen whole-picture effect is applied to a clone of the
                            // composite.
                            if (_bIsUseEffect && _iPhotoEffectIndex != -1)
                            {
                                EffectBitmap eb = new EffectBitmap();
                                if (_iPhotoEffectIndex == 1)
                                {
                                    _wbitmapFinal = eb.getGrayEffect(_wbitmapFinal.Clone());
                                }
                                else if (_iPhotoEffectIndex == 2)
                                {
                                    _wbitmapFinal = eb.getRedEffect(_wbitmapFinal.Clone(), EffectSlider.Value);
                                }
                                else if (_iPhotoEffectIndex == 3)
                                {
                                    _wbitmapFinal = eb.getGreenEffect(_wbitmapFinal.Clone(), EffectSlider.Value);
                                }
                                else if (_iPhotoEffectIndex == 4)
                                {
                                    _wbitmapFinal = eb.getBlueEffect(_wbitmapFinal.Clone(), EffectSlider.Value);
                                }
                            }

                             //加载logo
                            logo_bitmap = (Application.Current as App).App_Logobitmap;
                            if (logo_bitmap != null)
                            {
                                Image image2 = new Image();
                                image2.Source = logo_bitmap;
                                image2.Width = logo_bitmap.PixelWidth;
                                image2.Height = logo_bitmap.PixelHeight;

                                if (logo_bitmap.PixelWidth > _wbitmapFinal.PixelWidth)
                                {
                                    image2.Width = _wbitmapFinal.PixelWidth;
                                    image2.Height = ((double)_wbitmapFinal.PixelWidth / (double)logo_bitmap.PixelWidth) * logo_bitmap.PixelHeight;
                                }
                                TranslateTransform trans = new TranslateTransform();
                                trans.X = _wbitmapFinal.PixelWidth - image2.Width;
                                trans.Y = _wbitmapFinal.PixelHeight - image2.Height;
                                _wbitmapFinal.Render(image2, trans);
                                _wbitmapFinal.Invalidate();
                            }

                            encoder.AddFrame(_wbitmapFinal);
                        }
                        if (_bIsUseEffect)
                        {
                            PhotoImage2.Source = _wbitmapFinal;
                        }
                        encoder.Finish();
                        _wbitmapFinal = null;
                        GC.Collect();

                        //上传图片

                        Stream reader = saveLocalFile;
                        Stream writer = null;

                        var totalLength = reader.Length;
                        var fileData = new byte[totalLength];
                        reader.Seek(0, SeekOrigin.Begin);
                        reader.Read(fileData, 0, (int)totalLength);
                        writer = new MemoryStream(fileData, 0, (int)totalLength, true);
                        saveLocalFile.Close();
                        stream_temp = writer; 
                    }
                    catch (Exception ex)
                    {
                        if (saveLocalFile != null)
                        {
                            saveLocalFile.Close();
                        }
                        MessageBox.Show(ex.Message);
                    }
                }
                (Application.Current as App).App_BitmapIndex = 0;
                bool _bIsUploadPhoto = (sender as FunctionSetWindow)._bIsUpload;
                int iSecond =DateTime.Now.Second;
                // Upload runs only when bytes were produced and the settings window asked for it;
                // the current second is passed along.
                if (stream_temp != null && stream_temp.Length > 0)
                {
                    if (_bIsUploadPhoto)
                    {
                        UploadImageWindow uiw = new UploadImageWindow(iSecond, stream_temp, _strFinalName, strUserName, strPassword);
                        uiw.Show();
                    }
                   
                }
            }
        }



        private Color HexColor(string hex)
        {

            // "#" is ignored. Six digits give RRGGBB with alpha 0; eight give AARRGGBB. "80FF0000"
            // gives alpha 128, red 255, green and blue 0. Fewer than six digits make Substring
            // throw.
            hex = hex.Replace("#", "");

            byte a = 0;
            byte r = 255;
            byte g = 255;
            byte b = 255;
            int start = 0;

            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                start = 2;
            }

            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.FromArgb(a, r, g, b);
        }

        private void getFinalBlurBitmap()
        { //把实际点区域加入到图像

            // Starts from a fresh composite; the cut-out's display size times the ratios gives its
            // size in background pixels.
            MergerBitmap();
        
            rect_Width = RightWidthRatio * ClipImage2.Width;
            rect_Height = RightHeightRatio * ClipImage2.Height;

           int iwidth = Convert.ToInt32(rect_Width);
           int iheight = Convert.ToInt32(rect_Height);


           Point offset=new Point();

           offset.X = (double)ClipImage2.GetValue(Canvas.LeftProperty) ;
           offset.Y = (double)ClipImage2.GetValue(Canvas.TopProperty);
                          
            //复制该区域到新的BITMAP上
           double tempX = (offset.X * RightWidthRatio + RightWidthRatio);
           double tempY = (offset.Y * RightHeightRatio + RightHeightRatio);


           System.Windows.Controls.Image image2 = new System.Windows.Controls.Image();
           image2.Width = _wbitmapFinal.PixelWidth;
           image2.Height = _wbitmapFinal.PixelHeight;
           image2.Source = _wbitmapFinal;

           // Blurred composite shifted by that offset, so bmap3 holds the blurred pixels under the
           // cut-out.
           BlurEffect blur = new BlurEffect();
           blur.Radius = 10;
           image2.Effect = blur;

           WriteableBitmap bmap3 = new WriteableBitmap(iwidth, iheight);
           TranslateTransform trans = new TranslateTransform();
           trans.X = -tempX;
           trans.Y = -tempY;
           bmap3.Render(image2, trans);
           bmap3.Invalidate();


            // The cut-out at the same pixel size, used for its alpha.
            WriteableBitmap bmap2 = new WriteableBitmap(iwidth, iheight);

            Image image3 = new Image();
            image3.Source = ClipImage2.Source;
            image3.Width = iwidth;
            image3.Height = iheight;

            bmap2.Render(image3, null);
            bmap2.Invalidate();

            List<int> list = new List<int>();
            bool bIsVisible = true;
            list.Clear();
            // Scans each row for changes between transparent and opaque alpha and records the
            // pixel before, at and after each change, plus three pixels at a row end that is
            // opaque.
            for (int j = 0; j < iheight; j++)
            {
                for (int i = 0; i < iwidth; i++)
                {
                    int position = j * iwidth + i;
                    int A = bmap2.Pixels[position];
                    // Shifting 24 bits leaves the alpha byte for positive values and a negative
                    // number when the top bit is set, so A == 0 exactly when alpha is 0.
                    A = A >> 8;
                    A = A >> 8;
                    A = A >> 8;
                    if (i == 0)
                    {
                        if (A == 0)
                        {
                            bIsVisible = true;
                        }
                        else
                        {
                            bIsVisible = false;

                            list.Add(position);
                            list.Add(position + 1);
                            list.Add(position + 2);
                            
                        }

                    }
                    if (i == iwidth - 1)//最后一个像素
                    { 
                        if (A != 0)
                        {
                            list.Add(position - 2);
                            list.Add(position - 1);
                            list.Add(position );
                        }
                        
                    }
                    else
                    { 
                        if (A == 0)
                        {
                            if (!bIsVisible)
                            {
                                list.Add(position - 1);
                                list.Add(position);
                                list.Add(position + 1); 
                            }
                            bIsVisible = true;

                        }
                        else
                        {
                            if (bIsVisible)
                            {
                                list.Add(position - 1);
                                list.Add(position);
                                list.Add(position + 1);

                            }
                            bIsVisible = false;
                        }
                    }
                }
            }
            int count = list.Count;
            // Recorded pixels take the blurred values.
            for (int i = 0; i < count; i++)
            {
                int value = list[i];
                bmap2.Pixels[value] = bmap3.Pixels[value];
            }
            bmap2.Invalidate();

            // Ends by rebuilding _wbitmapFinal as a plain copy of the background.
            int width = _wbitmapface.PixelWidth;
            int height = _wbitmapface.PixelHeight;
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = _wbitmapface;
            _wbitmapFinal = new WriteableBitmap(width, height);
             _wbitmapFinal.Render(image, null);
             _wbitmapFinal.Invalidate();
        }

        private bool IsCheckNumber(char char1)
        {
            // Codes 48..57 are '0'..'9'; 97..122 below are 'a'..'z'.
            int i = Convert.ToInt32(char1);
            if (i >= 48 && i <= 57)
            {
                return true;
            }
            return false;
        }
        private bool IsCheckLetter(char char1)
        {
            int i = Convert.ToInt32(char1);
            if (i >= 97 && i <= 122)
            {
                return true;
            }
            return false;
        }

        private string CheckFinalName(string FinalName)
        {
            string strFinalName = ""; 
            // Names over 20 characters are cut to 20 and lowercased; shorter names keep their
            // case.
            if (FinalName.Length > 20)
            {
                strFinalName = FinalName.Substring(0, 20).ToLower();
            }
            else
            {
                strFinalName = FinalName;
            }
            int length = strFinalName.Length;
            string tempFinalName = "";
            // Characters passing the digit or lowercase test are copied from FinalName, anything
            // else becomes '-'. "My Face!" gives "-y--ace-".
            for (int i = 0; i < length; i++)
            {
               char chartemp=Convert.ToChar(strFinalName.Substring(i,1));
               if (IsCheckNumber(chartemp))
               {
                   tempFinalName = tempFinalName + FinalName.Substring(i,1);
               }
               else if (IsCheckLetter(chartemp))
               {
                   tempFinalName = tempFinalName + FinalName.Substring(i, 1);
               }
               else
               {
                   tempFinalName = tempFinalName + "-";
               }
            }
            return tempFinalName;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same release logic as PhotoImage_MouseLeftButtonUp, so a pan or stroke also ends
            // when the button is released outside the photo.
            if (_IsImageCtrlMove)
            {
                _IsImageCtrlMove = false;
                this.Cursor = Cursors.Arrow;
                _ImageCtrlPrevLeft = _ImageCtrlLeft + _ImageCtrlPrevLeft;
                _ImageCtrlPrevTop = _ImageCtrlTop + _ImageCtrlPrevTop;
                _ImageMoveOffsetX = _ImageMoveOffsetX + _ImageCtrlLeft;
                _ImageMoveOffsetY = _ImageMoveOffsetY + _ImageCtrlTop;
                if (_bIsMerger && !AddPoint.IsEnabled && !_bClickEffect)
                {
                    MergerBitmap();
                }
            }
            //继续加线
            _bIsMoveClipPoint = false;
            _bIsAddClipPoint = false;
            if (!_bIsAlReadyClip)
            {
                if (ClipPointCollectionList.Count > 0)
                {
                    AddPoint.IsEnabled = true;
                }
            }
        }

        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets a clip point keep following the pointer outside PhotoImage.
            getClipPointMovePosition(e);
           
        }
         
        private void getAllPoint(Point point)
        {
            // Appends one vertex; the marker for it is added by AddClipPoint right after.
            ClipPointCollection collection = new ClipPointCollection();
            collection.point.X = point.X;
            collection.point.Y = point.Y;
            ClipPointCollectionList.Add(collection);
        }
        private void Merger_Click(object sender, RoutedEventArgs e)
        {
            // Redraws the composite and marks it final so btnAdjust does not merge again.
            getFinalClipBitmap();
            MergerBitmap();
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            _bIsMergerFinal = true;
        }

        private void mergerPhoto()
        {
            // Does nothing while a thumbnail or background download holds the busy lock.
            if (!_bIsStopDownloadThumbnail) return;
            // Cut-out from PhotoImage's clip; null when there is no photo or no clip.
            _wbClipBitmapNew = getClipBitmap();
            WriteableBitmap wbitmaptemp = _wbClipBitmapNew;
            // Order: tone effect by _iEffectIndex, then saturation and hue if either is non-zero,
            // then rotation. _ImageTemp keeps the result before rotation.
            if (_iEffectIndex == -1)
            {
                if (wbitmaptemp != null)
                {
                    if (hueValue == 0.0 && SaturValue == 0.0)
                    {
                        _ImageTemp = new Image();
                        _ImageTemp.Source = wbitmaptemp;
                        WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                        wbitmaprotate.Invalidate();
                        ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
                    }
                    else
                    {
                        Saturation saturation = new Saturation(wbitmaptemp,SaturValue, hueValue);
                        WriteableBitmap wbSatur = saturation.getCurrentBitmap();
                        _ImageTemp = new Image();
                        _ImageTemp.Source = wbSatur;
                        WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                        wbitmaprotate.Invalidate();
                        ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
                    }
                }
            }
            else
            {
                if (wbitmaptemp != null )
                {
                    EffectBitmap eb = new EffectBitmap();
                    WriteableBitmap wbitmapEffect = null;
                    if (_iEffectIndex == 1)
                    {
                        wbitmapEffect = eb.getBrightnessEffect(wbitmaptemp, (int)(BrightnessValue));
                    }
                    else if (_iEffectIndex == 2)
                    {
                        wbitmapEffect = eb.getContrastEffect(wbitmaptemp, (int)(ContrastValue));
                    }
                    else if (_iEffectIndex == 3)
                    {
                        wbitmapEffect = eb.getGammaEffect(wbitmaptemp, GammaValue);
                    }
                    if (hueValue == 0.0 && SaturValue == 0.0)
                    {
                        _ImageTemp = new Image();
                        _ImageTemp.Source = wbitmapEffect;
                        WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                        wbitmaprotate.Invalidate();
                        ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
                    }
                    else
                    {
                        Saturation saturation = new Saturation(wbitmapEffect, SaturValue, hueValue);
                        WriteableBitmap wbSatur = saturation.getCurrentBitmap();
                        _ImageTemp = new Image();
                        _ImageTemp.Source = wbSatur;
                        WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                        wbitmaprotate.Invalidate();
                        ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
                    }
                    
                }
            }
            // The frame's inner preview shows the cut-out without adjustments.
            ClipRectangle.ClipImage.Source = wbitmaptemp;
            // MergerBitmap draws ClipImage2's current content onto a fresh copy of the background.
            MergerBitmap();
            // A whole-picture effect is reapplied on the new composite.
            if (_bClickEffect && _iPhotoEffectIndex != -1)
            {
                EffectBitmap eb = new EffectBitmap();
                if (_iPhotoEffectIndex == 1)
                {
                    PhotoImage2.Source = eb.getGrayEffect(_wbitmapFinal);
                }
                else if (_iPhotoEffectIndex == 2)
                {
                    PhotoImage2.Source = eb.getRedEffect(_wbitmapFinal, EffectSlider.Value);
                }
                else if (_iPhotoEffectIndex == 3)
                {
                    PhotoImage2.Source = eb.getGreenEffect(_wbitmapFinal, EffectSlider.Value);
                }
                else if (_iPhotoEffectIndex == 4)
                {
                    PhotoImage2.Source = eb.getBlueEffect(_wbitmapFinal, EffectSlider.Value);
                }
            }
            // The overlay is visible only when a background, a photo and a cut-out all exist;
            // checkBox1 controls the frame.
            if (_wbitmapface != null && _wbitmapSource != null && _wbClipBitmapNew != null)
            {
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
                if (!_bClickEffect)
                {
                    ClipImage2.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipImage2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                ClipRectangle.Visibility = System.Windows.Visibility.Collapsed; 
                ClipImage2.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private WriteableBitmap getClipBitmap() {
            if (_wbitmapSource == null) { return null; }
            if (PhotoImage.Clip == null) { return null; }
            // Renders PhotoImage shifted so the clip's bounding box starts at the origin. Bounds
            // (40, 30, 100, 120) give a 100x120 bitmap translated by (-40, -30).
            double X = PhotoImage.Clip.Bounds.Left;
            double Y = PhotoImage.Clip.Bounds.Top;
            int w = (int)PhotoImage.Clip.Bounds.Width;
            int h = (int)PhotoImage.Clip.Bounds.Height;
            WriteableBitmap clipbitmap = new WriteableBitmap(w, h);
            TranslateTransform trans = new TranslateTransform();
            trans.X = -X;
            trans.Y = -Y;
            clipbitmap.Render(PhotoImage, trans);
            clipbitmap.Invalidate();
            return clipbitmap;
        }
        private void getFacePosition()
        {
            //计算裁剪后的图片尺寸
            Image image = new Image();
            // Converts ClipImage2's layout from display units to background pixels. Ratio 2 with
            // the overlay at (60, 80), sized 100x120, draws at (120, 160), sized 200x240; Uniform
            // keeps the aspect within that box.
            image.Stretch = Stretch.Uniform;
            image.Source = ClipImage2.Source;
            rect_Width = RightWidthRatio * ClipImage2.Width; 
            rect_Height = RightHeightRatio * ClipImage2.Height;
            image.Width = rect_Width;
            image.Height = rect_Height;
                
            rect_left = (double)ClipImage2.GetValue(Canvas.LeftProperty) * RightWidthRatio;
            rect_top = (double)ClipImage2.GetValue(Canvas.TopProperty) * RightHeightRatio;

            //移动点到目光的地方
             TranslateTransform trans = new TranslateTransform();
             trans.X = rect_left;
             trans.Y = rect_top;
            _wbitmapFinal.Render(image, trans);
            _wbitmapFinal.Invalidate();

            if (_bIsUseEffect)
            {
                PhotoImage2.Source = _wbitmapFinal;
            }
            // Pixel rectangle of the placed cut-out.
            _rectPixel = new Rect(rect_left, rect_top, rect_Width, rect_Height); 
        }
        private void CopyPixels()
        { 
        }

        private void MergerBitmap()
        {
            // Every merge starts from a clean copy of the background, so earlier placements never
            // stay behind.
            if (_wbitmapface != null)
            {
                int width = _wbitmapface.PixelWidth;
                int height = _wbitmapface.PixelHeight;
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = _wbitmapface;
                _wbitmapFinal = new WriteableBitmap(width, height);

                _wbitmapFinal.Render(image, null);
                _wbitmapFinal.Invalidate(); 
                blurPositionList.Clear();
                _iPosIndex = 0;
                 getFacePosition();
               
                // Enables live re-merging in the pan, zoom, flip and drag handlers.
                _bIsMerger = true;
                _bIsMergerFinalBitmap = true;
                if (_bIsUseEffect)
                {
                    PhotoImage2.Source = _wbitmapFinal;
                }
            }
        }

        private void setFuzzyPixel(int position1, int position2,int position3, WriteableBitmap bitmap)
        {
             
            // Sets pixel position3 of _wbitmapFinal to opaque red, 0xffff0000 in ARGB.
            uint c1 = (uint)_wbitmapface.Pixels[position1];
            uint r1 = (c1 >> 16) & 0xFF;
            uint g1 = (c1 >> 8) & 0xFF;
            uint b1 = c1 & 0xFF; 
            uint c2 = (uint)bitmap.Pixels[position2];
            uint r2 = (c2 >> 16) & 0xFF;
            uint g2 = (c2 >> 8) & 0xFF;
            uint b2 = c2 & 0xFF;
            double scale = 0.0;
            uint c = 0xffff0000;
            _wbitmapFinal.Pixels[position3] = (int)c;
            
        }

        private void getBlurBitmap(int iLeft, int iTop, int Width, int Height)
        {
            // Blurred copy of the whole composite, radius 6, same size as _wbitmapFinal, so pixel
            // indexes match between the two.
            _wbitmapBlur = new WriteableBitmap(_wbitmapFinal.PixelWidth, _wbitmapFinal.PixelHeight);

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = _wbitmapFinal;

            BlurEffect blur = new BlurEffect();
            blur.Radius = 6;
            image.Effect = blur;

            TranslateTransform trans = new TranslateTransform();
            trans.X = -iLeft;
            trans.Y = -iTop;
            _wbitmapBlur.Render(image, null);
            _wbitmapBlur.Invalidate();
        }
         

        private void setBlurPixel(int iLeft, int iTop)
        {
            // Copies blurred pixels into the composite at each listed index.
            int count = blurPositionList.Count;
            for (int i = 0; i < count; i++)
            {
                int position=blurPositionList[i].position;
                _wbitmapFinal.Pixels[position] =_wbitmapBlur.Pixels[position];
            }
            _wbitmapFinal.Invalidate();
        }
        private void SetPixel(int i, int j, int color)//颜色用ARGB同时表示
        {
            // Index uses _wbitmapFinal's width; getBlurBitmap makes the two bitmaps the same size.
            int width = _wbitmapFinal.PixelWidth;
            _wbitmapBlur.Pixels[j * width + i] = color;
        }
        //得到坐标点的RGB颜色
        public int GetPixel2(int i, int j)
        {
            // Coordinates are clamped to the edges: (-3, height + 2) reads pixel (0, height - 1).
            int x, y;
            int width = _wbitmapFinal.PixelWidth;
            int height = _wbitmapFinal.PixelHeight;
            if (i >= 0 && i < width)
            {
                x = i;
            }
            else if (i >= width)
            {
                x = width - 1;
            }
            else
            {
                x = 0;
            }

            if (j >= 0 && j < height)
            {
                y = j;
            }
            else if (j >= height)
            {
                y = height - 1;
            }
            else
            {
                y = 0;
            }

            int pixel = _wbitmapFinal.Pixels[y * width + x];

            return pixel;
        }

        /// <summary>
        /// A class rather than a struct, so getClipPointMovePosition can replace the point of the
        /// stored entry.
        /// </summary>
        private class ClipPointCollection
        {
            public Point point = new Point(0, 0);
        }

        /// <summary>
        /// bIsAddOverlayGray is set by FindFaceRect after it paints the gray mask into
        /// currentBitmap.
        /// </summary>
        public class GifFrameBitmap
        {
            public WriteableBitmap currentBitmap;
            public bool bIsAddOverlayGray;
        }


        private class DownloadFace
        {
            public int _iCurrentIndex;
            public bool _bIsDownload;
        }

        private class blurPosition
        {
            public int w;
            public int h;
            public int position;
        }


        private bool DetectionRoundPointValid(int position)
        {
            // True when the cut-out pixel at position is fully transparent, using the same alpha
            // test as getFinalBlurBitmap.
            if (_wbClipBitmapNew == null) return false;
            int A = _wbClipBitmapNew.Pixels[position];
            A = A >> 8;
            A = A >> 8;
            A = A >> 8;
            if (A == 0)//如果imagepoint的坐标位置点的alpha值为0表示是边缘
            {
                return true;
            }
            return false;
        }

        private bool DetectionPixel(int iSpan, int w, int h, int iWidth, int iHeight)
        {

            // Checks the pixels iSpan left and right of (w, h). Exactly one transparent means an
            // edge on this row; its column goes to _icurrentPixelPos. With iSpan 2 at column 10,
            // only (8, h) transparent returns true with 8.
            int count = 0;
            int position;
            int iRowSpan = 0;

            iRowSpan = w + iSpan;
            if (iRowSpan >= iWidth) iRowSpan = iWidth - iSpan;
            position = h * iWidth + iRowSpan;
            if (DetectionRoundPointValid(position)) { _icurrentPixelPos = iRowSpan; count++; }

            iRowSpan = w - iSpan;
            if (iRowSpan < 0) iRowSpan = 0;
            position = h * iWidth + iRowSpan;
            if (DetectionRoundPointValid(position)) { _icurrentPixelPos = iRowSpan; count++; }


            // None transparent: not an edge. Both transparent: the vertical neighbours decide.
            if (count == 1)
            {

                _bIsRowScanPoint = true;
                return true;
            }
            else if (count == 0)
            {

                _bIsRowScanPoint = true;
                return false;
            }

            iRowSpan = h + iSpan;
            if (iRowSpan >= iHeight) iRowSpan = iHeight - 1;
            position = iRowSpan * iWidth + w;
            if (DetectionRoundPointValid(position)) { count++; }


            iRowSpan = h - iSpan;
            if (iRowSpan < 0) iRowSpan = 0;
            position = iRowSpan * iWidth + w;
            if (DetectionRoundPointValid(position)) { count++; }
            _bIsRowScanPoint = false;
            // Three means both horizontal and exactly one vertical neighbour are transparent.
            if (count == 3) return true;

            return false;
        }

        private void Openbtn_Click(object sender, RoutedEventArgs e)
        {
            // Loads a local JPEG as the background instead of a downloaded GIF and scans it for
            // the face.
            if (!_bIsUse) return;
            //打开文件
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = "JPEG File(*.jpg)|*.jpg";
            openDlg.Multiselect = false;
            if (openDlg.ShowDialog() == true)
            {
                Stream fs = openDlg.File.OpenRead();
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(fs);

                _wbitmapface = new WriteableBitmap(bitmap);
                _wbitmapface.Invalidate();
                PhotoImage2.Source = _wbitmapface;
                scanface = new ScanBitmapFace(_wbitmapface);

                fs.Dispose();
                fs.Close();
            }
        }


        //添加GIF图片的
        private void AddGifSource(Stream stream)
        {
            // The stream is kept on the entry and also decoded into a WriteableBitmap for merging.
            SourceImage bitmap = new SourceImage();
            bitmap.Src = stream;
            bitmap.Filename = "gif";

            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.SetSource(stream);
            bitmap.Wb = new WriteableBitmap(bitmapimage);

            SrcImages.Add(bitmap);
            FirePropertyChanged("SrcImages");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string property)
        {
            // Only raised when something has subscribed.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
         
        public int FrameRate
        {
            get
            {
                return _frame_rate;
            }
            set
            {
                _frame_rate = value;
            }
        }
        public int OutputWidth
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public string FinalName
        {
            get
            {
                return _FinalName;
            }
            set
            {
                _FinalName = value;
            }
        }
        public int OutputHeight
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public bool Loop
        {
            get
            {
                return _loop;
            }
            set
            {
                _loop = value;
            }
        }

        public string TransparentColor
        {
            get
            {
                return _transparent_color;
            }
            set
            {
                _transparent_color = value;
            }
        }
        public int EffectNumber
        {
            get
            {
                return _effect_number;
            }
            set
            {
                _effect_number = value;
            }
        }
        public int Repeat
        {
            get
            {
                return _repeat;
            }
            set
            {
                _repeat = value;
            }
        }

        /// <summary>
        /// Read-only: the collection itself is cleared and refilled by functionDialog_Closed.
        /// </summary>
        public ObservableCollection<SourceImage> SrcImages
        {
            get
            {
                return _srcimages;
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
          
            // Paging works only when backgrounds exist and no download holds the busy lock.
            if (_iTotalFace == 0) return;
            if (!_bIsStopDownloadThumbnail) return;
            _bIsStopDownloadThumbnail = false;
            ImageRectangle.Visibility = System.Windows.Visibility.Collapsed; 
           
            // _iFaceIndex points past the current page, so going back subtracts two pages. With 40
            // backgrounds and index 40, the last page holds 4, so 40 - (4 + 18) = 18, the start of
            // page 2; with 36 backgrounds and index 36 it goes back 36 to 0.
            if (_iFaceIndex >= _iTotalFace)
            {
                int i = _iTotalFace % _iCountEachPage;
                if (i == 0)
                {
                    _iFaceIndex = _iFaceIndex - _iCountEachPage*2;
                }
                else
                {
                    _iFaceIndex = _iFaceIndex - (i + _iCountEachPage);  
                }
               
            }
            else
            {
                _iFaceIndex = _iFaceIndex - _iCountEachPage*2;
            }

            // Clamped to the first page; there Prev is disabled.
            if (_iFaceIndex <= 0)
            {
                _iFaceIndex = 0;
            }
           if (_iFaceIndex <= _iCountEachPage)
            {
                btnPrev.IsEnabled = false;
                btnNext.IsEnabled = true;

            }
           // Clears the slots and restarts the thumbnail chain from the new index.
           InitPageData();
           TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed; 
        }

        private void InitPageData()
        {
            // Nothing is loaded once the index is past the last background.
            if (_iFaceIndex < _iTotalFace)
            {
                ComputeCurrentPage();
                for (int i = 0; i < _iCountEachPage; i++)
                {
                    ImageCtrlList[i].Source = null;
                }
                _bIsStartDownloadThumbnail = true;
            }
        }

        private void ComputeCurrentPage()
        {
            // Page number is the ceiling of (index + 1) / 18: index 0 and 17 give page 1, index 18
            // gives page 2.
            int iValueLastPage = (_iFaceIndex +1)/ _iCountEachPage;
            int iValueCurrentPage = (_iFaceIndex + 1) % _iCountEachPage;
            if (iValueCurrentPage == 0)
            {
                CurrentPage.Content = iValueLastPage.ToString();
            }
            else
            {
                CurrentPage.Content = (iValueLastPage + 1).ToString();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_iTotalFace == 0) return;
            if (!_bIsStopDownloadThumbnail) return;
            _bIsStopDownloadThumbnail = false;
            ImageRectangle.Visibility = System.Windows.Visibility.Collapsed;
            // _iFaceIndex already points at the next page, so InitPageData loads it. At the end
            // nothing starts and the lock is released.
            InitPageData();
            if (_iFaceIndex >= _iTotalFace)
            {
                _bIsStopDownloadThumbnail = true;
                btnNext.IsEnabled = false;
            }
            if (_iFaceIndex > _iCountEachPage)
            {
                btnPrev.IsEnabled = true;
            }
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed; 
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse) return;
            // Undo also lets the preview animation show on PhotoImage2 again.
            _bIsUseEffect = false;
            if (_wbitmapSource != null)
            {
                if (ClipPointCollectionList.Count == 0)
                {
                    InitUndoData();
                }
                else
                {
                    // Removes up to 10 of the newest points per click. With 13 points the first
                    // click leaves 3; the second removes them and then resets everything.
                    for (int i = 0; i < 10; i++)
                    {
                        int count = ClipPointCollectionList.Count - 1;
                        if (count == -1)
                        {
                            InitUndoData();
                            break;
                        }
                        ClipPointCollectionList.RemoveAt(count);
                        ClipCanvas.Children.RemoveAt(count);

                    }
                    // After the polygon was applied, the clip is rebuilt from the remaining
                    // points.
                    if (_bIsAlReadyClip)
                    {
                        getClipImage();
                    }
                }

            }
            VisibleTimer.Stop();
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            _VisibleIntervalTime = 0;
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            
        }

        private void InitUndoData()
        {
            //清空图片剪切区域
            PhotoImage.Clip = null;
            //清空锚点 
            ClipPointCollectionList.Clear();
            ClipCanvas.Children.Clear();
            //重新设置ZoomRatio值
            ZoomRatio = 1.0;
            RotatePhotoSlider.IsEnabled = false;
            RotatePhotoSlider.Value = 0;
            PhotoImage.RenderTransform = null;
            PhotoImage.Source = _wbitmapSource;
              _ImageCtrlPrevLeft = 0;
            _ImageCtrlPrevTop = 0;
            _ImageCtrlLeft = 0;
            _ImageCtrlTop = 0;
            _ImageMoveOffsetX = 0;
            _ImageMoveOffsetY = 0;
            UseClip.IsChecked = true;
            _bIsAlReadyClip = false;
            AddPoint.IsEnabled = false;
            _bIsMerger = false;
            btnDefault.IsEnabled = false;
            BrightnessSlider.IsEnabled = false;
            ContrastSlider.IsEnabled = false;
            GammaSlider.IsEnabled = false;
            ZoomIn.IsEnabled = false;
            ZoomOut.IsEnabled = false;
            Savebtn.IsEnabled = false;
            Merger.IsEnabled = false;
            btnAdjust.IsEnabled = false;
            ClipImage2.Source = null;
            _bIsMergerFinal = false;
            ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
           
            SaturationSlider.Value = 0;
            HueSlider.Value = 0;
            HueSlider.IsEnabled = false;
            hueValue = 0;
            SaturValue = 0;
            SaturationSlider.IsEnabled = false;
            _wbClipBitmapNew = null;
            _ImageTemp = null;
            ClipImage2.Source = null;
            btnMinus_Hue.IsEnabled = false;
            btnPlus_Hue.IsEnabled = false;
            btnMinus_Satur.IsEnabled = false;
            btnPlus_Satur.IsEnabled = false;
            _iEffectIndex = -1;
            _bClickEffect = false;
            _iPhotoEffectIndex = -1;
            _bIsAddClipPoint = false;
            // An odd number of flips is undone so the working copies match the source again.
            if (_bIsFlip)
            {
                _wbClipBitmap = _wbClipBitmap.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                _wbEffectBitmap = _wbEffectBitmap.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                _bIsFlip = false;
            }
            PhotoImage2.Source = _wbitmapface;
            // With the clip cleared, mergerPhoto finds no cut-out, rebuilds the composite from the
            // background and hides the frame and overlay.
            mergerPhoto();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Requests the start-up page; FindTitle decides from its text whether editing is
            // enabled.
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri("http://www.gifface-host.example/myoindex.php?pcode=giffacephoto", UriKind.Absolute));    
        }

        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                string strResult = sr.ReadToEnd();
                FindTitle(strResult);
            }
        }

        private void FindTitle(string strValue)
        {
            // Reads the text one character at a time and compares the last seven characters with
            // five markers; the first hit sets the editing and advert flags and ends the scan.
            int length = strValue.Length;
            string strTempValue = "";
            _strTitle = ""; 
            for(int i=0;i<length;i++)
            {
                strTempValue = strTempValue + strValue.Substring(i, 1);
                int ilen = strTempValue.Length;
                string strTemp = "";
                if (strTempValue.Length > 7)
                {
                    strTemp = strTempValue.Substring(ilen-7, 7);
                }
                if (strTemp == "VISCOM<")
                {
                    _strTitle = "VISCOM";
                }
                else if (strTemp == "VISCOM0")
                {
                    _strTitle = "VISCOM0";
                }
                else if (strTemp == "VISCOM1")
                {
                    _strTitle = "VISCOM1";
                }
                else if (strTemp == "VISCOM2")
                {
                    _strTitle = "VISCOM2";
                }
                else if (strTemp == "VISCOM3")
                {
                    _strTitle = "VISCOM3";
                }
                if (_strTitle.Length > 5)
                {
                    // Every marker enables editing. The plain one leaves the advert flag as it
                    // was, the one ending in 0 clears it, and those ending in 1 to 3 set it.
                    if (_strTitle == "VISCOM")
                    {
                        _bIsUse = true;
                    }
                    else if(_strTitle=="VISCOM0")
                    {
                        _bIsDisplayAdver = false;
                        _bIsUse = true;
                    }
                    else if (_strTitle == "VISCOM1")
                    {
                        _bIsUse = true;
                        _bIsDisplayAdver = true;
                    }
                    else if (_strTitle == "VISCOM2")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;
                    }
                    else if (_strTitle == "VISCOM3")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;
                    }
                    else
                    {
                        _bIsUse = false;
                    }
                    // The advert browser is shown at once only for the marker ending in 1; for 2
                    // and 3 a popup comes first and the browser appears when it closes.
                    if (_bIsDisplayAdver)
                    {
                        if (_strTitle != "VISCOM2" && _strTitle != "VISCOM3")
                        {
                            webBrowser1.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        webBrowser1.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    if (_strTitle == "VISCOM2")
                    {
                        Adver adver = new Adver();
                        adver.Show();
                        adver.Closed += new EventHandler(adver_Closed);
                    }
                    if (_strTitle == "VISCOM3")
                    {
                        Adver adver = new Adver();
                        adver.Show();
                        // Marker 3 also sets _bForeverNotClose on the popup.
                        adver._bForeverNotClose = true;
                        adver.Closed += new EventHandler(adver_Closed);
                    }
                    break;
                }
            }
            // The background count is fetched whether or not a marker was found.
            _bIsStartReadTotalFace = true;
        }

        void adver_Closed(object sender, EventArgs args)
        {
            // Shows the advert browser once the popup closes.
            webBrowser1.Visibility = System.Windows.Visibility.Visible;
        }
         
        //加载更多
        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a thumbnail downloads that background; single clicks only record
            // the element.
            _elementImage = sender as UIElement;
            if (e.ClickCount == 2)
            {
                if (!_bIsStopDownloadThumbnail) { return; }
                _bIsStopDownloadThumbnail = false;
                if (_iTotalFace == 0) { return; }
                int iIndex = -1;
                int count = _iCountEachPage;
                for (int i = 0; i < count; i++)
                {
                    if (ImageCtrlList[i] == sender as Image)
                    {
                        iIndex = i;
                        // Highlight geometry for three rows of six: value2 = 5 - column, left
                        // margin -((value2 + 1) * 128 + value2 * 30). Column 0 gives -918, column
                        // 5 gives -128; row tops are 25, 173 and 321.
                        int value2 = 5 - i % 6;
                        if (i < 6)
                        {
                            ImageRectangle.Margin = new Thickness(-((value2 + 1) * 128+value2*30), 25.0, 0.0, 0.0);
                        }
                        else if (i >= 6 && i < 12)
                        {
                            ImageRectangle.Margin = new Thickness(-((value2 + 1) * 128+value2*30), 173.0, 0.0, 0.0);
                        }
                        else if (i >= 12 && i < 18)
                        {
                            ImageRectangle.Margin = new Thickness(-((value2 + 1) * 128+value2*30), 321.0, 0.0, 0.0);
                        }
                        break;
                    }
                }
                ImageRectangle.Visibility = System.Windows.Visibility.Visible;
                if (iIndex != -1)
                {
                    // Global index from the page label and slot: page 2, slot 3 gives 21, the GIF
                    // numbered 22.
                    _iCurDownloadFaceIndex = (Convert.ToInt32(CurrentPage.Content) - 1) * _iCountEachPage + iIndex;

                        WebClient webClient = new WebClient();
                        _webClient = webClient;
                        webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClientFacePhoto_OpenReadCompleted);
                        webClient.OpenReadAsync(new Uri("http://www.gifface-host.example/testing/giffaceoffmaker/" + bigfacenamelist[_iCurDownloadFaceIndex], UriKind.Absolute));
                        webClient.DownloadProgressChanged += webClientFacePhoto_DownloadProgressChanged; 
                  
    

                    ProgressText.Text = "0%";
                    AnimationDownload.Visibility = Visibility.Visible;
                    AnimationScale.Stop();
                    AnimationScale.Begin();
                    // A new one-second timer per download; timer_Tick ends the wait and stops it.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 1);
                    timer.Tick += new EventHandler(timer_Tick);
                    timer.Start();
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    ClipImage2.Visibility = System.Windows.Visibility.Collapsed; 
                    // Paging stays disabled until the background arrives or the wait ends.
                    btnPrev.IsEnabled = false;
                    btnNext.IsEnabled = false;
                }
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed; 
            }
        }

        /// <summary>
        /// The wait ends in one of three ways: ReadComplete already set the flag, the client went
        /// idle, or 120 one-second ticks passed. In the last case the request is cancelled. In the
        /// last two the spinner is hidden and the page buttons are enabled again.
        /// </summary>
        void timer_Tick(object sender, EventArgs args)
        {
            if (_bIsStopDownloadThumbnail)
            {
                (sender as DispatcherTimer).Stop();
                _iDownloadIntervalTimer = 0;
            }
            else if (!_webClient.IsBusy)
            {
                // Once the client is idle, the request has completed or failed. The wait ends here
                // even if decoding has not yet reported back: the spinner goes and the page buttons
                // follow ReadComplete's rule, which a failed download never reaches.
                _webClient.CancelAsync();
                _bIsStopDownloadThumbnail = true;
                _iDownloadIntervalTimer = 0;
                AnimationDownload.Visibility = Visibility.Collapsed;
                AnimationScale.Stop();
                btnPrev.IsEnabled = _iFaceIndex > _iCountEachPage;
                btnNext.IsEnabled = _iFaceIndex < _iTotalFace;
            }
            


            // About two minutes at one tick per second.
            if (_iDownloadIntervalTimer >= 120)
            {
                _webClient.CancelAsync();
                AnimationDownload.Visibility = Visibility.Collapsed;
                AnimationScale.Stop();
                _bIsStopDownloadThumbnail = true;
                _iDownloadIntervalTimer = 0;
                btnPrev.IsEnabled = _iFaceIndex > _iCountEachPage;
                btnNext.IsEnabled = _iFaceIndex < _iTotalFace;
                (sender as DispatcherTimer).Stop() ;
            }
            _iDownloadIntervalTimer++;
        }
        void webClientFacePhoto_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            ProgressText.Text = args.ProgressPercentage.ToString() + "%";
        }

        void webClientFacePhoto_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamResourceInfo sri = new StreamResourceInfo(e.Result, null);
                // The stream goes to a new reader that decodes frames off the UI thread.
                if (_readGifThread != null)
                {
                    _readGifThread = null;
                }
                _readGifThread = new ReadGifThread(sri.Stream,Dispatcher);
                // Removing before adding keeps exactly one subscription to the completion event.
                _readGifThread.ReadGifFrameComplete -= _readGifThread_ReadGifFrameComplete;
                _readGifThread.ReadGifFrameComplete += new EventHandler<CustomEventEx>(_readGifThread_ReadGifFrameComplete);

                _readGifThread.StartRead();
            }
        }

        /// <summary>
        /// A copy of the first decoded frame, which the preview loop draws over, serves both as
        /// wbitmap_Background, which is scanned for the face area, and as _wbitmapface, the bitmap
        /// the cut-out is merged onto. The entry is marked downloaded so its thumbnail stays
        /// opaque, and all face adjustments are reset.
        /// </summary>
        private void ReadComplete(WriteableBitmap wbitmaptemp)
        {
            RightImageSourceWidth = wbitmaptemp.PixelWidth;
            RightImageSourceHeight = wbitmaptemp.PixelHeight;
            wbitmap_Background = wbitmaptemp.Clone();
            _wbitmapface = wbitmap_Background;
            ImageCtrlList[_iCurDownloadFaceIndex % _iCountEachPage].Opacity = 1;
            DownloadFaceList[_iCurDownloadFaceIndex]._bIsDownload = true;
            

            AnimationDownload.Visibility = Visibility.Collapsed;
            AnimationScale.Stop();
            _bIsStopDownloadThumbnail = true;
            _bIsMergerFinal = false;

            // Same Prev and Next rule as timer_Tick.
            if (_iFaceIndex <= _iCountEachPage)
            {
                btnPrev.IsEnabled = false;
            }
            else
            {
                btnPrev.IsEnabled = true;
            }
            if (_iFaceIndex >= _iTotalFace)
            {
                btnNext.IsEnabled = false;
            }
            else
            {
                btnNext.IsEnabled = true;
            }
            InitUndo2();
            InitButtonState2();
        }

        void _readGifThread_ReadGifFrameComplete(object sender, CustomEventEx e)//加入数据
        {
            // The event comes from the reader thread, so the work is posted to the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                // Only a GIF with at least one frame replaces the current background; App_CustomEx
                // holds just that one entry.
                if (e.iGifFrameCount > 0)
                {
                    (Application.Current as App).App_CustomEx.Clear();
                    (Application.Current as App).App_CustomEx.Add(e);

                    (Application.Current as App).App_BitmapIndex = 0;
                    // The output size defaults to the GIF's first frame.
                    OutputWidth = e.gifFrameList[0].PixelWidth;
                    OutputHeight = e.gifFrameList[0].PixelHeight;
                    ReadComplete(e.gifFrameList[0]);
                    // Emptying the cache makes the Rendering handler rebuild preview frames from
                    // the new GIF.
                    prevBitmaplist.Clear();
                    _readGifThread.Dispose();
                    // Watermark preview overlay, when not logged in.
                    WriteableBitmap bmaptemp = GenerateLogoBitmap();//添加LOGO
                    if (bmaptemp != null)
                    {
                        logoimage1.Source = bmaptemp;
                    }
                    _bIsUseEffect = false;
                }
            });
            
        }

        private void FindFaceRect(Rect rect,int iIndex)
        {
            // Builds a mask the size of the background: each row from the scan's point list except
            // the last two gets black pixels from its left + 2 to its right - 2.
            int count = scanface.OverlayPointList.Count ;
            WriteableBitmap wbitmaptemp = new WriteableBitmap(wbitmap_Background.PixelWidth, wbitmap_Background.PixelHeight);
            try
            {
                for (int i = 0; i < count - 2; i++)
                {
                    int toppoint = scanface.OverlayPointList[i].smalltoppoint;
                    int leftpoint = scanface.OverlayPointList[i].smallleftpoint;
                    int rightpoint = scanface.OverlayPointList[i].smallrightpoint;

                    int offset = toppoint * wbitmaptemp.PixelWidth;
                    for (int j = leftpoint + 2; j < rightpoint - 2; j++)
                    {
                        int value1 = offset + j;
                        wbitmaptemp.Pixels[value1] = unchecked((int)0xff000000);
                    }

                }

                wbitmaptemp.Invalidate();
            }
            catch { }
            Image image = new Image();
            image.Source = wbitmaptemp;
            image.Stretch = Stretch.Uniform;
            image.Width = prevBitmaplist[iIndex].currentBitmap.PixelWidth;
            image.Height = prevBitmaplist[iIndex].currentBitmap.PixelHeight;

            // The blurred mask, rendered at the preview frame size, widens the marked area.
            BlurEffect blur = new BlurEffect();
            blur.Radius = 10;
            image.Effect = blur;
            WriteableBitmap wbTempBitmap = new WriteableBitmap(prevBitmaplist[iIndex].currentBitmap.PixelWidth, prevBitmaplist[iIndex].currentBitmap.PixelHeight);
            wbTempBitmap.Render(image, null);
            wbTempBitmap.Invalidate();

            //把其他部分变成灰度
            try
            {
                // Between the first and last scanned rows, every pixel the blurred mask touches is
                // painted opaque gray in the cached preview frame. Index errors end the painting
                // early without failing.
                int iToppoint1 = scanface.OverlayPointList[0].toppoint;
                int iToppoint2 = scanface.OverlayPointList[count-1].toppoint;
                for (int j = iToppoint1; j < iToppoint2; j++)
                {
                    for (int i = 0; i < wbTempBitmap.PixelWidth; i++)
                    {
                        int position = j * wbTempBitmap.PixelWidth + i;
                        int A = wbTempBitmap.Pixels[position];
                         A = A >> 8;
                         A = A >> 8;
                         A = A >> 8;
                        if (A != 0)
                        {
                            prevBitmaplist[iIndex].currentBitmap.Pixels[position] = unchecked((int)0xff828282);
                        }
                    }
                }
               
            }
            catch { }
            prevBitmaplist[iIndex].currentBitmap.Invalidate();
            prevBitmaplist[iIndex].bIsAddOverlayGray = true;
        }

        public WriteableBitmap OverlayFaceUseGray(WriteableBitmap bitmapOriginal)
        {

            // Same mask and gray painting as FindFaceRect, applied to the given bitmap, which is
            // changed in place and returned.
            int count = scanface.OverlayPointList.Count;
            WriteableBitmap wbitmaptemp = new WriteableBitmap(wbitmap_Background.PixelWidth, wbitmap_Background.PixelHeight);
            try
            {
                for (int i = 0; i < count - 2; i++)
                {
                    int toppoint = scanface.OverlayPointList[i].smalltoppoint;
                    int leftpoint = scanface.OverlayPointList[i].smallleftpoint;
                    int rightpoint = scanface.OverlayPointList[i].smallrightpoint;

                    int offset = toppoint * wbitmaptemp.PixelWidth;
                    for (int j = leftpoint + 2; j < rightpoint - 2; j++)
                    {
                        int value1 = offset + j;
                        wbitmaptemp.Pixels[value1] = unchecked((int)0xff000000);
                    }

                }

                wbitmaptemp.Invalidate();
            }
            catch { }
            Image image = new Image();
            image.Source = wbitmaptemp;
            image.Stretch = Stretch.Uniform;
            image.Width = bitmapOriginal.PixelWidth;
            image.Height =bitmapOriginal.PixelHeight;

            BlurEffect blur = new BlurEffect();
            blur.Radius = 10;
            image.Effect = blur;
            WriteableBitmap wbTempBitmap = new WriteableBitmap(bitmapOriginal.PixelWidth, bitmapOriginal.PixelHeight);
            wbTempBitmap.Render(image, null);
            wbTempBitmap.Invalidate();

            //把其他部分变成灰度
            try
            {
                int iToppoint1 = scanface.OverlayPointList[0].toppoint;
                int iToppoint2 = scanface.OverlayPointList[count - 1].toppoint;
                for (int j = iToppoint1; j < iToppoint2; j++)
                {
                    for (int i = 0; i < wbTempBitmap.PixelWidth; i++)
                    {
                        int position = j * wbTempBitmap.PixelWidth + i;
                        int A = wbTempBitmap.Pixels[position];
                        A = A >> 8;
                        A = A >> 8;
                        A = A >> 8;
                        if (A != 0)
                        {
                            bitmapOriginal.Pixels[position] = unchecked((int)0xff828282);
                        }
                    }
                }

            }
            catch { }
            bitmapOriginal.Invalidate();
            return bitmapOriginal;
        }
         
       
        private void selbg_NextStep()
        {
            // Rescans the background and arms the flags so the next setFacePosition fetches a new
            // face rectangle.
            ComputeFaceData(wbitmap_Background);
            _bIsReScanRect = true;
            _bIsDownBigFace = true;

            if (_wbitmapface != null && _wbitmapSource != null && _wbClipBitmapNew != null && !_bClickEffect)
            {
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
                ClipImage2.Visibility = System.Windows.Visibility.Visible;
            }
            // Without a cut-out or polygon, the cut-out adjustment controls are disabled.
            if (_wbClipBitmapNew == null || ClipPointCollectionList.Count <= 0)
            { 
                HueSlider.IsEnabled = false;
                SaturationSlider.IsEnabled = false;
                RotatePhotoSlider.IsEnabled = false;
                ContrastSlider.IsEnabled = false;
                GammaSlider.IsEnabled = false;
                btnDefault.IsEnabled = false;
                BrightnessSlider.IsEnabled = false;
            }

        }

        private void setFacePosition()
        {
            // Places ClipImage2 inside the frame at (10, 60) and sizes it to the face rectangle in
            // display units minus 20: width 200 with ratio 2 gives 80.
            if (_bIsReScanRect && _bIsDownBigFace)  
            {
                _rectScan = scanface.getFaceRect();  
                _bIsReScanRect = false; 
                double x = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                double y= (double)ClipRectangle.GetValue(Canvas.TopProperty);
                ClipImage2.SetValue(Canvas.LeftProperty, x + 10.0);
                ClipImage2.SetValue(Canvas.TopProperty, y + 60.0);
                ClipImage2.Width = _rectScan.Width / (RightWidthRatio) - 20.0;
                double yValue = _rectScan.Height;
                ClipImage2.Height = yValue / (RightHeightRatio) - 20;

            }
            // Implausible face rectangles, under 10 or from 50000 pixels on a side, leave the
            // layout as it is.
            if (_rectScan.Width < 10 || _rectScan.Height < 10 || _rectScan.Width >= 50000 || _rectScan.Height>=50000)
            {
                return;
            }
            Image imagetemp=new Image() ;
            // The cut-out is stretched to the frame's inner image size, then rotated by the slider
            // value.
            _wbClipBitmapNew = getClipBitmap();
            imagetemp.Source = _wbClipBitmapNew;
            imagetemp.Stretch = Stretch.Fill;
            imagetemp.Width = ClipRectangle.ClipImage.Width;
            imagetemp.Height = ClipRectangle.ClipImage.Height;
            _wbClipRectBitmap = new WriteableBitmap(imagetemp, null);
            _wbClipRectBitmap.Invalidate();
            WriteableBitmap wbitmaprotate = _wbClipRectBitmap.RotateFree((int)RotatePhotoSlider.Value, true);
            ClipImage2.Source = wbitmaprotate;
            ClipRectangle.ClipImage.Source = wbitmaprotate;

            if (_wbitmapface != null && _wbitmapSource != null && _wbClipBitmapNew != null)
            {
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
                if (!_bClickEffect)
                {
                    ClipImage2.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                ClipImage2.Visibility = System.Windows.Visibility.Collapsed;
            }
            // setClipRect then fits the frame and overlay around the face rectangle.
            setClipRect();
        }
        private void ComputeFaceData(BitmapImage bitmapimage)
        { 
               // Also replaces the background with this image before scanning it.
               _wbitmapface = new WriteableBitmap(bitmapimage);

            _wbitmapface.Invalidate();
            scanface = new ScanBitmapFace(_wbitmapface);
        }
        private void ComputeFaceData(WriteableBitmap downloadBitmap)
        {
            // Scans without changing _wbitmapface.
            scanface = new ScanBitmapFace(downloadBitmap);
        }

      
        //Show how to make Gif 
        private void BtnDemo_Click(object sender, RoutedEventArgs e)
        { 
            // Shows the demo window.
            Demo DemoWindow = new Demo();
            DemoWindow.Show();
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void InitButtonState()
        {
            // Enabled once a polygon is applied.
            Merger.IsEnabled = true;
            Savebtn.IsEnabled = true;
            DelPoint.IsEnabled = true;
            ZoomIn.IsEnabled = true;
            ZoomOut.IsEnabled = true; 
        }
        private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only stores the value; the effect is applied on release in Slider_MouseLeftButtonUp.
            if (_wbClipBitmap == null) { return; }
            _dSliderValue = e.NewValue;
            if (sender as Slider == BrightnessSlider)
            {
                BrightnessValue = _dSliderValue;
            }
            else if (sender as Slider == ContrastSlider)
            {
                ContrastValue = _dSliderValue;
            }
            else if (sender as Slider == GammaSlider)
            {
                GammaValue = _dSliderValue;
            }
        }

        private void TooltipStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            if (_wbitmapSource == null) { return; }
            // Returns to the raw cut-out and the plain background and enables all sliders; preview
            // frames are shown on PhotoImage2 again.
            _bIsUseEffect = false;
            if (_wbClipBitmapNew != null)
            {
                ClipImage2.Source = _wbClipBitmapNew;
                ClipImage2.Visibility = System.Windows.Visibility.Visible;
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
            }
            _ImageTemp = null;
            SaturationSlider.Value = 0;
            SaturValue = 0;
            hueValue = 0;
            HueSlider.Value = 0;
            RotatePhotoSlider.Value = 0;
            _iEffectIndex = -1;
            _iPhotoEffectIndex = -1;
            _bClickEffect = false;
            if(_wbitmapface!=null)
            {
                PhotoImage2.Source = _wbitmapface;
            }
            SliderState(true);
        }

        /// <summary>
        /// Brightness, contrast and gamma do not stack. The slider released last sets _iEffectIndex,
        /// and only that effect is applied to the raw cut-out. Releasing the saturation or hue
        /// slider reapplies the current tone effect, then reads both sliders and applies them if
        /// either is non-zero. _ImageTemp keeps the unrotated result for later rotations.
        /// </summary>
        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_wbClipBitmapNew == null) { return; }
            EffectBitmap eb = new EffectBitmap();
            _ImageTemp = new Image();
            WriteableBitmap wbitmapEffect = _wbClipBitmapNew;
            if (sender as Slider == BrightnessSlider)
            {
                _iEffectIndex = 1;
                wbitmapEffect = eb.getBrightnessEffect(_wbClipBitmapNew, (int)(BrightnessValue));
            }
            else if (sender as Slider == ContrastSlider)
            {
                _iEffectIndex = 2;
                wbitmapEffect = eb.getContrastEffect(_wbClipBitmapNew, (int)(ContrastValue));
            }
            else if (sender as Slider == GammaSlider)
            {
                _iEffectIndex = 3;
                wbitmapEffect = eb.getGammaEffect(_wbClipBitmapNew, GammaValue);
            }
            else if (_iEffectIndex != -1)
            {
                if (_iEffectIndex == 1)
                {
                    wbitmapEffect = eb.getBrightnessEffect(_wbClipBitmapNew, (int)(BrightnessValue));
                }
                else if (_iEffectIndex == 2)
                {
                    wbitmapEffect = eb.getContrastEffect(_wbClipBitmapNew, (int)(ContrastValue));
                }
                else if (_iEffectIndex == 3)
                {
                    wbitmapEffect = eb.getGammaEffect(_wbClipBitmapNew, GammaValue);
                }

            }

            // Saturation and hue are always read from the sliders, so both apply together on every
            // release.
            SaturValue = SaturationSlider.Value;
            hueValue = HueSlider.Value;

            WriteableBitmap wbSatur = wbitmapEffect;
            if ((SaturValue != 0.0) || (hueValue != 0.0))
            { 
                Saturation saturation = new Saturation(wbitmapEffect,SaturValue, hueValue);
                wbSatur = saturation.getCurrentBitmap();
            }
           

            _ImageTemp.Source = wbSatur;
            WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);

            wbitmaprotate.Invalidate();
            ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void setButtonstate(bool bValue)
        {
            // Needs a photo; otherwise nothing changes.
            if (_wbitmapSource != null)
            { 
                BrightnessSlider.IsEnabled = bValue;
                ContrastSlider.IsEnabled = bValue;
                GammaSlider.IsEnabled = bValue;
                RotatePhotoSlider .IsEnabled = bValue;
                btnDefault.IsEnabled = bValue;
                BtnUndo.IsEnabled = bValue;
                Savebtn.IsEnabled = bValue;
                Merger.IsEnabled = bValue;
                btnAdjust.IsEnabled = bValue;
            }
        }

        private void RotatePhotoSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Rotates from _ImageTemp when it holds an adjusted cut-out, otherwise from the raw
            // one.
            if (_wbitmapSource != null )
            {
                if (_wbClipBitmapNew == null) { return; }
                WriteableBitmap wbitmaprotate = null;
                if (_ImageTemp != null)
                {
                    wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
                    wbitmaprotate.Invalidate();
                }
                else
                {
                    wbitmaprotate = _wbClipBitmapNew;
                }
                PhotoImage2.Source = _wbitmapface;
                _bIsMergerFinal = false;
                wbRotate = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
                ClipImage2.Source = wbRotate;
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                // With a whole-picture effect active, the composite is rebuilt and the effect
                // applied again.
                if (_bClickEffect && _iPhotoEffectIndex != -1)
                {
                    mergerPhoto();
                    EffectBitmap eb = new EffectBitmap();
                    if (_iPhotoEffectIndex == 1)
                    {
                        PhotoImage2.Source = eb.getGrayEffect(_wbitmapFinal);
                    }
                    else if (_iPhotoEffectIndex == 2)
                    {
                        PhotoImage2.Source = eb.getRedEffect(_wbitmapFinal, EffectSlider.Value);
                    }
                    else if (_iPhotoEffectIndex == 3)
                    {
                        PhotoImage2.Source = eb.getGreenEffect(_wbitmapFinal, EffectSlider.Value);
                    }
                    else if (_iPhotoEffectIndex == 4)
                    {
                        PhotoImage2.Source = eb.getBlueEffect(_wbitmapFinal, EffectSlider.Value);
                    }
                }
            }
        }

        private void btnAdjust_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse) return;
            if (ClipImage2.Source == null) { return; }
             // Renders the face area; ClipImage2 is moved to pixel coordinates during the render
             // and put back.
             WriteableBitmap finalClipBitmap = getFinalClipBitmap();
            if(!_bIsMergerFinal ){
                MergerBitmap();
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                _bIsMergerFinal=true; 
            }

           //对蒙版的区域地方进行调整
            int count = blurPositionList.Count;
            int[] ptr = new int[count];
            for (int i = 0; i < count; i++)
            {
                ptr[i] = blurPositionList[i].position;
            }
            if (finalClipBitmap == null) { return; }
            // Draws the cut-out again and refreshes rect_* so the Adjust window gets the current
            // placement.
            getFacePosition();
            Adjust adjustingWindow = new Adjust(_wbitmapface, ClipImage2.Source as WriteableBitmap, (int)rect_left, (int)rect_top, (int)rect_Width, (int)rect_Height, ptr);
            adjustingWindow.Show();
            adjustingWindow.Closed += new EventHandler(adjust_Closed);
        }

        private void adjust_Closed(object sender, EventArgs args)
        {
            // On OK the Adjust result becomes the composite, and the save settings dialog opens
            // straight away.
            _bIsAdjustBitmap = true;
            if ((sender as Adjust).DialogResult == true)
            {
                if (_wbitmapSource == null) { return; }
                _wbitmapFinal = (sender as Adjust).getFinalBitmap();
                PhotoImage2.Source = _wbitmapFinal;
                TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                


                double ratio = (double)_wbitmapface.PixelWidth / (double)_wbitmapface.PixelHeight;
                FunctionSetWindow functionDialog = new FunctionSetWindow(ratio);
                functionDialog.Show();
                functionDialog.Closed += functionDialog_Closed;
            }
           
        }

        private void ClipCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_wbitmapSource == null) { return; }
           
        }

        private void ClipCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_wbitmapSource== null) { return; }
          

        }

        private void ClipCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_wbitmapSource == null) { return; }
           
           
        }

        private void ClipCanvas_LayoutUpdated(object sender, EventArgs e)
        { 
            // Keeps the frame's inner layout current on each layout pass once a photo exists.
            if (_wbitmapSource != null)
            {
                ClipRectangle.UpdateData();
            }
        }

        private WriteableBitmap getClipBitmap2()
        { 
            return null  ;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        
        private void SetClipImagePosition()
        {
            // Keeps the overlay at left + 10, top + 60 inside the frame, at the size of the
            // frame's inner image; setClipRect and setFacePosition use the same offsets.
            double left = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
            double top = (double)ClipRectangle.GetValue(Canvas.TopProperty);
 
            ClipImage2.SetValue(Canvas.LeftProperty,left+10);
            ClipImage2.SetValue(Canvas.TopProperty, top + 60);
            ClipImage2.Width =ClipRectangle.ClipImage.Width;
            ClipImage2.Height = ClipRectangle.ClipImage.Height;
            

        }
        private WriteableBitmap getFinalClipBitmap()
        {
            // Renders RightCanvas2 into a bitmap the size of the face rectangle. Rectangle (120,
            // 80, 200, 240) with ratio 2 gives 200x240, translated by (-122, -82).
            int iWidth = 0;
            int iHeight = 0;
            WriteableBitmap finalClipBitmap = null;
              _bIsMergerFinalBitmap = true;
                iWidth = Convert.ToInt32(_rectScan.Width );
                iHeight = Convert.ToInt32(_rectScan.Height );
                finalClipBitmap = new WriteableBitmap(iWidth, iHeight);


                Point offsetvalue=getOffsetValue();
                
                 TranslateTransform trans = new TranslateTransform();
                trans.X = offsetvalue.X-RightWidthRatio;
                trans.Y = offsetvalue.Y-RightHeightRatio;

                // Moves and scales ClipImage2 to pixel coordinates for the render;
                // SetClipImagePosition restores it from the frame afterwards.
                setClipImagePosition2();
                finalClipBitmap.Render(RightCanvas2, trans);
                finalClipBitmap.Invalidate();
                 
                SetClipImagePosition();
                return finalClipBitmap;
           
        }
         
        private Point setClipImagePosition2()
        {
            // Multiplies position and size by the ratios and returns the old position.
            Point zeroPos=new Point();
            zeroPos.X = (double)ClipImage2.GetValue(Canvas.LeftProperty);
            zeroPos.Y = (double)ClipImage2.GetValue(Canvas.TopProperty);
            double X, Y;
            X = zeroPos.X * RightWidthRatio;
            Y = zeroPos.Y * RightHeightRatio;
            ClipImage2.SetValue(Canvas.LeftProperty, X);
            ClipImage2.SetValue(Canvas.TopProperty, Y);
            ClipImage2.Width = ClipImage2.Width * RightWidthRatio;
            ClipImage2.Height = ClipImage2.Height * RightHeightRatio;
            return zeroPos;
        }

        private Point getOffsetValue()
        {
            double X = _rectScan.Left;
            double Y = _rectScan.Top ;
            Point p = new Point()
            {
                X = -X,
                Y = -Y
            };
            return p;
        }

        private void ComputeRightImageRatio()
        {

            // Background pixels divided by displayed size, per axis.
            RightWidthRatio = RightImageSourceWidth / _iRightImageGridWidth;
            RightHeightRatio = RightImageSourceHeight / _iRightImageGridHeight;
        }

        //设置
        private void setClipRect()
        {
            // The frame is 25 display units larger than the face rectangle on each side. Rectangle
            // (120, 80, 200, 240) with ratio 2 gives X 35, Y 15, W 150, H 170.
            double X,Y,Width,Height;
            X = _rectScan.Left / RightWidthRatio-25;
            Y = _rectScan.Top / RightHeightRatio - 25;
            Width = _rectScan.Width / RightWidthRatio + 50;
            Height = _rectScan.Height / RightHeightRatio + 50;
           
            if (_wbitmapSource != null &&    _wbClipBitmapNew != null)
            {
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
                ClipImage2.Visibility = System.Windows.Visibility.Visible;
            }
            // The frame gets 50 extra height and moves 50 up, so ClipImage2 at Y + 10 sits 60
            // below the frame's top, matching SetClipImagePosition. The example gives a 150x220
            // frame at (35, -35) and a 130x150 overlay at (45, 25).
            ClipRectangle.LayoutRoot.Width = Width ;
            ClipRectangle.LayoutRoot.Height =  Height+50;
            ClipRectangle.SetValue(Canvas.LeftProperty, X);
            ClipRectangle.SetValue(Canvas.TopProperty, Y-50);
            //给区域进行重新定位
            ClipImage2.SetValue(Canvas.LeftProperty,X+10.0);
            ClipImage2.SetValue(Canvas.TopProperty, Y+10.0);
            ClipImage2.Width = Width - 20;
            ClipImage2.Height =  Height-20;
         
        }

        private void PhotoImage2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // RightCanvas and RightCanvas2 match the displayed background so display coordinates
            // line up; the ratios and the overlay follow the new size.
            _iRightImageGridWidth = e.NewSize.Width;
            _iRightImageGridHeight = e.NewSize.Height;
            RightCanvas.Width = _iRightImageGridWidth;
            RightCanvas.Height = _iRightImageGridHeight;
            RightCanvas2.Width = _iRightImageGridWidth;
            RightCanvas2.Height = _iRightImageGridHeight;
            ComputeRightImageRatio();
            setFacePosition();
            if (_wbClipBitmapNew != null)
            {
                mergerPhoto();
            }
        }

        private void RightCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing anywhere on the canvas ends a handle drag.
            _iClipRectangle = -1; 
        }

        private void RightCanvas_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void BtnPrevStep_Click(object sender, RoutedEventArgs e)
        {
            // Blocked while a download is running or queued.
            if (!_bIsStopDownloadThumbnail||_bIsStartDownloadThumbnail )
            { 
                return;
            }
            HideAllGrid();
            _iCurrentStep--;
            if (_iCurrentStep < 1)
            {
                _iCurrentStep = 1;
            }
            ShowCurrent();
        }

        private void BtnNextStep_Click(object sender, RoutedEventArgs e)
        {
            
            // Moving on needs a finished background; leaving step 2 also needs a photo.
            if (!_bIsStopDownloadThumbnail || _bIsStartDownloadThumbnail)
            {
                string message1 = (Application.Current as App).strbinding.strWaitDownloadBg;
                MessageBox.Show(message1);
                return;
            }
            if (wbitmap_Background == null)
            {
                string message = (Application.Current as App).strbinding.strBgNotDownload;
                MessageBox.Show(message);
                return;
            }
            if (_iCurrentStep == 2)
            {
                if (_wbitmapSource == null)
                {
                    string message = (Application.Current as App).strbinding.strPhotoNotSel;
                    MessageBox.Show(message);
                    return;
                }
            }
            HideAllGrid();
            _iCurrentStep++;
            if (_iCurrentStep > 3)
            {
                _iCurrentStep = 3;
            }
            ShowCurrent();

        }

        private void ShowCurrent()
        {
               // Shows only the current step. Step 3 hides both step buttons; the Rendering
               // handler shows Prev again once the frame cache is full.
               checkBox1.Visibility=Visibility.Collapsed;
            if (_iCurrentStep == 1)
            {
                SelBgGrid.Visibility = System.Windows.Visibility.Visible;
              
            }
            else if (_iCurrentStep == 2)
            {
                SelfaceGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_iCurrentStep == 3)
            {
                AdjustGrid.Visibility = System.Windows.Visibility.Visible;
                // Entering step 3 rescans the background and builds the composite.
                ResetloadData();
            }
            if (_iCurrentStep == 3)
            {
                BtnNextStep.Visibility = System.Windows.Visibility.Collapsed;
                checkBox1.Visibility = Visibility.Visible;
            }
            else
            {
                BtnNextStep.Visibility = System.Windows.Visibility.Visible;
                 
            }

            if (_iCurrentStep == 1)
            {
                BtnPrevStep.Visibility = System.Windows.Visibility.Collapsed;
            } 
            else if (_iCurrentStep == 3)
            {
                BtnPrevStep.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                BtnPrevStep.Visibility = System.Windows.Visibility.Visible; 
            }
           
        }

        private void HideAllGrid()
        {
            // Hides all step panels before ShowCurrent shows one.
            SelBgGrid.Visibility = System.Windows.Visibility.Collapsed;
            SelfaceGrid.Visibility = System.Windows.Visibility.Collapsed;
            AdjustGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ResetloadData()
        {
            selbg_NextStep();
            mergerPhoto();
        }

        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the frame only when a cut-out exists.
            if (_wbClipBitmapNew != null)
            {
                if (checkBox1.IsChecked == true)
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    
                }
            }
        }

        private void btnPlus_Satur_Click(object sender, RoutedEventArgs e)
        {
            // Steps saturation by 0.05 starting from the tone-effect result of setEffectFinal, so
            // steps do not compound on the adjusted image; the slider shows the new value.
            if (_wbClipBitmapNew == null) { return; }
            SaturValue = SaturValue + 0.05;
            WriteableBitmap effectbitmap = setEffectFinal();
            Saturation saturation = new Saturation(effectbitmap, SaturValue, hueValue);
            _ImageTemp = new Image();
            _ImageTemp.Source = saturation.getCurrentBitmap();
          
            WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
            wbitmaprotate.Invalidate();
            ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SaturationSlider.Value = SaturValue;
        }

        private WriteableBitmap setEffectFinal()
        {
            // Applies the current tone effect to the raw cut-out; -1 returns the cut-out itself.
            EffectBitmap eb = new EffectBitmap();
            WriteableBitmap wbitmapEffect = null;
            if (_iEffectIndex == 1)
            {
                wbitmapEffect = eb.getBrightnessEffect(_wbClipBitmapNew, (int)(BrightnessValue));
            }
            else if (_iEffectIndex == 2)
            {
                wbitmapEffect = eb.getContrastEffect(_wbClipBitmapNew, (int)(ContrastValue));
            }
            else if (_iEffectIndex == 3)
            {
                wbitmapEffect = eb.getGammaEffect(_wbClipBitmapNew, GammaValue);
            }
            else if (_iEffectIndex == -1)
            {
                wbitmapEffect = _wbClipBitmapNew;
            }
            return wbitmapEffect;
        }

        private void btnMinus_Satur_Click(object sender, RoutedEventArgs e)
        {
            // Steps saturation down by 0.05; otherwise as btnPlus_Satur_Click.
            if (_wbClipBitmapNew == null) { return; }
            SaturValue = SaturValue - 0.05;
             WriteableBitmap effectbitmap = setEffectFinal();
             Saturation saturation = new Saturation(effectbitmap, SaturValue, hueValue);
            _ImageTemp = new Image();
            _ImageTemp.Source = saturation.getCurrentBitmap();

            WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
            wbitmaprotate.Invalidate();
            ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SaturationSlider.Value = SaturValue;
        }

        private void btnPlus_Hue_Click(object sender, RoutedEventArgs e)
        {
            // Steps hue up by 0.05, starting from the tone-effect result.
            if (_wbClipBitmapNew == null) { return; }
            hueValue = hueValue + 0.05;
             WriteableBitmap effectbitmap = setEffectFinal();
             Saturation saturation = new Saturation(effectbitmap, SaturValue, hueValue);   
            _ImageTemp = new Image();
            _ImageTemp.Source = saturation.getCurrentBitmap();

            WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
            wbitmaprotate.Invalidate();
            ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            HueSlider.Value = hueValue;
        }

        private void btnMinus_Hue_Click(object sender, RoutedEventArgs e)
        {
            // Steps hue down by 0.05.
            if (_wbClipBitmapNew == null) { return; }
            hueValue = hueValue - 0.05;
            WriteableBitmap effectbitmap = setEffectFinal();
             Saturation saturation = new Saturation(effectbitmap, SaturValue, hueValue);  
            _ImageTemp = new Image();
            _ImageTemp.Source = saturation.getCurrentBitmap();

            WriteableBitmap wbitmaprotate = new WriteableBitmap(_ImageTemp.Source as BitmapSource);
            wbitmaprotate.Invalidate();
            ClipImage2.Source = wbitmaprotate.RotateFree((int)RotatePhotoSlider.Value, true);
            TooltipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            HueSlider.Value = hueValue;
        }

        private void btnGrayEffect_Click(object sender, RoutedEventArgs e)
        {
            // Merges first, then grays the whole composite, hides the overlay, disables cut-out
            // sliders and stops the Rendering handler from covering the result.
            mergerPhoto();
            _iPhotoEffectIndex=1;
            EffectBitmap eb = new EffectBitmap();
            PhotoImage2.Source = eb.getGrayEffect(_wbitmapFinal);
            ClipImage2.Visibility = System.Windows.Visibility.Collapsed;
            _bClickEffect = true;
            SliderState(false);
            _bIsUseEffect= true;
        }

        private void btnDiffuseEffect_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button chooses the colour effect; EffectSlider sets its strength.
            mergerPhoto();
            EffectBitmap eb = new EffectBitmap();
            if ((sender as Button) == btnRedEffect)
            {
                _iPhotoEffectIndex = 2;
                PhotoImage2.Source = eb.getRedEffect(_wbitmapFinal, EffectSlider.Value);
            }
            else if ((sender as Button) == btnGreenEffect)
            {
                _iPhotoEffectIndex = 3;
                PhotoImage2.Source = eb.getGreenEffect(_wbitmapFinal, EffectSlider.Value);
            }
            else if ((sender as Button) == btnBlueEffect)
            {
                _iPhotoEffectIndex = 4;
                PhotoImage2.Source = eb.getBlueEffect(_wbitmapFinal, EffectSlider.Value);
            }
         
            ClipImage2.Visibility = System.Windows.Visibility.Collapsed;
            _bClickEffect = true;
            SliderState(false);
            _bIsUseEffect= true;
        }
        private void SliderState(bool bValue)
        {
            // Enables or disables every cut-out adjustment control together.
            GammaSlider.IsEnabled = bValue;
            ContrastSlider.IsEnabled = bValue;
            BrightnessSlider.IsEnabled = bValue;
            SaturationSlider.IsEnabled = bValue;
            HueSlider.IsEnabled = bValue;
            btnMinus_Satur.IsEnabled = bValue;
            btnPlus_Satur.IsEnabled = bValue;
            btnMinus_Hue.IsEnabled = bValue;
            btnPlus_Hue.IsEnabled = bValue;
            RotatePhotoSlider.IsEnabled = bValue;
        }

        private void EffectSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Re-merging reapplies the whole-picture effect with the new slider value.
            if (_wbClipBitmapNew == null) { return; }
            if (_bClickEffect)
            {
                mergerPhoto();
            }
        }
        /// <summary>
        /// Last pixel rectangle of the placed cut-out, set by getFacePosition.
        /// </summary>
        private Rect _rectPixel = new Rect();
        


        /// <summary>
        /// One signup instance is kept, so the handler is removed before being added again and
        /// stays attached once.
        /// </summary>
        Signup signup = new Signup();
        private void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            signup.PopupSignupDialog();
            signup.LoginSuccess -= signup_LoginSuccess;
            signup.LoginSuccess += new EventHandler<Signup.LoginStateEx>(signup_LoginSuccess);
        }

        void signup_LoginSuccess(object sender, Signup.LoginStateEx e)
        {
            // A successful login hides the watermark preview.
            if (e.IsLoginSuccess)
            {
                logoimage1.Visibility = Visibility.Collapsed;
            }
        }
         
        
    }
}
