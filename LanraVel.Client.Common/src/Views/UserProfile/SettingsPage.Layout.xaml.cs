/*
 * Builds the settings page's controls in code. A ten-row grid alternates 10-unit spacer rows with
 * framed photo, map, environment and language sections, and ends in a star row that holds the
 * version footer, all inside a scroll view. Each section header spans its spacer row and its frame
 * row, so it sits over the frame's top edge. Controls bind by path to the binding context, while
 * switches, the numeric box and the picker also raise the class's handlers.
 */
using LanraVel.Client.Common.Resources;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.UserProfile
{
	public partial class SettingsPage : SelvedexBasePage
	{
		/// <summary>
		/// All of these are null until InitializeComponent assigns them.
		/// </summary>
		private Label MaxWidthLabel;
		private SfRangeSlider PhotoQualitySlider;
		private Label QualityLabel;
		private Switch SwtAddDatetimeStampToPhoto;
		private Switch SwtSavePhotoToAlbum;
		private Switch SwtProd;
		private Switch SwtTraining;
		private Switch SwtTesting;
		private Switch SwtUseExternalStorage;
		private Picker LanguagePicker;

		private void InitializeComponent()
		{
			Title = ResStrings.SettingsPage_Ttl;
			BackgroundColor = FindStaticResource<Color>("PageBackgroundColor");

			var mainGrid = new Grid();
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Photo section
			var photoFrame = new StackLayout
			{
				Padding = 1,
				BackgroundColor = Color.Gray
			};
			Grid.SetRow(photoFrame, 1);

			var photoGrid = new Grid
			{
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor"),
				Padding = 10
			};
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			photoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

			var slidersStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 2,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(slidersStack, 1);

			var photoSizeStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0
			};
			var photoSizeSlider = CreateSlider(1000, 3600, 100);
			photoSizeSlider.SetBinding(SfRangeSlider.ValueProperty, "PhotoSize");
			photoSizeStack.Children.Add(photoSizeSlider);
			MaxWidthLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center
			};
			MaxWidthLabel.SetBinding(Label.TextProperty, "PhotoSizeText");
			photoSizeStack.Children.Add(MaxWidthLabel);
			slidersStack.Children.Add(photoSizeStack);

			var photoQualityStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0
			};
			PhotoQualitySlider = CreateSlider(30, 90, 5);
			PhotoQualitySlider.SetBinding(SfRangeSlider.ValueProperty, "PhotoQuality");
			photoQualityStack.Children.Add(PhotoQualitySlider);
			QualityLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center
			};
			QualityLabel.SetBinding(Label.TextProperty, "PhotoQualityText");
			photoQualityStack.Children.Add(QualityLabel);
			slidersStack.Children.Add(photoQualityStack);
			photoGrid.Children.Add(slidersStack);

			var datetimeStampOuter = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 2,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(datetimeStampOuter, 3);
			var datetimeStampStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0
			};
			SwtAddDatetimeStampToPhoto = new Switch();
			SwtAddDatetimeStampToPhoto.Toggled += AddDatetimeStampToPhoto_OnToggled;
			datetimeStampStack.Children.Add(SwtAddDatetimeStampToPhoto);
			datetimeStampStack.Children.Add(new Label
			{
				Text = ResStrings.AddDatetimeStampToPhoto_Lbl,
				VerticalTextAlignment = TextAlignment.Center
			});
			datetimeStampOuter.Children.Add(datetimeStampStack);
			photoGrid.Children.Add(datetimeStampOuter);

			var saveToAlbumOuter = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 2,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(saveToAlbumOuter, 5);
			var saveToAlbumStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0
			};
			SwtSavePhotoToAlbum = new Switch();
			SwtSavePhotoToAlbum.Toggled += SavePhotoToAlbum_OnToggled;
			saveToAlbumStack.Children.Add(SwtSavePhotoToAlbum);
			saveToAlbumStack.Children.Add(new Label
			{
				Text = ResStrings.CopyPhotoToGallery_Lbl,
				VerticalTextAlignment = TextAlignment.Center
			});
			saveToAlbumOuter.Children.Add(saveToAlbumStack);
			photoGrid.Children.Add(saveToAlbumOuter);

			var externalStorageStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0
			};
			Grid.SetRow(externalStorageStack, 7);
			externalStorageStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanUseExternalStorage", BindingMode.OneWay));
			SwtUseExternalStorage = new Switch();
			SwtUseExternalStorage.SetBinding(Switch.IsToggledProperty, "UseExternalStorage");
			SwtUseExternalStorage.Toggled += UserExternalStorage_OnToggled;
			externalStorageStack.Children.Add(SwtUseExternalStorage);
			externalStorageStack.Children.Add(new Label
			{
				Text = "External storage",
				VerticalTextAlignment = TextAlignment.Center
			});
			photoGrid.Children.Add(externalStorageStack);

			photoFrame.Children.Add(photoGrid);
			mainGrid.Children.Add(photoFrame);

			var photoHeader = CreateSectionHeader("\uF332", ResStrings.PhotoQuality_Lbl);
			Grid.SetRow(photoHeader, 0);
			Grid.SetRowSpan(photoHeader, 2);
			mainGrid.Children.Add(photoHeader);

			// Map section
			var mapFrame = new Grid
			{
				Padding = 1,
				BackgroundColor = Color.Gray
			};
			Grid.SetRow(mapFrame, 3);

			var mapGrid = new Grid
			{
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor"),
				Padding = 10
			};
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

			var mapItemsStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 2,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(mapItemsStack, 1);
			mapItemsStack.Children.Add(new Label
			{
				Text = ResStrings.Settings_MapItemsCount_Lbl,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 5, 0, 0)
			});

			var mapItemsInputLayout = new SfTextInputLayout
			{
				Padding = 0,
				ReserveSpaceForAssistiveLabels = false,
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 80,
				Margin = new Thickness(5, 0)
			};
			var mapItemsCountBox = new SfNumericTextBox();
			mapItemsCountBox.SetBinding(SfNumericTextBox.ValueProperty, "MapItemsCount");
			mapItemsCountBox.SetValue(SfNumericTextBox.MinimumProperty, "20");
			mapItemsCountBox.SetValue(SfNumericTextBox.MaximumProperty, "1000");
			mapItemsCountBox.MaximumNumberDecimalDigits = 0;
			mapItemsCountBox.ValueChanged += SfNumericTextBox_ValueChanged;
			mapItemsInputLayout.InputView = mapItemsCountBox;
			mapItemsStack.Children.Add(mapItemsInputLayout);

			mapGrid.Children.Add(mapItemsStack);
			mapFrame.Children.Add(mapGrid);
			mainGrid.Children.Add(mapFrame);

			var mapHeader = CreateSectionHeader("\uF279", ResStrings.Map_Ttl);
			Grid.SetRow(mapHeader, 2);
			Grid.SetRowSpan(mapHeader, 2);
			mainGrid.Children.Add(mapHeader);

			// Environment section
			var environmentFrame = new Grid
			{
				Padding = 1,
				BackgroundColor = Color.Gray
			};
			Grid.SetRow(environmentFrame, 5);

			var environmentGrid = new Grid
			{
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor"),
				Padding = 10,
				ColumnSpacing = 10,
				RowSpacing = 10
			};
			environmentGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
			environmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			environmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			environmentGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
			environmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
			environmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });

			var prodStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			Grid.SetRow(prodStack, 1);
			Grid.SetColumn(prodStack, 0);
			SwtProd = new Switch();
			SwtProd.SetBinding(Switch.IsToggledProperty, new Binding("IsProductionEnvironment", BindingMode.OneWay));
			SwtProd.Toggled += Environment_OnToggled;
			prodStack.Children.Add(SwtProd);
			prodStack.Children.Add(new Label
			{
				Text = ResStrings.EnvironmentProd_Ttl,
				VerticalTextAlignment = TextAlignment.Center
			});
			environmentGrid.Children.Add(prodStack);

			var trainingStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			Grid.SetRow(trainingStack, 2);
			Grid.SetColumn(trainingStack, 0);
			SwtTraining = new Switch();
			SwtTraining.SetBinding(Switch.IsToggledProperty, new Binding("IsTrainingEnvironment", BindingMode.OneWay));
			SwtTraining.Toggled += Environment_OnToggled;
			trainingStack.Children.Add(SwtTraining);
			var trainingLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center
			};
			trainingLabel.SetBinding(Label.TextProperty, new Binding("EnvironmentTrainingTtl", BindingMode.OneWay));
			trainingStack.Children.Add(trainingLabel);
			environmentGrid.Children.Add(trainingStack);

			var testingStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			testingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnitUser", BindingMode.OneWay));
			Grid.SetRow(testingStack, 2);
			Grid.SetColumn(testingStack, 1);
			SwtTesting = new Switch();
			SwtTesting.SetBinding(Switch.IsToggledProperty, new Binding("IsTestingEnvironment", BindingMode.OneWay));
			SwtTesting.Toggled += Environment_OnToggled;
			testingStack.Children.Add(SwtTesting);
			testingStack.Children.Add(new Label
			{
				Text = "Testing (ik Staging)",
				VerticalTextAlignment = TextAlignment.Center
			});
			environmentGrid.Children.Add(testingStack);

			environmentFrame.Children.Add(environmentGrid);
			mainGrid.Children.Add(environmentFrame);

			var environmentHeader = CreateSectionHeader("\uF233", ResStrings.Environment_Ttl);
			Grid.SetRow(environmentHeader, 4);
			Grid.SetRowSpan(environmentHeader, 2);
			mainGrid.Children.Add(environmentHeader);

			// Language section
			var languageFrame = new Grid
			{
				Padding = 1,
				BackgroundColor = Color.Gray
			};
			Grid.SetRow(languageFrame, 7);
			LanguagePicker = new Picker
			{
				Title = ResStrings.Language_Picker_Ttl,
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor"),
				Margin = new Thickness(0, 10, 0, 0)
			};
			// The selection is set on each appearance (RefreshSettings); the view model's changes
			// only through UpdateLanguage.
			LanguagePicker.SetBinding(Picker.ItemsSourceProperty, "LangItems");
			LanguagePicker.SelectedIndexChanged += Language_OnSelectedIndexChanged;
			languageFrame.Children.Add(LanguagePicker);
			mainGrid.Children.Add(languageFrame);

			var languageHeader = CreateSectionHeader("\uF1AB", ResStrings.Language_Ttl);
			Grid.SetRow(languageHeader, 6);
			Grid.SetRowSpan(languageHeader, 2);
			mainGrid.Children.Add(languageHeader);

			// Version and copyright footer
			var footer = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(3, 0),
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor")
			};
			Grid.SetRow(footer, 9);

			var versionStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			var appVersionLabel = new Label
			{
				FontSize = 12,
				TextColor = FindStaticResource<Color>("ComplementColor")
			};
			appVersionLabel.SetBinding(Label.TextProperty, "AppVersion");
			versionStack.Children.Add(appVersionLabel);
			var buildVersionLabel = new Label
			{
				FontSize = 12,
				TextColor = FindStaticResource<Color>("ComplementColor")
			};
			buildVersionLabel.SetBinding(Label.TextProperty, "BuildVersion");
			versionStack.Children.Add(buildVersionLabel);
			footer.Children.Add(versionStack);

			var copyrightLabel = new Label
			{
				FontSize = 12,
				TextColor = FindStaticResource<Color>("ComplementColor"),
				HorizontalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.End
			};
			copyrightLabel.SetBinding(Label.TextProperty, "Copyright");
			footer.Children.Add(copyrightLabel);
			mainGrid.Children.Add(footer);

			var rootStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = 10,
				Spacing = 10
			};
			rootStack.Children.Add(mainGrid);

			Content = new ScrollView
			{
				Content = rootStack
			};
		}

		/// <summary>
		/// Snapping to ticks, with the tick interval equal to the step, limits the knob to those
		/// stops: 1000 to 3600 by 100 gives 27 positions.
		/// </summary>
		private SfRangeSlider CreateSlider(double minimum, double maximum, double step)
		{
			return new SfRangeSlider
			{
				TickColor = FindStaticResource<Color>("PageBackgroundColor"),
				KnobColor = FindStaticResource<Color>("ComplementColor"),
				TrackSelectionColor = FindStaticResource<Color>("ComplementColor"),
				TrackColor = FindStaticResource<Color>("SecondaryTextColor"),
				WidthRequest = 200,
				HeightRequest = 50,
				Minimum = minimum,
				Maximum = maximum,
				ShowRange = false,
				SnapsTo = SnapsTo.Ticks,
				StepFrequency = step,
				TickFrequency = step,
				Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal
			};
		}

		private StackLayout CreateSectionHeader(string icon, string title)
		{
			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(3, 0),
				BackgroundColor = FindStaticResource<Color>("PageBackgroundColor")
			};

			var iconLabel = new Label
			{
				Text = icon,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 32,
				TextColor = FindStaticResource<Color>("ComplementColor")
			};
			iconLabel.SetDynamicResource(VisualElement.StyleProperty, "FontIcon");
			header.Children.Add(iconLabel);

			header.Children.Add(new Label
			{
				Text = title,
				TextColor = FindStaticResource<Color>("ComplementColor"),
				FontSize = 18,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold
			});

			return header;
		}

		private T FindStaticResource<T>(string key)
		{
			// Page resources are checked before application resources, and a missing key or a
			// value of another type makes the lookup throw.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (T)value;

			return (T)Application.Current.Resources[key];
		}
	}
}
