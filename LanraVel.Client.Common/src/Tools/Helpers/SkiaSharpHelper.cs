/*
 * Draws watermarks with SkiaSharp. GetRepeatedWatermarkBackground tiles a text in staggered rows
 * on a transparent surface and returns it as an encoded image stream. AddWatermarkBackground
 * decodes that stream and places the photo over it, both stretched to the requested size;
 * AddBottomRightWatermark draws the photo on white and writes right-aligned text lines into its
 * bottom-right corner. Sizes are truncated to whole pixels.
 */
using System.IO;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class SkiaSharpHelper
    {
        /// <summary>
        /// Font size is height/18 in integer math, scaled by 0.75 on iOS: height 900 gives 50, or
        /// 37 on iOS. Rows start at y = font size and step by font size plus half of it, so 75 on
        /// other platforms, giving jj = 12 rows. Below height 18 (36 on iOS) the font size is 0 and
        /// the division computing jj throws DivideByZeroException.
        /// </summary>
        public static Stream GetRepeatedWatermarkBackground(string watermark, int height, int width)
        {
            using (var surface = SKSurface.Create(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul))
            {
                SKCanvas btmCanvas = surface.Canvas;
                btmCanvas.Clear(new SKColor(0, 0, 0, 0));
                btmCanvas.DrawColor(new SKColor(0, 0, 0, 0), SKBlendMode.Src);

                double manipulation = 1;
                // On iOS both the font size and the vertical gap are scaled to 0.75.
                if (Device.RuntimePlatform == "iOS")
                {
                    
                    // Fix ios issue : Watermark background  visible ... almost  bottom
                    manipulation = 0.75;
                }
                
                var waterFontSize = height / 18;
                waterFontSize = (int) (waterFontSize * manipulation);


                // A null watermark is drawn as empty text; its width measures 0, so each row draws
                // once and the break below ends it.
                if (watermark == null)
                {
                    watermark = "";
                }

                // text measurement variables
                var textWidth = 0f;
                // x is where the current row starts and carries over between rows; xGap stays 0,
                // so copies sit end to end.
                float x = 0, xGap = 0;
                var yGap = waterFontSize / 2;

                var jj = height / (waterFontSize + (int) (yGap * manipulation));

                float diagon = 0;
                for (int j = waterFontSize; j < height; j += waterFontSize + (int) (yGap * manipulation))
                {
                    // The width is measured after the first draw, so each later copy starts right
                    // after the previous one. The break stops a zero-width text, which would never
                    // move x forward.
                    for (; x < width; x += (textWidth + xGap))
                    {
                        using (SKPaint tp = new SKPaint())
                        {
                            tp.TextSize = waterFontSize;
                            tp.IsAntialias = true;
                            tp.Color = new SKColor(0, 0, 0, 32);
                            tp.IsStroke = false;
                            tp.TextEncoding = SKTextEncoding.Utf16;
                            btmCanvas.DrawText(watermark, x, j, tp);

                            textWidth = tp.MeasureText(watermark);
                            if (textWidth + xGap <= 0)
                            {
                                break;
                            }
                        }
                    }

                    // Each row starts further left by textWidth divided by jj/2 (integer). With
                    // textWidth 300 and jj 12 the step is 50, so after six rows the start reaches
                    // -300 and resets to 0, which gives a diagonal pattern.
                    diagon -= textWidth / (jj / 2);
                    if (diagon + textWidth <= 0)
                    {
                        diagon = 0;
                    }

                    x = diagon;
                } //loop

                btmCanvas.Save();
                // The snapshot is encoded with the default format and handed to the caller as a
                // stream.
                return surface.Snapshot().Encode().AsStream();
            }
        }


        /// <summary>
        /// The watermark is drawn first and the photo on top of it, so the watermark shows only
        /// where the photo is transparent or partly transparent.
        /// </summary>
        public static SKImage AddWatermarkBackground(MemoryStream image, Size imageSize, string watermark)
        {
            var imageWidth = (int) imageSize.Width;
            var imageHeight = (int) imageSize.Height;

            using (var surface =
                SKSurface.Create(imageWidth, imageHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul))
            {
                var drawingSurface = surface.Canvas;
                drawingSurface.Clear(SKColors.Transparent);
                // With an empty or null watermark the surface stays transparent under the photo.
                if (!string.IsNullOrEmpty(watermark))
                {
                    using (var streamBackground =
                        new SKManagedStream(GetRepeatedWatermarkBackground(watermark, imageHeight, imageWidth)))
                    using (var bitmapBackground = SKBitmap.Decode(streamBackground))
                    {
                        using (var paint = new SKPaint())
                        {
                            drawingSurface.DrawBitmap(bitmapBackground, SKRect.Create(imageWidth, imageHeight), paint);
                        }
                    }
                }

                // Rewinds the stream so decoding starts at the first byte even if the caller has
                // just written to it.
                image.Position = 0;
                using (var bitmap = SKBitmap.Decode(image))
                {
                    using (var paint = new SKPaint())
                    {
                        drawingSurface.DrawBitmap(bitmap, SKRect.Create(imageWidth, imageHeight), paint);
                    }
                }

                drawingSurface.Save();
                // Returns an image of the surface content; the caller owns it.
                return surface.Snapshot();
            }
            
        }


        /// <summary>
        /// Font size is min(height, width)/25 truncated: a 1000x750 image gives 30. Right alignment
        /// at x = width makes every line end at the right edge.
        /// </summary>
        public static SKImage AddBottomRightWatermark(byte[] image, Size imageSize, string watermark)
        {
            var imageWidth = (int) imageSize.Width;
            var imageHeight = (int) imageSize.Height;

            using (var surface =
                SKSurface.Create(imageWidth, imageHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul))
            {
                var drawingSurface = surface.Canvas;
                drawingSurface.Clear(SKColors.White);

                using (var ms = new MemoryStream(image))
                using (var streamBitmap = new SKManagedStream(ms))
                using (var bitmap = SKBitmap.Decode(streamBitmap))
                {
                    using (var paint = new SKPaint())
                    {
                        drawingSurface.DrawBitmap(bitmap, SKRect.Create(imageWidth, imageHeight), paint);
                
                        if (!string.IsNullOrEmpty(watermark))
                        {
                            paint.TextSize = (int) (System.Math.Min(imageSize.Height, imageSize.Width) / 25d);
                            paint.IsAntialias = true;
                            paint.Color = new SKColor((byte) 253, (byte) 79, (byte) 8);
                            paint.IsStroke = false;
                            paint.TextEncoding = SKTextEncoding.Utf16;
                            paint.TextAlign = SKTextAlign.Right;
                            int linenumber = 0;
                            // Lines are split on '\n' only, so a '\r' before it stays in the drawn
                            // text.
                            foreach (var line in watermark.Split('\n'))
                            {

                                // Baselines run upward from the bottom: with height 750 and size
                                // 30 they are 720, 690, and so on, so the first line of the text
                                // is the bottom line.
                                drawingSurface.DrawText(line, (float) imageSize.Width,
                                    (float) (imageSize.Height - paint.TextSize * (linenumber + 1)),
                                    paint);
                                linenumber++;
                            }
                             
                        }
                    }
                }

                drawingSurface.Save();
                return surface.Snapshot();
            }


        }
    }
}
