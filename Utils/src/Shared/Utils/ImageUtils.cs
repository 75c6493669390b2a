/*
 * Scales, crops and rotates raster images with WPF imaging and returns the results as newly
 * encoded streams or byte arrays. Each operation has a core method that builds a WPF bitmap, and
 * thin wrappers that encode it and copy the stream into an array. All public methods except the
 * System.Drawing overload take the shared static lock, and the wrappers call the core methods
 * while holding it. C# locks are re-entrant on the same thread, so this nesting does not deadlock.
 * Returned streams are rewound to position 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace Shared.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// One static lock shared by all operations, so the WPF decoding and encoding in this class
        /// run one call at a time across all threads.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Maps each Rotation value to degrees for Rotate; a Rotation value outside these four keys
        /// makes the lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Rotation, Double> angles = new Dictionary<Rotation, Double>()
            {
                {Rotation.Rotate0, 0d},
                {Rotation.Rotate90, 90d},
                {Rotation.Rotate180, 180d},
                {Rotation.Rotate270, 270d}
            };


        #region /* для работы с изображениями */

        #region /* скейлинг */
        /// <summary>
        /// Re-encodes only the decoder's first frame as an interlaced PNG into a new stream rewound
        /// for reading.
        /// </summary>
        private static MemoryStream ScaleImageToStream(BitmapDecoder decoder, int decodePixelWidth = 256)
        {
            var output = new MemoryStream();


            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Interlace = PngInterlaceOption.On;
            pngBitmapEncoder.Frames.Add(decoder.Frames[0]);
            pngBitmapEncoder.Save(output);
            output.Position = 0;

            return output;
        }

        /// <summary>
        /// Decodes the source at decodePixelWidth pixels wide and re-encodes it as an interlaced
        /// PNG. Because only the width is set, WPF keeps the aspect ratio, so a 1024x768 source at
        /// the default 256 becomes 256x192. The source must be seekable because it is rewound
        /// first.
        /// </summary>
        public static MemoryStream ScaleImageToStream(Stream streamSource, int decodePixelWidth = 256)
        {
            lock (locker)
                try
                {
                    streamSource.Position = 0;
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = streamSource;
                    bi.DecodePixelWidth = decodePixelWidth;
                    bi.EndInit();

                    MemoryStream output = new MemoryStream();

                    PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                    pngBitmapEncoder.Interlace = PngInterlaceOption.On;
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bi));
                    pngBitmapEncoder.Save(output);
                    output.Position = 0;

                    return output;
                }
                catch (Exception ex)
                {
                    // Failures are written to debug output and rethrown as a plain Exception with
                    // the same message and the original as InnerException, so callers that catch a
                    // specific type must inspect InnerException.
                    Debug.WriteLine(ex.ToString());
                    throw new Exception(ex.Message, ex);
                }
        }

        /// <summary>
        /// This overload takes no lock itself; locking happens in the stream overload it calls.
        /// </summary>
        public static MemoryStream ScaleImageToStream(System.Drawing.Image streamSource, int decodePixelWidth = 256)
        {
            using (var sourceMemoryStream = new MemoryStream())
            {
                // The image is saved in its own RawFormat (PNG for an in-memory bitmap), then decoded
                // again through the stream overload. The temporary stream can be disposed on return
                // because the result is a separate stream.
                var format = streamSource.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp)
                    ? System.Drawing.Imaging.ImageFormat.Png
                    : streamSource.RawFormat;
                streamSource.Save(sourceMemoryStream, format);
                return ScaleImageToStream(sourceMemoryStream, decodePixelWidth);
            }
        }

        /// <summary>
        /// Rewinds the source, scales it, copies the PNG bytes out with ToArray and disposes the
        /// intermediate stream.
        /// </summary>
        public static byte[] ScaleImageToArray(Stream streamSource, int decodePixelWidth = 256)
        {
            lock (locker)
            {
                var source = new byte[1] { 0x00 };
                streamSource.Position = 0;
                using (var _t = ScaleImageToStream(streamSource, decodePixelWidth))
                {
                    if (_t != null)
                        source = _t.ToArray();
                }
                return source;
            }
        }

        /// <summary>
        /// A null array returns a one-element array holding 0 instead of throwing. Non-image bytes
        /// reach the decoder and fail there, wrapped as in the stream overload.
        /// </summary>
        public static byte[] ScaleImageToArray(byte[] sourceArray, int decodePixelWidth = 256)
        {
            lock (locker)
            {
                var source = new byte[1] { 0x00 };
                if (sourceArray == null)
                    return source;

                using (var _t = new MemoryStream(sourceArray))
                {
                    _t.Position = 0;
                    using (var _r = ScaleImageToStream(_t, decodePixelWidth))
                    {
                        if (_r != null)
                            source = _r.ToArray();
                    }
                    return source;
                }
            }
        }

        #endregion

        #region /* кадрирование */

        /// <summary>
        /// Decodes at full size, so x, y, width and height are pixel coordinates in the original
        /// image: (10, 20, 100, 50) selects a 100x50 region whose top-left corner is at column 10,
        /// row 20. The stream is not rewound here and must already be positioned at the image
        /// start.
        /// </summary>
        public static CroppedBitmap CropImage(Stream streamSource, int x, int y, int width, int height)
        {
            lock (locker)
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = streamSource;
                bi.EndInit();
                var croppedBitmap = new CroppedBitmap(bi, new System.Windows.Int32Rect(x, y, width, height));
                return croppedBitmap;
            }
        }

        /// <summary>
        /// Encodes the crop as JPEG, unlike the PNG output of the scale and rotate methods, so the
        /// result is lossy and has no transparency.
        /// </summary>
        public static MemoryStream CropImageToStream(Stream streamSource, int x, int y, int width, int height)
        {
            lock (locker)
            {
                var croppedBitmap = CropImage(streamSource, x, y, width, height);
                MemoryStream output = new MemoryStream();

                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
                encoder.Save(output);
                output.Position = 0;

                return output;
            }
        }

        /// <summary>
        /// Rewinds the source before delegating, which CropImage itself does not do, then copies
        /// out the JPEG bytes.
        /// </summary>
        public static byte[] CropImageToByteArray(Stream streamSource, int x, int y, int width, int height)
        {
            lock (locker)
            {
                var source = new byte[1] { 0x00 };
                streamSource.Position = 0;
                using (var _z = CropImageToStream(streamSource, x, y, width, height))
                {
                    if (_z != null)
                        source = _z.ToArray();
                }

                return source;
            }
        }

        #endregion

        #region /* поворот */

        /// <summary>
        /// For 90 and 270 degrees the result's width and height are swapped, so a 200x100 image
        /// becomes 100x200.
        /// </summary>
        public static TransformedBitmap Rotate(BitmapImage sourceImg, Rotation rotation)
        {
            lock (locker)
            {
                var bi = new TransformedBitmap();
                bi.BeginInit();
                bi.Source = sourceImg;
                bi.Transform = new RotateTransform(angles[rotation]);
                bi.EndInit();
                return bi;
            }
        }

        public static MemoryStream RotateToStream(BitmapImage sourceImg, Rotation rotation)
        {
            lock (locker)
            {
                var encoderBi = Rotate(sourceImg, rotation);

                MemoryStream output = new MemoryStream();

                var encoder = new PngBitmapEncoder() { Interlace = PngInterlaceOption.On };
                encoder.Frames.Add(BitmapFrame.Create(encoderBi));
                encoder.Save(output);
                output.Position = 0;

                return output;
            }
        }

        public static byte[] RotateToByteArray(BitmapImage sourceImg, Rotation rotation)
        {
            lock (locker)
            {
                var source = new byte[1] { 0x00 };
                using (var _z = RotateToStream(sourceImg, rotation))
                {
                    if (_z != null)
                        source = _z.ToArray();
                }

                return source;
            }
        }

        /// <summary>
        /// Renders the image rotated clockwise by any angle in degrees around its centre, then
        /// shifted by startX and startY, into a width x height canvas at 96 DPI where one unit is
        /// one pixel; anything outside is clipped. For a 200x100 image at 90 degrees the centre is
        /// (100, 50) and the rotated image spans x 50..150, y -50..150, so startX -50, startY 50,
        /// width 100 and height 200 capture it exactly.
        /// </summary>
        public static byte[] RotateToByteArray(BitmapImage sourceImage, double angle, int startX, int startY, int width, int height)
        {
            lock (locker)
            {
                // The image must have been created from a stream; a null StreamSource throws here.
                sourceImage.StreamSource.Position = 0;
                TransformGroup group = new TransformGroup();

                RotateTransform rotateTransform = new RotateTransform(angle);
                rotateTransform.CenterX = sourceImage.PixelWidth / 2d;
                rotateTransform.CenterY = sourceImage.PixelHeight / 2d;
                group.Children.Add(rotateTransform);

                // TransformGroup applies its children in order, so the rotation happens about the
                // unshifted centre and the shift comes afterwards; reversing the order would
                // rotate about a different point.
                TranslateTransform translateTransform = new TranslateTransform();
                translateTransform.X = startX;
                translateTransform.Y = startY;
                group.Children.Add(translateTransform);

                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.PushTransform(group);
                    // The image is drawn at its pixel size, so it covers one output pixel per
                    // source pixel whatever the source DPI.
                    drawingContext.DrawImage(sourceImage, new System.Windows.Rect(new System.Windows.Size(sourceImage.PixelWidth, sourceImage.PixelHeight)));
                }

                RenderTargetBitmap result = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Default);
                result.Render(drawingVisual);

                using (var output = new MemoryStream())
                {
                    PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(result));
                    pngBitmapEncoder.Save(output);
                    output.Position = 0;
                    return output.ToArray();
                }
            }
        }

        #endregion

        #endregion
    }
}
