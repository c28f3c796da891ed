/*
 * XAML markup extension that loads an image embedded as a resource in this class's assembly, by
 * the resource name given in Source; a null Source yields no image.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Tools.Extensions
{
    [ContentProperty("Source")]
    [Preserve (AllMembers=true)]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
