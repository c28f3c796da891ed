/*
 * Extends the signature pad so its exported image carries a background watermark.
 * GetImageStreamAsync takes the base pad's image in the requested format, copies it into memory,
 * and hands it to SkiaSharpHelper.AddWatermarkBackground along with the control's current Width,
 * Height and Watermark text. It then re-encodes the watermarked image into a new MemoryStream.
 * Setting Watermark raises a property-change notification, so bindings see every update.
 */
using LanraVel.Client.Common.Tools.Helpers;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Controls
{
    public class SelvedexCrossSignaturePadView : SignaturePadView
    {
        private string _watermark;
        public string Watermark
        {
            get { return _watermark; }
            set
            {
                _watermark = value;
                OnPropertyChanged(nameof(Watermark));
            }
        }

        public Func<Task<MemoryStream>> GetImageStreamTask { get; set; }

        /// <summary>
        /// Has the same signature as the base method it calls, so only callers holding this type
        /// get the watermarked version. The returned stream is the only object not disposed here;
        /// the caller owns it.
        /// </summary>
        public async Task<MemoryStream> GetImageStreamAsync(SignatureImageFormat imageFormat)
        {
            using (var internalStream = await base.GetImageStreamAsync(imageFormat))
            {
                // Copy the internal stream to a MemoryStream
                using (var tmpStream = new MemoryStream())
                {
                    internalStream.CopyTo(tmpStream);

                    //Add a background watermark.
                    using (var imageWatermark = SkiaSharpHelper.AddWatermarkBackground(tmpStream, new Size(Width, Height), Watermark))
                    {
                        using (var data = imageWatermark.Encode())
                        {
                            using (var stream = data.AsStream())
                            {
                                // Copy the watermarked image to a memory stream
                                var resultStream = new MemoryStream();
                                // The copy is needed because the encoded data and its stream are
                                // disposed by the using blocks as soon as this method returns.
                                stream.CopyTo(resultStream);
                                return resultStream;
                            }
                        }
                    }
                }
            }
        }
    }
}
