/*
 * Resizes, reorients, re-encodes and timestamps images with SkiaSharp, and uses ImageMagick only
 * to read a file's encoded quality. The compress and miniature methods all funnel into
 * FitCompress. FitCompress takes a size from GetFitResizeImageInfo, scales the decoded bitmap to
 * it, reorients the result through HandleOrientation from the codec's encoded origin, and encodes
 * it in the source format or as JPEG. HandleOrientation is also used by the orientation helpers
 * and the timestamp stamper, so their output pixels carry the rotation instead of the origin tag.
 * Results either overwrite a target file or come back as byte arrays.
 */
using ImageMagick;
using SkiaSharp;
using System;
using System.IO;

namespace Unit.Common.Tools
{
    public static class ImageHelper
    {
        /// <summary>
        /// This is passed as maxPixels, so it bounds both sides: a miniature fits inside a 185×185
        /// square.
        /// </summary>
        public const int MiniatureWidth = 185;

        public const int MiniatureQuality = 75;

        public const int DefaultPhotoQuality = 70;

        /// <summary>
        /// Throws when the file is missing, but returns null for any ImageMagick failure.
        /// HandleOrientationAndRemoveExif turns that null into DefaultPhotoQuality.
        /// </summary>
        public static int? GetImageQuality(string imagePath)
        {
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException("File not found");
            }

