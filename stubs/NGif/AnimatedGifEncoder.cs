// Working replacement of NGif's AnimatedGifEncoder, written from its caller in MainPage: frames are
// scaled to the output size, the transparent colour is cut out, and the animated GIF89a is encoded
// by Sdcb.SimdCodecs.Gif. Only the frame disposal method, which that encoder does not take, is
// written into each frame's graphic control block here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;

namespace NGif
{
    public class AnimatedGifEncoder
    {
        private Stream _output;
        private Color? _transparent;
        private int _repeat = -1;
        private int _delay;
        private int _width;
        private int _height;
        private int _dispose = -1;
        private List<GifAnimationFrame> _frames = new List<GifAnimationFrame>();

        public bool Start(Stream os)
        {
            _output = os;
            return true;
        }

        /// <summary>
        /// Pixels of this colour, and fully transparent pixels, are written transparent.
        /// </summary>
        public void SetTransparent(Color c)
        {
            _transparent = c;
        }

        /// <summary>
        /// How often the animation plays; 0 loops for ever.
        /// </summary>
        public void SetRepeat(int iter)
        {
            if (iter >= 0)
            {
                _repeat = iter;
            }
        }

        /// <summary>
        /// Milliseconds a frame.
        /// </summary>
        public void SetDelay(int ms)
        {
            _delay = ms;
        }

        /// <summary>
        /// The size every frame is scaled to.
        /// </summary>
        public void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        /// <summary>
        /// The disposal method recorded for each frame.
        /// </summary>
        public void SetEffect(int code)
        {
            _dispose = code;
        }

        public bool AddFrame(WriteableBitmap im)
        {
            if (_width <= 0 || _height <= 0)
            {
                _width = im.PixelWidth;
                _height = im.PixelHeight;
            }
            SKImageInfo sourceInfo = new SKImageInfo(im.PixelWidth, im.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            byte[] rgba = new byte[_width * _height * 4];
            using (SKBitmap source = new SKBitmap(sourceInfo))
            {
                Marshal.Copy(im.Pixels, 0, source.GetPixels(), im.Pixels.Length);
                using (SKBitmap scaled = new SKBitmap(new SKImageInfo(_width, _height, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
                {
                    source.ScalePixels(scaled, new SKSamplingOptions(SKFilterMode.Linear));
                    Marshal.Copy(scaled.GetPixels(), rgba, 0, rgba.Length);
                }
            }
            for (int i = 0; i < rgba.Length; i += 4)
            {
                bool keyed = _transparent.HasValue && rgba[i] == _transparent.Value.R && rgba[i + 1] == _transparent.Value.G && rgba[i + 2] == _transparent.Value.B;
                rgba[i + 3] = (byte)(keyed || rgba[i + 3] < 128 ? 0 : 255);
            }
            _frames.Add(new GifAnimationFrame(rgba, TimeSpan.FromMilliseconds(_delay)));
            return true;
        }

        /// <summary>
        /// Writes the whole GIF and flushes; the stream stays open.
        /// </summary>
        public bool Finish()
        {
            if (_frames.Count == 0)
            {
                return false;
            }
            GifEncodeOptions options = new GifEncodeOptions { LoopCount = Math.Max(_repeat, 0) };
            byte[] gif = GifEncoder.EncodeAnimation(_frames, _width, _height, 4, options);
            if (_dispose >= 0)
            {
                SetDisposal(gif, _dispose);
            }
            _output.Write(gif, 0, gif.Length);
            _output.Flush();
            return true;
        }

        /// <summary>
        /// Walks the GIF's blocks and sets the disposal bits of every graphic control extension.
        /// </summary>
        private static void SetDisposal(byte[] gif, int dispose)
        {
            int position = 13;
            if ((gif[10] & 0x80) != 0)
            {
                position += 3 << ((gif[10] & 7) + 1);
            }
            while (position < gif.Length && gif[position] != 0x3B)
            {
                if (gif[position] == 0x21)
                {
                    if (gif[position + 1] == 0xF9)
                    {
                        gif[position + 3] = (byte)((gif[position + 3] & ~0x1C) | ((dispose & 7) << 2));
                    }
                    position = SkipSubBlocks(gif, position + 2);
                }
                else
                {
                    int packed = gif[position + 9];
                    position += 10;
                    if ((packed & 0x80) != 0)
                    {
                        position += 3 << ((packed & 7) + 1);
                    }
                    position = SkipSubBlocks(gif, position + 1);
                }
            }
        }

        private static int SkipSubBlocks(byte[] gif, int position)
        {
            while (gif[position] != 0)
            {
                position += gif[position] + 1;
            }
            return position + 1;
        }
    }
}
