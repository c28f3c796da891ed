/*
 * Value converters for Xamarin.Forms bindings turn list items, order numbers, dates, map modes,
 * flags, statuses and layer choices into text, bools or styles. Most convert one way only and
 * throw NotSupportedException from ConvertBack; MapLayerTypeToBoolConverter and
 * DateTimeOffsetToDateTimeConverter also convert back. Five of them expose a static Instance,
 * created on first access, so code can share one converter without declaring it as a resource.
 * Text comes from ResStrings, a helper or the item itself, and styles are looked up in
 * Application.Current.Resources on every call.
 */
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Globalization;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class ListItemToLocNameConverter : IValueConverter
    {
        /// <summary>
        /// Shared by every instance of this converter. It is filled from the device's two-letter
        /// language code on the first Convert and then reused, so a later language change only
        /// shows once it is reset to null.
        /// </summary>
        public static string LanguageCode;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ListItemModel item))
            {
                // A value that is not a ListItemModel is shown as this fixed text instead of
                // throwing, so a wrong binding is visible on screen.
                return "ListItemToLocNameConverter wrong usage";
            }
            
            if(LanguageCode == null)
                LanguageCode = UserManager.Instance.MyDevice.TwoLettersLanguageCd;

            // GetName picks the item's name for the cached language code.
            return item.GetName(LanguageCode);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
    public class ListItemToIsFreeTxtConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ListItemModel item))
            {
                // A wrong binding gets this text instead of a bool.
                return "ListItemToIsFreeTxtConverter wrong usage";
            }

            // The parameter is lowercased before the comparison, so "Inverse" also flips
            // IsFreeText. A null parameter leaves IsFreeText as it is.
            var res = parameter?.ToString().ToLower() == "inverse" ? !item.IsFreeText : item.IsFreeText;
            
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class OrderToOrderPlusOneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-int value, null included, shows as 0.
            if(!(value is int intValue))
                return 0;
            
            // Turns a zero-based order into a one-based position, so 0 shows as 1 and 4 as 5.
            return intValue + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
    public class DatetimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, and any type other than DateTimeOffset or DateTime, gives an empty string.
            if(value == null)
                return "";
            
            if (value is DateTimeOffset)
            {
                var localDate = (DateTimeOffset) value;

                // Formatted in local time with the general "G" pattern of the default UI culture
                // set for new threads; the binding's culture argument is not used. When no such
                // default is set, the thread's current culture formats the text.
                return localDate.ToLocalTime().ToString("G", CultureInfo.DefaultThreadCurrentUICulture);
            }
            
            if (!(value is DateTime))
                return "";
            
            var localDateTime = (DateTime) value;

            // ToLocalTime leaves a Local-kind DateTime unchanged and treats the Utc and
            // Unspecified kinds as UTC before shifting.
            return localDateTime.ToLocalTime().ToString("G", CultureInfo.DefaultThreadCurrentUICulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PlaceHolderIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True shows the tap-to-edit resource text as a placeholder. False, null or any
            // non-bool gives null, so no placeholder appears.
            return (value as bool? ?? false) ? ResStrings.TapToEdit_Btn : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MapInteractionModeToBoolConverter : IValueConverter
    {
        #region Singleton
        
        static MapInteractionModeToBoolConverter _instance;

        /// <summary>
        /// Created on the first read and then reused, so bindings set up in code share one
        /// converter.
        /// </summary>
        public static MapInteractionModeToBoolConverter Instance => _instance ?? (_instance = new MapInteractionModeToBoolConverter());
        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type becomes null, and the result is then false.
            Unit.Client.Common.Map.Control.MapInteractionMode? filterByMode = value as Unit.Client.Common.Map.Control.MapInteractionMode?;

            Unit.Client.Common.Map.Control.MapInteractionMode? comparedTo = (Unit.Client.Common.Map.Control.MapInteractionMode?) parameter;

	        // A null parameter compares against the mode whose underlying value is 0. Any other
	        // parameter must be a boxed MapInteractionMode, or the cast throws.
	        return filterByMode != null && filterByMode == (comparedTo ?? 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class MapLabelModeToBoolConverter : IValueConverter
    {
	    #region Singleton
        
	    static MapLabelModeToBoolConverter _instance;

	    public static MapLabelModeToBoolConverter Instance => _instance ?? (_instance = new MapLabelModeToBoolConverter());
	    #endregion

	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    Unit.Common.Model.Map.MapObjects.MapLabelMode? filterByMode = value as Unit.Common.Model.Map.MapObjects.MapLabelMode?;

		    // The parameter must be a boxed MapLabelMode; a null or differently typed parameter
		    // makes this unboxing cast throw.
		    Unit.Common.Model.Map.MapObjects.MapLabelMode comparedTo = (Unit.Common.Model.Map.MapObjects.MapLabelMode) parameter;

		    // HasFlag is true when every bit of the parameter is set in the value. A parameter
		    // holding two flags therefore needs both, and a parameter of 0 matches any non-null
		    // mode.
		    return  filterByMode != null && filterByMode.Value.HasFlag(comparedTo);
	    }

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    throw new NotSupportedException();
	    }
	}

	public class BoolToRoundButtonStyleConverter : IValueConverter
	    {
	        #region Singleton
        
	        static BoolToRoundButtonStyleConverter _instance;

	        public static BoolToRoundButtonStyleConverter Instance => _instance ?? (_instance = new BoolToRoundButtonStyleConverter());
	        #endregion
        
	        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	        {
		        // Null gives no style, so the control keeps its own. True and false each pick a
		        // style by key from the application resources.
		        switch (value as bool?)
		        {
			        case null:
				        return null;
			        case false:
				        return (Style)Application.Current.Resources["RoundButtonAwesome"];
			        // ReSharper disable once RedundantCaseLabel
			        default:
				        return (Style)Application.Current.Resources["RoundButtonActive"];
		        }
	        }

	        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	        {
		        throw new NotSupportedException();
	        }
	    }

	    public class BoolToInversableRoundButtonStyleConverter : IValueConverter
	    {
		    #region Singleton
        
		    static BoolToInversableRoundButtonStyleConverter _instance;

		    public static BoolToInversableRoundButtonStyleConverter Instance => _instance ?? (_instance = new BoolToInversableRoundButtonStyleConverter());
		    #endregion
        
		    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		    {
				// null => No filtering at all
				// false => Exclude 
				// true => Inverse
			    switch (value as bool?)
			    {
				    case null:
					    return null;
				    case false:
					    return (Style)Application.Current.Resources["RoundButtonAwesome"];
				    // ReSharper disable once RedundantCaseLabel
				    default:
					    // Only true differs from BoolToRoundButtonStyleConverter, selecting the
					    // inverse style.
					    return (Style)Application.Current.Resources["InverseButtonStyle"];
			    }
		    }

		    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		    {
			    throw new NotSupportedException();
		    }
	    }

	    public class ImportPackageStatusToStringConverter : IValueConverter
    {
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    var status = value as LanraVel.Common.Model.Enums.ImportPackageStatus?;
		    // The status text comes from ImportPackageStatusHelper. A null or non-status value
		    // gives null.
		    return status == null ? null : LanraVel.Client.Common.Models.ImportPackageStatusHelper.GetStatusResString(status);
	    }

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    throw new NotSupportedException();
	    }
    }

    public class DownloadStatusToStringConverter : IValueConverter
    {
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    var status = value as LanraVel.Common.Model.Enums.OfflineMapDownloadStatus?;
		    if (status == null)
			    return null;

		    // Each status needs a case here: a status without one reaches the default branch and
		    // throws ArgumentOutOfRangeException while the binding is evaluated.
		    switch (status)
		    {
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.ReadyToDownloadFromServer:
			    // A transfer cut off by a restart has to be downloaded again.
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.DownloadMandatory:
				    return LanraVel.Client.Common.Resources.ResStrings.ReadyForDownload;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.DownloadingZipFromServer:
				    return LanraVel.Client.Common.Resources.ResStrings.DownloadingZipFile;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.UnzippingFile:
				    return LanraVel.Client.Common.Resources.ResStrings.OfflineMaps_Unzipping;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.Ready:
				    return LanraVel.Client.Common.Resources.ResStrings.PackageUpToDate;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.ClientVersionOutdated:
				    return LanraVel.Client.Common.Resources.ResStrings.NewVersionAvailableOnServer;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.ErrorDownloadingFile:
				    return LanraVel.Client.Common.Resources.ResStrings.DownloadingFailed;
			    case LanraVel.Common.Model.Enums.OfflineMapDownloadStatus.ErrorUnzippingFile:
				    return LanraVel.Client.Common.Resources.ResStrings.UnzippingFailed;
			    default:
				    throw new ArgumentOutOfRangeException();
		    }
	    }

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    throw new NotSupportedException();
	    }
    }


	public class MapLayerTypeToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strParam = parameter?.ToString();

			if (string.IsNullOrEmpty(strParam))
				throw new NotSupportedException("MapLayerTypeToBoolConverter parameter must be set");
			// Enum.TryParse accepts a member name or a numeric string, and with this overload the
			// name match is case-sensitive.
			if (!Enum.TryParse(strParam, out Unit.Common.Model.Map.Layers.Tile.TileLayerType refType))
				throw new NotSupportedException("MapLayerTypeToBoolConverter parameter must be a MapLayerType value");

			// The value must be a boxed TileLayerType; null or another type makes this cast throw.
			var typeValue = (Unit.Common.Model.Map.Layers.Tile.TileLayerType) value;
			// Several checkable controls can bind to one layer type, each with its own parameter,
			// and only the control whose parameter matches shows as checked.
			return typeValue == refType;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strParam = parameter?.ToString();

			if (string.IsNullOrEmpty(strParam))
				throw new ArgumentNullException(nameof(parameter));
			if (!Enum.TryParse(strParam, out Unit.Common.Model.Map.Layers.Tile.TileLayerType refType))
				throw new NotSupportedException("MapLayerTypeToBoolConverter parameter must be a MapLayerType value");

			var isChecked = (bool) value;
			// Checking a control writes its parameter's layer type back to the source. Unchecking
			// writes UndefinedTileLayer.
			return isChecked ? refType : Unit.Common.Model.Map.Layers.Tile.TileLayerType.UndefinedTileLayer;
		}
	}

	public class IntToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strParam = parameter?.ToString();

			if (string.IsNullOrEmpty(strParam))
				throw new ArgumentNullException(nameof(parameter));
			// The parameter is parsed as an integer with the current culture, so parameter "2" and
			// value 2 give true.
			if (!int.TryParse(strParam, out int refInt))
				throw new ArgumentException();

			// The value must be a boxed int; null makes this cast throw.
			var typeValue = (int)value;
			return typeValue == refInt;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class DateTimeOffsetToDateTimeConverter : IValueConverter
	{
		#region Singleton
        
		static DateTimeOffsetToDateTimeConverter _instance;

		public static DateTimeOffsetToDateTimeConverter Instance => _instance ?? (_instance = new DateTimeOffsetToDateTimeConverter());
		#endregion

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Accepts a boxed DateTimeOffset or null; any other type makes this cast throw.
			var offset = (DateTimeOffset?)value;

			// The parameter picks a text format in local time; with no or an unknown parameter the
			// result is the DateTime converted to local time.
			if(parameter != null && offset.HasValue)
            {
				if (parameter.ToString().ToLower() == "datetime")
                {
					// Joins the local short date and short time with one space, both formatted
					// with the thread's current culture.
					return offset.Value.LocalDateTime.ToShortDateString() + " " + offset.Value.LocalDateTime.ToShortTimeString();
				}
				else if (parameter.ToString().ToLower() == "time")
                {
					return offset.Value.LocalDateTime.ToShortTimeString();
				}
				else if (parameter.ToString().ToLower() == "date")
				{
					return offset.Value.LocalDateTime.ToShortDateString();
				}
			}

			// Without a known format parameter, a null value stays null and a set value becomes
			// its local DateTime.
			return (DateTime?)offset?.LocalDateTime;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return null;
            // The DateTime is paired with the device's UTC offset at conversion time, not the
            // offset for that date. A Utc-kind DateTime makes the constructor throw unless that
            // offset is zero.
            return new DateTimeOffset((DateTime)value, DateTimeOffset.Now.Offset);
		}
	}
}