            try
            {
                using var magickImage = new MagickImage(imagePath);
                return (int)magickImage.Quality;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Miniatures are always encoded as JPEG, whatever the source format.
        /// </summary>
        public static void SaveAsMiniature(string originImagePath, string miniaturePath)
        {
            CompressImage(originImagePath, miniaturePath, MiniatureWidth, MiniatureQuality, true);
        }

        public static void SaveAsMiniature(byte[] image, string miniaturePath)
        {
            CompressImage(image, miniaturePath, MiniatureWidth, MiniatureQuality, true);
        }

        /// <summary>
        /// The bytes are wrapped in SKData and a codec. Create returns null for unrecognised data,
        /// which becomes an ArgumentException. This overload does not create missing directories,
        /// and FileMode.Create truncates an existing target.
        /// </summary>
        public static void CompressImage(byte[] image, string targetImagePath, int maxPixels, int quality, bool forceJpgEncode = false)
        {
            using (var memoryStream = new MemoryStream(image))
            using (var skData = SKData.Create(memoryStream))
            using (var codec = SKCodec.Create(skData))
            {
                if (codec == null)
                {
                    throw new ArgumentException("Image codec error");
                }

                // FitCompress has to run while the codec and its data are still open, because it
                // decodes from them.
                using (var skData2 = FitCompress(codec, maxPixels, quality, forceJpgEncode))
                using (var fs = new FileStream(targetImagePath, FileMode.Create))
                {
                    skData2.SaveTo(fs);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Checks the source, then either deletes an existing target or creates the target's
        /// directory before writing.
        /// </summary>
        public static void CompressImage(string originImagePath, string targetImagePath, int maxPixels, int quality, bool forceJpgEncode = false)
        {
            if (!File.Exists(originImagePath))
            {
                throw new FileNotFoundException("File not found @" + originImagePath);
            }

            using (var skData = FitCompress(originImagePath, maxPixels, quality, forceJpgEncode))
            {
                // The old file is deleted because FileMode.OpenOrCreate does not truncate; without
                // the delete, a shorter new image would keep the old file's trailing bytes.
                if (File.Exists(targetImagePath))
                {
                    File.Delete(targetImagePath);
                }
                else
                {
                    // The directory is the target path with the file name text removed.
                    // CreateDirectory does nothing when that directory already exists.
                    string firstPartName = Path.GetFileName(targetImagePath);

                    Directory.CreateDirectory(targetImagePath.Replace(firstPartName, ""));
                }

                // save the data to a stream -> FileStream , MemoryStream
                using (var fs = new FileStream(targetImagePath, FileMode.OpenOrCreate))
                {
                    skData.SaveTo(fs);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Turns a physical print size into a pixel bound. isLandscape comes from the stored pixel
        /// dimensions, before any orientation handling.
        /// </summary>
        public static void CompressImageDpi(string originImagePath, string destinationImagePath, int dpi, double widthInCm, double heightInCm, int quality, out bool isLandscape)
        {
            if (!File.Exists(originImagePath))
            {
                throw new FileNotFoundException("File not found");
            }
            // dpi / 2.54 is dots per centimetre, which matches the cm inputs. For example, 300 dpi
            // and 10×15 cm give 118.11 dots/cm, so about 1181×1772 px.
            var dpmm = dpi / 2.54d;

            var width = widthInCm * dpmm;
            var height = heightInCm * dpmm;

            using (SKCodec skCodec = SKCodec.Create(originImagePath))
            {
                isLandscape = skCodec.Info.Width > skCodec.Info.Height;
                // Only the longer requested length becomes maxPixels, so the image keeps its own
                // aspect ratio; in the example above, both sides are bounded by 1771 after the int
                // cast. The output stays in the source format.
                using (var skData = FitCompress(originImagePath, (int)Math.Max(width, height), quality))
                {
                    if (File.Exists(destinationImagePath))
                    {
                        File.Delete(destinationImagePath);
                    }
                    
                    using (var fs = new FileStream(destinationImagePath, FileMode.OpenOrCreate))
                    {
                        skData.SaveTo(fs);
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// imageMaxWidth is used as maxPixels, so it limits the height as well as the width.
        /// </summary>
        public static byte[] CompressImageToByteArray(string imagePath, int imageQuality, int imageMaxWidth, bool forceJpgEncode = false)
        {
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException("File not found");
            }
            
            {
                var skData = FitCompress(imagePath, imageMaxWidth, imageQuality, forceJpgEncode);
                return skData.ToArray();
            }
        }

        /// <summary>
        /// Decodes the stream, bakes the encoded origin into the pixels, and re-encodes in the
        /// source format at quality 100.
        /// </summary>
        public static byte[] HandleOrientationForXamarin(Stream photStream)
        {
            using (var skCodec = SKCodec.Create(photStream))
            {
                if (skCodec == null)
                {
                    throw new ArgumentException("Image codec error");
                }

                using (var bitmap = SKBitmap.Decode(skCodec))
                using (var modifiedBitmap = HandleOrientation(bitmap, skCodec.EncodedOrigin))
                using (var skData = modifiedBitmap.Encode(skCodec.EncodedFormat, 100))
                {
                    var imageBytes = skData.ToArray();
                    return imageBytes;
                }
            }
        }

        /// <summary>
        /// Re-encodes from decoded and reoriented pixels in the source format. It reuses the
        /// quality ImageMagick reports for the file, or falls back to DefaultPhotoQuality when that
        /// read fails.
        /// </summary>
        public static byte[] HandleOrientationAndRemoveExif(string fileName)
        {
            var imageQuality = GetImageQuality(fileName);

            using (var codec = SKCodec.Create(fileName))
            {
                if (codec == null)
                {
                    throw new ArgumentException("Image codec error", fileName);
                }

                using (var skBitmap = SKBitmap.Decode(codec))
                using (var modifiedBitmap = HandleOrientation(skBitmap, codec.EncodedOrigin))
                using (var skData = modifiedBitmap.Encode(codec.EncodedFormat, imageQuality ?? DefaultPhotoQuality))
                {
                    return skData.ToArray();
                }
            }
        }

        /// <summary>
        /// Handles only three origins. BottomRight is rotated in place and the same instance is
        /// returned; RightTop and LeftBottom return a new bitmap with width and height swapped.
        /// Every other origin, including the mirrored ones, returns the input unchanged, so callers
        /// get either their own bitmap or a new one.
        /// </summary>
        public static SKBitmap HandleOrientation(SKBitmap bitmap, SKEncodedOrigin orientation)
        {
            switch (orientation)
            {
                case SKEncodedOrigin.BottomRight:
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        // A 180° turn about the centre maps the bitmap area onto itself. For a 4×2
                        // bitmap the pivot is (2,1), and the pixel at (0,0) lands at (4,2).
                        canvas.RotateDegrees(180, bitmap.Width / 2, bitmap.Height / 2);
                        // A copy is drawn because the canvas writes into the same bitmap it would
                        // otherwise read from.
                        using (var copy = bitmap.Copy())
                        {
                            canvas.DrawBitmap(copy, 0, 0);
                        }
                    }
                    return bitmap;
                case SKEncodedOrigin.RightTop:
                    {
                        var rotated = new SKBitmap(bitmap.Height, bitmap.Width);

                        using (var surface = new SKCanvas(rotated))
                        {
                            // Translate-then-rotate maps source (x,y) to (W−y, x), where W is the
                            // source height, which turns the image 90° clockwise. For a 4×2
                            // source, (0,0) goes to (2,0) and (4,0) goes to (2,4).
                            surface.Translate(rotated.Width, 0);
                            surface.RotateDegrees(90);
                            surface.DrawBitmap(bitmap, 0, 0);
                        }

                        return rotated;
                    }
                    case SKEncodedOrigin.LeftBottom:
                    {
                var rotated = new SKBitmap(bitmap.Height, bitmap.Width);

                using (var surface = new SKCanvas(rotated))
                {
                    // Rotating by 270 and translating maps (x,y) to (y, H−x), where H is the
                    // source width, which turns the image 90° counter-clockwise. For a 4×2 source,
                    // (0,0) goes to (0,4).
                    surface.Translate(0, rotated.Height);
                    surface.RotateDegrees(270);
                    surface.DrawBitmap(bitmap, 0, 0);
                }

                return rotated;
            }

                default:
                    return bitmap;
            }
        }

        /// <summary>
        /// Writes nothing, and leaves rotationOccured false, when the codec is null or the origin
        /// is TopLeft. Otherwise it draws the decoded bitmap through a per-origin transform into a
        /// new bitmap and overwrites inputFilePath when no output path is given.
        /// </summary>
        [Obsolete]
        public static void FixIOsImageOrientation(string inputFilePath, out bool rotationOccured, string outputFilePath = null)
        {
            rotationOccured = false;
            using (var codec = SKCodec.Create(inputFilePath))
            {
                if (codec == null)
                {
                    return;
                }

                if (codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
                {
                    return;
                }

                using (var modifiedBitmap = SKBitmap.Decode(codec))
                {
                    var newWidth = modifiedBitmap.Width;
                    var newHeight = modifiedBitmap.Height;

                    // Starts as a no-op, so an origin with no case below is still redrawn and
                    // written unchanged.
                    var applyAction = new System.Action<SKCanvas>((canvasT) => { });

                    switch (codec.EncodedOrigin)
                    {
                        case (SKEncodedOrigin.TopRight):
                            // Mirrors horizontally about the centre; the TopRight case below it
                            // does the same with a vertical mirror.
                            applyAction = (canvasT) => { canvasT.Scale(-1, 1, newWidth / 2, newHeight / 2); };
                            break;
                        case (SKEncodedOrigin.BottomRight):
                            applyAction = (canvasT) => { canvasT.RotateDegrees(180, newWidth / 2, newHeight / 2); };
                            break;
                        case (SKEncodedOrigin.BottomLeft):
                            applyAction = (canvasT) => { canvasT.Scale(1, -1, newWidth / 2, newHeight / 2); };
                            break;
                        case (SKEncodedOrigin.LeftTop):
                            // The transposed origins swap the output dimensions before the
                            // transform is built, and the lambdas read these swapped values.
                            newWidth = modifiedBitmap.Height;
                            newHeight = modifiedBitmap.Width;
                            applyAction = (canvasT) =>
                            {
                                canvasT.RotateDegrees(90, newWidth / 2, newHeight / 2);
                                canvasT.Scale(
                                    (newHeight * 1f / newWidth),
                                    -(newWidth * 1f / newHeight),
                                    newWidth / 2,
                                    newHeight / 2);
                            };
                            break;
                        case (SKEncodedOrigin.RightTop):
                            newWidth = modifiedBitmap.Height;
                            newHeight = modifiedBitmap.Width;
                            applyAction = (canvasT) =>
                            {
                                // This is the same clockwise turn as the RightTop branch of
                                // HandleOrientation.
                                canvasT.Translate(newWidth, 0);
                                canvasT.RotateDegrees(90);
                            };
                            break;
                        case (SKEncodedOrigin.RightBottom):
                            newWidth = modifiedBitmap.Height;
                            newHeight = modifiedBitmap.Width;
                            applyAction = (canvasT) =>
                            {
                                canvasT.RotateDegrees(90, newWidth / 2, newHeight / 2);
                                canvasT.Scale(
                                    -(newHeight * 1f / newWidth),
                                    (newWidth * 1f / newHeight),
                                    newWidth / 2,
                                    newHeight / 2);
                            };
                            break;
                        case (SKEncodedOrigin.LeftBottom):
                            newWidth = modifiedBitmap.Height;
                            newHeight = modifiedBitmap.Width;
                            applyAction = (canvasT) =>
                            {
                                // −90 has the same effect as the 270 used by HandleOrientation for
                                // LeftBottom.
                                canvasT.Translate(0, newHeight);
                                canvasT.RotateDegrees(-90);
                            };
                            break;
                        default:
                            break;
                    }

                    using (var bitmap = new SKBitmap(newWidth, newHeight))
                    {
                        using (var surface = new SKCanvas(bitmap))
                        {
                            applyAction(surface);

                            // The transform set by applyAction already positions the image, so the
                            // bitmap is drawn at the origin.
                            surface.DrawBitmap(modifiedBitmap, new SKPoint());

                            // save the data as a file
                            using (var skData = bitmap.Encode(codec.EncodedFormat, DefaultPhotoQuality))
                            using (var fs = new FileStream(outputFilePath ?? inputFilePath, FileMode.Create))
                            {
                                skData.SaveTo(fs);
                                fs.Close();
                                rotationOccured = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reorients the photo, draws the current local time in red at the bottom-right corner, and
        /// overwrites the file as a quality-100 JPEG, whatever its original format.
        /// </summary>
        public static void AddTimestampToPhoto(string picturePath)
        {
            if (!File.Exists(picturePath))
            {
                throw new FileNotFoundException("File not found @" + picturePath);
            }
            using (var codec = SKCodec.Create(picturePath))
            {
                if (codec == null)
                {
                    throw new ArgumentException("Image codec error", picturePath);
                }

                using (var sKBitmap = SKBitmap.Decode(codec))
                {
                    using var modifiedBitmap = HandleOrientation(sKBitmap, codec.EncodedOrigin);
                    using SKSurface surface = SKSurface.Create(new SKImageInfo(modifiedBitmap.Width, modifiedBitmap.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));

                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawBitmap(modifiedBitmap, 0, 0);

                    // The margins are 1/50 of each dimension. For a 4000×3000 photo, x is 80 and y
                    // is 60, so the text anchor is (3920, 2940).
                    var y = modifiedBitmap.Height / 50;
                    var x = modifiedBitmap.Width / 50;

                    // With right alignment, the text ends at this point, and y is the text
                    // baseline.
                    var rightBottomPoint = new SKPoint(modifiedBitmap.Width - x, modifiedBitmap.Height - y);

                    // Integer division sets the text size; a 3000 px shorter side gives 3000/35 =
                    // 85.
                    var smallestSpan = modifiedBitmap.Height < modifiedBitmap.Width ? modifiedBitmap.Height : modifiedBitmap.Width;

                    using var textpaint = new SKPaint
                    {
                        IsAntialias = true,
                        Color = SKColors.Red,
                        TextSize = smallestSpan / 35,
                        TextAlign = SKTextAlign.Right,
                    };

                    // The stamp is the time this method runs, not when the photo was taken.
                    var pictureDateTime = DateTimeOffset.Now.ToLocalTime();
                    canvas.DrawText(pictureDateTime.ToString("dd.MM.yyyy HH:mm:ss"), rightBottomPoint, textpaint);

                    MemoryStream memStream = new MemoryStream();
                    using var snapshot = surface.Snapshot();
                    using SKData data = snapshot.Encode(SKEncodedImageFormat.Jpeg, 100);
                    data.SaveTo(memStream);

                    File.WriteAllBytes(picturePath, data.ToArray());
                }
            }
        }

        /// <summary>
        /// The codec is disposed once encoding has finished. The returned SKData belongs to the
        /// caller.
        /// </summary>
        private static SKData FitCompress(string imagePath, int maxPixels, int imageQuality, bool forceJpgEncode = false)
        {
            using (var codec = SKCodec.Create(imagePath))
            {
                if (codec == null)
                {
                    throw new ArgumentException("Image codec error", imagePath);
                }

                return FitCompress(codec, maxPixels, imageQuality, forceJpgEncode);
            }
        }

        /// <summary>
        /// Decodes, scales to the fit size, reorients, then encodes with the given quality. The
        /// size comes from the stored dimensions; because the bound applies to both sides, swapping
        /// them during rotation keeps the result within maxPixels.
        /// </summary>
        private static SKData FitCompress(SKCodec codec, int maxPixels, int imageQuality, bool forceJpgEncode = false)
        {
            var sizeInfo = GetFitResizeImageInfo(codec, maxPixels);
            using (var sKBitmap = SKBitmap.Decode(codec))
            using (var skBitmapResize = new SKBitmap(sizeInfo.Width, sizeInfo.Height))
            {
                // If ScalePixels fails, a general Exception is thrown that names the requested
                // bound.
                if (!sKBitmap.ScalePixels(skBitmapResize, SKFilterQuality.High))
                {
                    throw new Exception($"Image can't be resized to {maxPixels}.");
                }

                using (var modifiedBitmap = HandleOrientation(skBitmapResize, codec.EncodedOrigin))
                {
                    // With forceJpgEncode set, the output is JPEG; otherwise it keeps the codec's
                    // encoded format.
                    return modifiedBitmap.Encode(
                        forceJpgEncode ? SKEncodedImageFormat.Jpeg : codec.EncodedFormat,
                        imageQuality);
                }
            }
        }

        /// <summary>
        /// Picks one uniform scale factor so that both sides fit inside maxPixels, without
        /// upscaling. The division is done in decimal, and the results are truncated to int.
        /// </summary>
        private static (int Width, int Height) GetFitResizeImageInfo(SKCodec codec, int maxPixels)
        {
            // For example, 4000×3000 with a bound of 185 gives min(0.04625, 0.06167) = 0.04625, so
            // the size becomes 185×138.
            var ratio = Math.Min(
                (decimal)maxPixels / codec.Info.Width, (decimal)maxPixels / codec.Info.Height);

            // When the image is already within the bound, the ratio is above 1 and the original
            // size is kept. A ratio of exactly 1 falls through and gives the same size.
            if (ratio > 1)
            {
                return (codec.Info.Width, codec.Info.Height);
            }

            return ((int)(codec.Info.Width * ratio), (int)(codec.Info.Height * ratio));
        }

        /// <summary>
        /// Opens the file only to compute the fit size, with the same null-codec check as
        /// FitCompress.
        /// </summary>
        private static (int Width, int Height) GetFitResizeImageSize(string imagePath, int maxPixels)
        {
            using (var codec = SKCodec.Create(imagePath))
            {
                if (codec == null)
                {
                    throw new ArgumentException("Image codec error", imagePath);
                }

                return GetFitResizeImageInfo(codec, maxPixels);
            }
        }
    }

    internal class SKImageOrientation
    {
    }
}
