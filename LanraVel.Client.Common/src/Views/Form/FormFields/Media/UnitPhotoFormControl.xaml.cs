/*
 * Shows a form's photo field as a camera button above a horizontal strip of thumbnails, with the
 * field's current photos first and its earlier, history photos after them. The camera command asks
 * the view model to take a photo, at normal or high quality, or to pick one from the gallery.
 * RenderMiniatures rebuilds the strip from Source.Values and History into a new StackLayout,
 * places it in the scroll view on the main thread, and then adds or removes comment badges by
 * position. Tapping a thumbnail opens it in a PhotoViewerPage, and the strip is rebuilt whenever
 * the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.DataSource;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using System.IO;

namespace LanraVel.Client.Common.Views.Form.FormFields.Media
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPhotoFormControl : FormFieldControlBase
    {
        /// <summary>
        /// Thumbnail height, derived once in the constructor from the field's height; it stays 0
        /// when the field is null.
        /// </summary>
        private readonly double _photoHeight;
        /// <summary>
        /// AutomationId that RefreshCommentSymbol uses to find an existing comment badge inside a
        /// thumbnail container.
        /// </summary>
        private const string COMMENT_SYMBOL_NAME = "CommentSymbol";
        /// <summary>
        /// History entry for this field under the given parent dynamic field, or null when none
        /// matches; LoadHistoryMiniatures draws nothing while it is null.
        /// </summary>
        SelvedexObjectFieldHistoryModel History { get; set; }
        /// <summary>
        /// Camera command; it is created before InitializeComponent so that it already exists when
        /// the XAML is built.
        /// </summary>
        public Command AddPhoto { get; set; }
        /// <summary>
        /// Strip being filled by the latest render; it stays null until the first full render, and
        /// targeted refreshes are skipped while it is null.
        /// </summary>
        public StackLayout _miniatureStack { get; set; }
        private readonly FormViewModel _viewModel;

        public UnitPhotoFormControl(FormViewModel viewModel, SelvedexObjectFieldModel field, Guid? parentDynamicFieldId = null) : base(viewModel)
        {
            _viewModel = viewModel;
            AddPhoto = new Command(OnAddPhotoExecuted);
            InitializeComponent();
            Source = field;
            BindingContext = Source;
            // With no field, the control stays bare: histories are not loaded, nothing is bound,
            // and _photoHeight stays 0.
            if (Source == null)
            {
                return;
            }
            LoadHistories(parentDynamicFieldId);
            BindToViewModel();

            if (!string.IsNullOrEmpty(Source.FormFieldDefinition.GetName(viewModel.CodeLanguage)))
            {
                Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            }

            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            // Sizes follow the field height, 50 by default: the circle is 50, the symbol
            // (int)(50*0.6)=30, and the minimum width 80.
            int height = Source.FormFieldDefinition.ExtraParameter.GetHeight() ?? 50;
            IconCamera.CircleSize = height;
            IconCamera.SymbolSize = (int)(height * 0.6);
            IconStackLayout.MinimumWidthRequest = height * 1.6;

            // On calcul la taille "optimale" des miniatures
            _photoHeight = (int)(height * 2.81);

            ScrollMiniatures.HeightRequest = (int)_photoHeight;
        }

        private void LoadHistories(Guid? parentDynamicFieldId = null)
        {
            // Matches on both the parent field id and the definition id, so a null parent id
            // selects the history of a top-level field only; if several entries match, the first
            // one wins.
            History = ViewModel.Source.History.FirstOrDefault(h =>
                h.ParentFieldId == parentDynamicFieldId &&
                h.FieldDefinitionId == Source.FormFieldDefinitionId);
        }

        async void OnAddPhotoExecuted(object sender)
        {
            // OnIsEnabledChanged also hides the camera icon, but this check still blocks the
            // command when the field is disabled.
            if (!IsEnabled)
            {
                return;
            }

            // On affiche un dialogue pour choisir l'action souhaitee : prendre une photo ou en selectionner depuis la gallerie
            string res = await DialogHelper.DisplayActionSheet(ResStrings.ChooseAction_DialTtl, ResStrings.Cancel_Btn, null,
                ResStrings.TakePhoto_DialBtn, ResStrings.PickFromGallery_DialBtn, ResStrings.TakePhotoHighQuality_DialBtn);

            // The chosen button text is compared with the resource strings, so Cancel, a dismissed
            // sheet or any other result does nothing.
            if (res == ResStrings.TakePhoto_DialBtn)
            {
                await ViewModel.TakePhotoAsync(Source, false);
                return;
            }

            if (res == ResStrings.TakePhotoHighQuality_DialBtn)
            {
                await ViewModel.TakePhotoAsync(Source, true);
                return;
            }

            if (res == ResStrings.PickFromGallery_DialBtn)
            {
                await ViewModel.PickPhotoAsync(Source);
            }

        }
        private async void MiniatureRemoved(Guid formFieldDefId)
        {
            // Removals for other fields are ignored, since each field has its own control.
            if (Source.FormFieldDefinitionId != formFieldDefId)
            {
                return;
            }

            // Guid.Empty rebuilds the whole strip, as the removed value is no longer in Source.Values.
            await RenderMiniatures(Guid.Empty);
        }

        /// <summary>
        /// The ids only decide whether a render happens: when an id is given and still exists, the
        /// whole strip is still rebuilt; when the id is unknown, or nothing has been rendered yet,
        /// the call returns without changes.
        /// </summary>
        public async Task RenderMiniatures(Guid? itemIdToRefresh = null, Guid? historyItemIdToRefresh = null)
        {
            if (Source == null)
            {
                return;
            }

            // Guid.Empty, sent when a value is removed, rebuilds everything, as in UnitSignatureFormControl.
            if (itemIdToRefresh == Guid.Empty)
            {
                itemIdToRefresh = null;
            }

            if (itemIdToRefresh != null || historyItemIdToRefresh != null)
            {
                if (_miniatureStack == null)
                {
                    return;
                }
            }

            if (itemIdToRefresh != null)
            {
                // A value that has gone from Source.Values cancels the refresh instead of
                // rebuilding.
                ListItemValueModel item = Source.Values.SingleOrDefault(v => v.Id == itemIdToRefresh);

                if (item == null)
                {
                    return;
                }
            }

            if (historyItemIdToRefresh != null)
            {
                ListItemValueHistoryModel historyItemValue = History.Values.SingleOrDefault(v => v.Id == historyItemIdToRefresh.Value);

                if (historyItemValue == null)
                {
                    return;
                }
            }

            // A new stack is built and swapped in afterwards; current thumbnails must be added
            // before history ones so that child i matches value i in RefreshCommentSymbol.
            _miniatureStack = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = 0, Spacing = 5 };

            LoadMiniatures();

            LoadHistoryMiniatures();

            await SetScrollContent();

            RefreshCommentSymbol();
        }

        private async Task SetScrollContent()
        {
            // Visual children are changed only on the UI thread; an empty strip hides the scroll
            // view instead of showing an empty area.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (_miniatureStack.Children.Count == 0)
                {
                    ScrollMiniatures.IsVisible = false;
                    return;
                }

                ScrollMiniatures.IsVisible = true;
                ScrollMiniatures.Content = _miniatureStack;
            });
        }

        private void LoadMiniatures()
        {
            // Sorting by Order gives the same index order that RefreshCommentSymbol rebuilds
            // later.
            foreach (ListItemValueModel item in Source.Values.OrderBy(v => v.Order).ToList())
            {
                Grid miniatureContainer = new Grid();

                string photoPath = string.Empty;

                if (!string.IsNullOrEmpty(item.ValueStr))
                {
                    // Values with no ValueStr keep an empty path and so show the placeholder.
                    photoPath = ViewModel.GetMiniatureFilePath(item);
                }

                TapGestureRecognizer tap = new TapGestureRecognizer
                {
                    Command =
                        new Command(async () =>
                            await OpenPhoto(item, $"{Lbl.Text} ({item.Order + 1}/{Source.Values.Count})"))
                };

                // A missing file still gets a tappable placeholder, so the value can still be
                // opened.
                if (!string.IsNullOrEmpty(photoPath) && File.Exists(photoPath))
                {
                    Image miniature = new Image { Source = photoPath, Aspect = Aspect.AspectFit, HeightRequest = _photoHeight };

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the width is set to the height as well, giving a square box;
                        // AspectFit keeps the image's proportions inside it.
                        miniature.WidthRequest = _photoHeight;
                    }

                    miniature.GestureRecognizers.Add(tap);

                    miniatureContainer.Children.Add(miniature);
                }
                else
                {
                    Label notFound = new Label
                    {
                        FontFamily = "FAR",
                        Text = "\uF317",
                        FontSize = 64,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // The placeholder shares the same tap command as a real thumbnail.
                    notFound.GestureRecognizers.Add(tap);

                    miniatureContainer.Children.Add(notFound);
                }

                _miniatureStack.Children.Add(miniatureContainer);
            }
        }

        private void LoadHistoryMiniatures()
        {
            if (History == null)
            {
                return;
            }

            // History photos keep their stored order, are placed after all current photos, and
            // never get comment badges.
            foreach (ListItemValueHistoryModel histoImage in History.Values)
            {
                Grid miniatureContainer = new Grid();

                string photoPath = string.Empty;

                if (!string.IsNullOrEmpty(histoImage?.ValueStr))
                {
                    // The path of a history file is built from the form, field definition and
                    // stored value instead of from a value model.
                    photoPath = ViewModel.GetMiniatureFilePath(_viewModel.Source.FormDefinitionId, Source.FormFieldDefinitionId, histoImage.ValueStr);
                }

                TapGestureRecognizer tap = new TapGestureRecognizer
                {
                    Command =
                        new Command(async () =>
                            await OpenHistoryPhoto(histoImage))
                };

                if (!string.IsNullOrEmpty(photoPath) && File.Exists(photoPath))
                {
                    Image miniature = new Image { Source = photoPath, Aspect = Aspect.AspectFit, HeightRequest = _photoHeight };

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        miniature.WidthRequest = _photoHeight;
                    }

                    miniature.GestureRecognizers.Add(tap);

                    miniatureContainer.Children.Add(miniature);
                }
                else
                {
                    Label notFound = new Label
                    {
                        FontFamily = "FAR",
                        Text = "\uF317",
                        FontSize = 64,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    notFound.GestureRecognizers.Add(tap);

                    miniatureContainer.Children.Add(notFound);
                }

                // Label styled by the app-level "HistoryLabelPhotoStyle" resource; it has the tap
                // too, so taps on it also open the photo.
                var labelPhoto = new Label
                {
                    Style = (Style)Application.Current.Resources["HistoryLabelPhotoStyle"]
                };

                labelPhoto.GestureRecognizers.Add(tap);
                miniatureContainer.Children.Add(labelPhoto);

                // Reduced opacity sets history photos apart from current ones.
                miniatureContainer.Opacity = 0.75;

                _miniatureStack.Children.Add(miniatureContainer);
            }
        }

        private void RefreshCommentSymbol()
        {
            if (Source == null)
            {
                return;
            }

            // Values are ordered as in LoadMiniatures, so index i names the container that shows
            // the same value.
            List<ListItemValueModel> values = Source.Values.OrderBy(v => v.Order).ToList();

            for (int i = 0; i < values.Count; i++)
            {
                try
                {
                    ListItemValueModel itemValue = values[i];

                    // Stops when the strip has fewer containers than values.
                    if (i >= _miniatureStack.Children.Count)
                    {
                        break;
                    }

                    Grid miniatureContainer = _miniatureStack.Children.ElementAt(i) as Grid;

                    // Only direct children of the container are searched for the badge.
                    Element commentSymbol = miniatureContainer.Children.FirstOrDefault(o => o.AutomationId == COMMENT_SYMBOL_NAME);

                    // A badge is added when the value has a comment and no badge is found; a badge
                    // that is found is removed when the comment is gone.
                    if (itemValue.HasComment && commentSymbol == null)
                    {
                        commentSymbol = new CircleButton
                        {
                            Color = Color.White,
                            CircleBackgroundColor = SelvedexColors.AccentColor,
                            AutomationId = COMMENT_SYMBOL_NAME + itemValue.FormFieldDefinition.DefaultOrder,
                            Margin = new Thickness(5),
                            Type = CircleButton.ButtonType.More,
                            CircleSize = 32,
                            SymbolSize = 16,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.End,
                            Command = new Command(() => OnOpenComment(itemValue))
                        };

                        miniatureContainer.Children.Add((View)commentSymbol);
                    }
                    else if (!itemValue.HasComment && commentSymbol != null)
                    {
                        miniatureContainer.Children.Remove((View)commentSymbol);
                    }
                }
                catch (Exception e)
                {
                    // A failure is reported and the loop moves on, so one bad container doesn't
                    // leave the rest without badges.
                    SingletonBase<AppCenterManager>.Instance.Report(e, callerMethod: nameof(RefreshCommentSymbol));
                }
            }
        }

        private async void OnOpenComment(ListItemValueModel item)
        {
            // The comment text is only shown here; this alert cannot edit it.
            await DialogHelper.DisplayAlert(ResStrings.PhotoNote_Ttl, item.Comment, ResStrings.Close_Btn);
        }

        private async Task OpenPhoto(ListItemValueModel photoItemValue, string title)
        {
            // Opening runs through TaskHelper.ReentryBlocker under its own key, separate from
            // history photos, and not directly from the tap.
            await TaskHelper.ReentryBlocker("openPhoto", async () =>
            {
                PhotoViewerPage photoPage = new PhotoViewerPage(photoItemValue, ViewModel);

                await Navigation.PushAsync(photoPage);
            });
        }

        private async Task OpenHistoryPhoto(ListItemValueHistoryModel photoHistory)
        {
            await TaskHelper.ReentryBlocker("openHistoryPhoto", async () =>
            {
                // History photos are opened with the history's field definition id, since there is
                // no value model to give it.
                PhotoViewerPage photoPage = new PhotoViewerPage(photoHistory, ViewModel, History.FieldDefinitionId);

                await Navigation.PushAsync(photoPage);
            });
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            // The camera icon is shown only while the field is enabled.
            IconCamera.IsVisible = value;

            base.OnIsEnabledChanged(value);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance runs a full rebuild with no ids, so photos added or removed while
            // the page was hidden are shown.
            await RenderMiniatures();
        }
    }
}
