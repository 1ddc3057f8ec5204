/*
 * Decodes the stream with SkiaSharp on a worker thread into plain int pixel arrays, one whole
 * picture per frame. It then posts a delegate to the given Dispatcher, which builds the
 * WriteableBitmaps and raises the event on that thread. Subscribe before StartRead. Dispose closes
 * the stream the worker reads, so it belongs after the event has fired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SkiaSharp;

namespace Face_Photo
{
    /// <summary>
    /// Decodes every frame of a downloaded GIF on a background thread, then makes the bitmaps on the
    /// dispatcher's thread and raises ReadGifFrameComplete once, with no frames when the stream is
    /// not a GIF.
    /// </summary>
    public class ReadGifThread : IDisposable
    {
        private Stream _stream;
        private Dispatcher _dispatcher;
        private Thread _thread;

        public event EventHandler<CustomEventEx> ReadGifFrameComplete;

        public ReadGifThread(Stream stream, Dispatcher dispatcher)
        {
            _stream = stream;
            _dispatcher = dispatcher;
        }

        public void StartRead()
        {
            _thread = new Thread(ReadFrames);
            // A background thread does not keep the process alive while a decode is still running.
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void ReadFrames()
        {
            List<int[]> frames = new List<int[]>();
            int width = 0;
            int height = 0;
            try
            {
                using (SKCodec codec = SKCodec.Create(_stream))
                {
                    if (codec != null && codec.EncodedFormat == SKEncodedImageFormat.Gif)
                    {
                        width = codec.Info.Width;
                        height = codec.Info.Height;
                        SKImageInfo info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
                        // Each frame is decoded onto the frame it depends on, so every bitmap is a
                        // whole picture.
                        for (int i = 0; i < Math.Max(codec.FrameCount, 1); i++)
                        {
                            // With FrameCount 0 the loop still runs once, for frame 0 with no
                            // required frame. RequiredFrame -1 starts from a zeroed, fully
                            // transparent buffer. Otherwise the frame starts from a copy of the
                            // earlier array, so that array stays unchanged.
                            int required = codec.FrameCount > 0 ? codec.FrameInfo[i].RequiredFrame : -1;
                            int[] pixels = required >= 0 ? (int[])frames[required].Clone() : new int[width * height];
                            // Pinning stops the garbage collector from moving the array while
                            // native code writes to its address.
                            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                            codec.GetPixels(info, handle.AddrOfPinnedObject(), new SKCodecOptions(i, required));
                            handle.Free();
                            frames.Add(pixels);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception drops the frames decoded so far, so the event reports no frames
                // rather than part of the GIF.
                frames.Clear();
            }
            _dispatcher.BeginInvoke(delegate
            {
                CustomEventEx args = new CustomEventEx();
                foreach (int[] pixels in frames)
                {
                    // The bitmaps are made here, on the dispatcher's thread, where WriteableBitmap
                    // lives. Bgra8888 premultiplied pixels read as ints have the same ARGB layout
                    // as Pixels.
                    WriteableBitmap bitmap = new WriteableBitmap(width, height);
                    Array.Copy(pixels, bitmap.Pixels, pixels.Length);
                    args.gifFrameList.Add(bitmap);
                }
                args.iGifFrameCount = args.gifFrameList.Count;
                // With no handler attached, the bitmaps are built and then dropped.
                if (ReadGifFrameComplete != null)
                {
                    ReadGifFrameComplete(this, args);
                }
            });
        }

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
