/*
 * Converts, scales, crops, rotates and draws WPF bitmaps, returning the results as files, streams
 * or encoded byte arrays. Most operations run under one static lock. The wrapper methods call the
 * stream-producing methods while already holding that lock, which works because C# locks are
 * re-entrant for the thread that owns them. The rectangle-drawing methods use a second lock, so
 * they do not wait on image work. Stream results are new MemoryStreams rewound to position 0, and
 * the caller owns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Drawing = System.Drawing;

namespace Shared.Utils
{
    public static class ImageUtils
    {
        private static readonly object _locker = new object();
        private static readonly object _getRectLocker = new object();
        /// <summary>
        /// Maps each of the four Rotation values to degrees for RotateTransform; every member of
        /// the enum has an entry, so the lookup in Rotate cannot miss.
        /// </summary>
        private static readonly Dictionary<Rotation, double> _angles =
            new Dictionary<Rotation, double>  
            { 
                { Rotation.Rotate0, 0 }, 
                { Rotation.Rotate90, 90 }, 
                { Rotation.Rotate180, 180 }, 
                { Rotation.Rotate270, 270 } 
            };

        /// <summary>
        /// Writes a smaller 4-bit grayscale JPEG copy of a source image, dividing both its width
        /// and its DPI by scaleZoomOut. For a source 2400 wide at 300 DPI with the default scale of
        /// 4, the image is decoded 600 wide and saved at 75 DPI. Any existing target file is
        /// deleted first.
        /// </summary>
        public static void CompressImage(String sourceFileName, String targetFileName, double scaleZoomOut = 4, int jpgQualityLevel = 5)
        {
            lock (_locker)
            {
                if (File.Exists(targetFileName))
                    File.Delete(targetFileName);

                var compressRate = 0d;
                var decodeWidth = 0;
                // System.Drawing is used only to read the source resolution and width; that image
                // is disposed before WPF opens the file again.
                using (var src = Drawing.Image.FromFile(sourceFileName))
                {
                    compressRate = src.HorizontalResolution / scaleZoomOut;
                    decodeWidth = (int)(src.PhysicalDimension.Width / scaleZoomOut);
                }

                using (var stream = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // load source image as file stream
                    var srcImg = new BitmapImage();
                    srcImg.BeginInit();
                    srcImg.StreamSource = stream;
                    // Only the decode width is set, so WPF keeps the aspect ratio when it picks
                    // the height.
                    srcImg.DecodePixelWidth = decodeWidth;
                    srcImg.EndInit();

                    // convert src image as Gray4 (4 bits/pix)
                    var fcb = new FormatConvertedBitmap();
                    fcb.BeginInit();
                    fcb.DestinationPalette = BitmapPalettes.Gray4;
                    fcb.DestinationFormat = PixelFormats.Gray4;
                    fcb.Source = srcImg;
                    fcb.EndInit();

                    var w = fcb.PixelWidth; // width
                    var h = fcb.PixelHeight; // height
                    // Gray4 uses half a byte per pixel, so w * 4 bytes per row covers every row.
                    // The same stride goes to BitmapSource.Create so the rows line up. For w = 600
                    // the stride is 2400 bytes.
                    var s = w * 4; // stride

                    var pix = new byte[s * h]; // array of bytes/pix
                    fcb.CopyPixels(pix, s, 0);

                    var targetImg = BitmapSource.Create(w, h, compressRate, compressRate, PixelFormats.Gray4, BitmapPalettes.Gray4, pix, s);

                    using (var fs = File.Create(targetFileName))
                    {
                        var jpegEncoder = new JpegBitmapEncoder();
                        // QualityLevel takes values from 1 to 100; the default of 5 trades image
                        // quality for a small file.
                        jpegEncoder.QualityLevel = jpgQualityLevel;
                        jpegEncoder.Frames.Add(BitmapFrame.Create(targetImg));
                        jpegEncoder.Save(fs);
                    }
                }
            }
        }

        public static Stream ScaleImageToStream(Stream streamSource, int decodePixelWidth = 256, BitmapEncoder encoder = null)
        {
            lock (_locker)
            {
                try
                {
                    // Rewinds first because the decoder reads from the stream's current position;
                    // a stream that cannot seek throws here, and the method then returns null.
                    streamSource.Position = 0;
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = streamSource;
                    image.DecodePixelWidth = decodePixelWidth;
                    image.EndInit();

                    var output = new MemoryStream();

                    // The frame is added to whatever encoder is passed in, so the output format
                    // follows that encoder; JPEG is the default.
                    if(encoder == null) encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(output);
                    output.Position = 0;
                    return output;
                }
                catch
                {
                    // Any decode or encode failure is swallowed and reported as null.
                    return null;
                }
            }
        }

        public static Byte[] ScaleImageToArray(Stream streamSource, int decodePixelWidth = 256, BitmapEncoder encoder = null)
        {
            lock (_locker)
            {
                // Starts as a one-byte array, so callers get that array rather than null when
                // scaling fails.
                var res = new byte[1];
                streamSource.Position = 0;
                // ToArray copies the bytes before the using block disposes the scaled stream.
                using (var bytes = ScaleImageToStream(streamSource, decodePixelWidth, encoder) as MemoryStream)
                {
                    if (bytes != null)
                        res = bytes.ToArray();
                }

                return res;
            }
        }

        public static Byte[] ScaleImageToArray(Byte[] sourceArray, int decodePixelWidth = 256, BitmapEncoder encoder = null)
        {
            lock (_locker)
            {
                var res = new Byte[1];
                // A null source returns the one-byte placeholder without decoding anything.
                if (sourceArray == null) return res;

                using (var streamSource = new MemoryStream(sourceArray))
                {
                    streamSource.Position = 0;
                    using (var bytes = ScaleImageToStream(streamSource, decodePixelWidth, encoder) as MemoryStream)
                    {
                        if (bytes != null)
                            res = bytes.ToArray();
                    }

                    return res;
                }
            }
        }


        public static CroppedBitmap CropImage(Stream streamSource, int x, int y, int width, int height)
        {
            lock (_locker)
            {
                // The stream is read from its current position, so a caller that reuses a stream
                // must rewind it first, as CropImageToByteArray does.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = streamSource;
                bitmap.EndInit();

                // The crop rectangle is in pixels of the decoded bitmap, with x and y as its
                // top-left corner.
                var cb = new CroppedBitmap(bitmap, new Int32Rect(x, y, width, height));
                return cb;
            }
        }

        public static Stream CropImageToStream(Stream streamSource, int x, int y, int width, int height, BitmapEncoder encoder = null)
        {
            lock (_locker)
            {
                var cropImage = CropImage(streamSource, x, y, width, height);
                var output = new MemoryStream();
                // Unlike ScaleImageToStream there is no try/catch here, so decode, crop or encode
                // errors reach the caller and the result is never null.
                if(encoder == null) encoder = new JpegBitmapEncoder(); 
                encoder.Frames.Add(BitmapFrame.Create(cropImage));
                encoder.Save(output);
                output.Position = 0;
                return output;
            }
        }

        public static Byte[] CropImageToByteArray(Stream streamSource, int x, int y, int width, int height, BitmapEncoder encoder = null)
        {
            lock (_locker)
            {
                var res = new byte[1];
                streamSource.Position = 0;
                using (var bytes = CropImageToStream(streamSource, x, y, width, height, encoder) as MemoryStream)
                {
                    if (bytes != null)
                        res = bytes.ToArray();
                }

                return res;
            }
        }

        public static TransformedBitmap Rotate(BitmapImage sourceImg, Rotation rotation)
        {
            lock (_locker)
            {
                var transformBmp = new TransformedBitmap();
                transformBmp.BeginInit();
                transformBmp.Source = sourceImg;
                // Only the quarter-turn angles from _angles reach RotateTransform here, and those
                // are what TransformedBitmap accepts.
                transformBmp.Transform = new RotateTransform(_angles[rotation]);
                transformBmp.EndInit();
                return transformBmp;
            }
        }

        public static Stream RotateToStream(BitmapImage sourceImg, Rotation rotation)
        {
            lock (_locker)
            {
                var transformBmp = Rotate(sourceImg, rotation);

                var output = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                // PNG is lossless, so rotating and encoding does not lower the image quality.
                encoder.Interlace = PngInterlaceOption.On;
                encoder.Frames.Add(BitmapFrame.Create(transformBmp));

                encoder.Save(output);
                output.Position = 0;
                return output;
            }
        }

        public static Byte[] RotateToByteArray(BitmapImage sourceImg, Rotation rotation)
        {
            lock (_locker)
            {
                var res = new byte[1];
                using (var bytes = RotateToStream(sourceImg, rotation) as MemoryStream)
                {
                    if (bytes != null)
                        res = bytes.ToArray();
                }

                return res;
            }
        }

        /// <summary>
        /// Renders the source rotated by any angle about its centre, then shifted by (startX,
        /// startY), onto a canvas of width by height at 96 DPI, and returns PNG bytes; anything
        /// outside the canvas is clipped. For a 200 x 100 image the rotation centre is (100, 50).
        /// </summary>
        public static Byte[] RotateToByteArray(BitmapImage sourceImage, double angle, int startX, int startY, int width, int height)
        {
            lock (_locker)
            {
                var res = new byte[1];
                // The source must have been loaded from a StreamSource, because its position is
                // reset here.
                sourceImage.StreamSource.Position = 0;
                var group = new TransformGroup();
                var rotation = new RotateTransform(angle);
                rotation.CenterX = sourceImage.PixelWidth / 2d;
                rotation.CenterY = sourceImage.PixelHeight / 2d;
                // Transforms in a TransformGroup apply in order, so the image turns about its own
                // centre before the translation moves it.
                group.Children.Add(rotation);

                var translation = new TranslateTransform();
                translation.X = startX;
                translation.Y = startY;
                group.Children.Add(translation);


                var imageVisual = new DrawingVisual();
                using (var context = imageVisual.RenderOpen())
                {
                    context.PushTransform(group);
                    // The draw rectangle uses the pixel size as device-independent units, so at
                    // the 96 DPI render target each source pixel maps to one output pixel.
                    context.DrawImage(sourceImage, new Rect(new Size(sourceImage.PixelWidth, sourceImage.PixelHeight)));
                }


                var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                bmp.Render(imageVisual);

                using (var outStream = new MemoryStream())
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bmp));
                    enc.Save(outStream);
                    outStream.Position = 0;
                    res = outStream.ToArray();
                    return res;
                }
            }
        }

        /// <summary>
        /// Draws one filled and outlined rectangle and returns it as PNG bytes. The bitmap size is
        /// the rectangle's width and height cut down to whole pixels, e.g. 10.7 becomes 10. A
        /// rectangle offset by rect.X or rect.Y is drawn at that offset, so part of it falls
        /// outside the bitmap.
        /// </summary>
        public static Byte[] GetRect(Rect rect, Brush background, Pen pen)
        {
            lock (_getRectLocker)
            {
                var drawingVisual = new DrawingVisual();

                using (var context = drawingVisual.RenderOpen())
                {
                    context.DrawRectangle(background, pen, rect);
                }

                var bmp = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Default);
                bmp.Render(drawingVisual);

                using (var outStream = new MemoryStream())
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bmp));
                    enc.Save(outStream);
                    outStream.Position = 0;
                    return outStream.ToArray();
                }
            }
        }

        public static Byte[] GetRectComplex(Rect rect, Brush background, Pen pen, IEnumerable<Action<DrawingContext>> renderActions)
        {
            lock (_getRectLocker)
            {
                var drawingVisual = new DrawingVisual();

                using (var context = drawingVisual.RenderOpen())
                {
                    context.DrawRectangle(background, pen, rect);
                    // The extra drawing actions run after the rectangle, in enumeration order, so
                    // they paint on top of it; a null sequence means no extra drawing.
                    if(renderActions != null)
                        foreach (var renderAct in renderActions)
                            renderAct(context);
                }

                var bmp = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Default);
                bmp.Render(drawingVisual);

                using (var outStream = new MemoryStream())
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bmp));
                    enc.Save(outStream);
                    outStream.Position = 0;
                    return outStream.ToArray();
                }
            }
        }

        private static readonly object __cropCanvasImageLocker = new Object();
        public static Byte[] CropCanvasImage()
        {
            lock (__cropCanvasImageLocker)
            {
                return null;
            }
        }
    }
}
