/*
 * Shows one photo or signature image from a form in a Syncfusion image editor and, when editing is
 * allowed, lets the user draw on it, add a comment, delete it or copy it to the device gallery.
 * One constructor opens a history image with the editor toolbar and comment panel hidden and no
 * save handlers. The other wraps a live list item value and hooks ImageSaving so an edited image
 * goes to the view model's ReplacePhoto instead of being written by the editor. Changing the
 * comment writes through to the item value and flags the form source as changed. Leaving through
 * Close_Modal or OnDisappearing saves any pending edit, while deletion tears the editor down first
 * so nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools.Files;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoViewerPage : SelvedexBasePage
    {
        public FormViewModel ViewModel { get; private set; }
        
        readonly ListItemValueModel _photoItemValue;
        string _photoFilePath;
        FileImageSource _imgSource;
        ToolbarItem _moreToolbarItem;
        private string _comment;
        /// <summary>
        /// Every set stamps the item and its field with a new change date and marks the form source
        /// as changed, even when the text is unchanged.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                _photoItemValue.Comment = value;
                _photoItemValue.ChangeDateOffset = Unit.Common.Tools.DateTimeOffsetExtension.TruncateMicroseconds(DateTimeOffset.Now);
                _photoItemValue.Field.ChangeDateOffset = Unit.Common.Tools.DateTimeOffsetExtension.TruncateMicroseconds(DateTimeOffset.Now);
                ViewModel.Source.HasChanged = true;
            }
        }
        
        /// <summary>
        /// The path comes from the form definition id, the given field definition id and the
        /// history entry's ValueStr; no More menu or save handlers are attached.
        /// </summary>
        public PhotoViewerPage(ListItemValueHistoryModel historyImage, FormViewModel viewModel, Guid formFieldDefinitionId)
        {
            InitializeComponent();

            ViewModel = viewModel;

            // En lecture seule
            _photoItemValue = null;

            BindingContext = this;

            _photoFilePath = ViewModel.GetMediaFilePath(ViewModel.Source.FormDefinitionId, formFieldDefinitionId, historyImage.ValueStr);
            _imgSource = new FileImageSource { File = _photoFilePath };

            ImgEditor.Source = _imgSource;
            ImgEditor.ToolbarSettings.IsVisible = false;

            CommentStk.IsVisible = false;
        }
        
        public PhotoViewerPage(ListItemValueModel photoItemValue, FormViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            _photoItemValue = photoItemValue;
            _comment = _photoItemValue?.Comment;

            BindingContext = this;

            // With a null item the page stays open with an empty editor, no save hooks and no More
            // menu.
            if (photoItemValue == null) return;

            _photoFilePath = ViewModel.GetMediaItemFilePath(photoItemValue);
            _imgSource = new FileImageSource { File = _photoFilePath };

            ImgEditor.Source = _imgSource;
            // Hiding the editor's own save button means saving happens only from Close_Modal or
            // OnDisappearing.
            ImgEditor.SetToolbarItemVisibility("save", false);

            ImgEditor.ImageSaving += OnImageSaving;
            ImgEditor.ImageSaved += OnImageSaved;

            // The editing toolbar and the More menu need both the form and the field to be
            // writable, but the comment panel is enabled from the field flag alone.
            ImgEditor.ToolbarSettings.IsVisible = !viewModel.IsReadOnly && !_photoItemValue.FormFieldDefinition.IsReadOnly;

            CommentStk.IsVisible = _photoItemValue.HasComment;
            CommentStk.IsEnabled = !_photoItemValue.FormFieldDefinition.IsReadOnly;
            CommentTxt.BackgroundColor = CommentStk.IsEnabled ? Color.White : Color.LightGray;

            if (!viewModel.IsReadOnly && !_photoItemValue.FormFieldDefinition.IsReadOnly)
            {
                _moreToolbarItem = new ToolbarItem
                {
                    Text = ResStrings.More_BtnBar,
                    Command = new Command(MorePhotoClicked),
                    Icon = "toolbarMore.png"
                };
                ToolbarItems.Add(_moreToolbarItem);
            }
        }
        
        async void MorePhotoClicked()
        {
            var items = new List<string>();
            // Add note is offered only while the item has no comment; choosing it only reveals the
            // comment panel.
            if (!_photoItemValue.HasComment) items.Add(ResStrings.AddNote_Btn);
            items.Add(ResStrings.CopyPhotoToGallery_Lbl);
            var response =
                await DisplayActionSheet(ResStrings.PhotoDialog_Ttl, ResStrings.Cancel_Btn, ResStrings.Delete_Btn, items.ToArray());
            // Any other answer, such as a dismissed sheet, matches none of the branches below and
            // does nothing.
            if (response == ResStrings.Cancel_Btn) return;
            if (response == ResStrings.Delete_Btn)
            {
                // Deletion waits for confirmation, and DeleteMediaItem gets the answer; field
                // types other than Photo and Signature send no message and delete nothing.
                if (_photoItemValue.FormFieldDefinition.FieldType == FormFieldType.Photo)
                    Tools.Messages.MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.ConfirmDeletePhoto_Msg,
                        ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn, DeleteMediaItem));
                else if (_photoItemValue.FormFieldDefinition.FieldType == FormFieldType.Signature)
                    Tools.Messages.MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.ConfirmDeleteSignature_Msg,
                        ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn, DeleteMediaItem));
                return;
            }

            if (response == ResStrings.AddNote_Btn)
            {
                CommentStk.IsVisible = true;
                return;
            }

            // Sauvegarder la photo vers la galerie
            if (response == ResStrings.CopyPhotoToGallery_Lbl)
            {
                await Tools.Helpers.TaskHelper.RunSafe(async () =>
                {
                    var imageService = LanraVel.Common.Framework.Manager.SingletonBase<Tools.Helpers.IoCHelper>.Instance.GetInstance<IImageService>();
                    var formDefinitionModel = _photoItemValue.Field.SelvedexObject;

                    var ext = Path.GetExtension(_photoItemValue.ValueStr);
                    // Order is zero-based, so Number 12, Name Site, Order 0 and extension .jpg
                    // give 12_Site_num1.jpg before EnsureFileNameFormat runs.
                    string photoFileName =
                        FileHelper.EnsureFileNameFormat(string.Format("{0}_{1}_num{2}{3}",
                            formDefinitionModel.Number, formDefinitionModel.Name, (_photoItemValue.Order + 1), ext));

                    await imageService.CopyPhotoToGalleryAsync(_photoFilePath, "Selvedex", photoFileName);
                    await Tools.Helpers.HudHelper.Instance.Toast(ResStrings.OperationSuccessfull_Toast);
                }, true);
            }
        }

        async void DeleteMediaItem(bool confirmDelete)
        {
            // A null editor means the item was already deleted, which stops a second confirmation
            // from deleting twice.
            if (!confirmDelete || ImgEditor == null) return;
            if (ImgEditor.IsImageEdited)
                ImgEditor.Reset();
            ImgEditor.Source = null;
            _imgSource = null;
            // The editor is reset and cleared before the page is popped, so OnDisappearing finds
            // it null and does not save edits to an image being deleted; the item is removed only
            // after the page has gone.
            ImgEditor = null;
            UpdateChildrenLayout();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            await Navigation.PopAsync();
            await ViewModel.DeleteMediaItemAsync(_photoItemValue);
        }
        
        async void OnImageSaving(object sender, ImageSavingEventArgs args)
        {
            // With no stream the save is not cancelled, so the editor goes on with its own save.
            if (args.Stream == null) return;
            // Cancelling stops the editor writing its own file; the edited stream replaces the
            // photo through the view model.
            args.Cancel = true;
            await ViewModel.ReplacePhoto(_photoItemValue, args.Stream);
            // The handler removes itself after one replacement, so a later Save, for example from
            // OnDisappearing after Close_Modal, does not call ReplacePhoto again.
            if (ImgEditor != null)
                ImgEditor.ImageSaving -= OnImageSaving;
            
        }

        void OnImageSaved(object sender, ImageSavedEventArgs args)
        {
            var location = args.Location;
        }

        async void Close_Modal(object sender, EventArgs e)
        {
            try
            {
                if (ImgEditor == null) return;
                // An unedited image needs no save, so the page just closes.
                if (!ImgEditor.IsImageEdited)
                {
                    await Navigation.PopAsync();
                    return;
                }
                // If storage write permission is denied, nothing is saved and the page stays open.
                var permission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (permission == PermissionStatus.Granted)
                {
                    ImgEditor.Save();
                    await Navigation.PopAsync();
                }
            }
            catch (Exception exception)
            {
                // The method is async void, so exceptions are reported here and not rethrown.
                SingletonBase<Domain.Manager.AppCenterManager>.Instance.Report(exception);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                if (ImgEditor == null) return;
                // Catches back navigation that skips Close_Modal, so an edited image is still
                // saved when the page goes away.
                if (ImgEditor.IsImageEdited)
                    ImgEditor.Save();
            }
            catch (Exception exception)
            {
                SingletonBase<Domain.Manager.AppCenterManager>.Instance.Report(exception);
            }
        }

    }
}
