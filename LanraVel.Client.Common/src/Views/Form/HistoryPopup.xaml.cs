using LanraVel.Common.Model.FormData;
using LanraVel.Client.Common.ViewModels;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
    /// <summary>
    /// Use to set page for history information
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPopup : SfPopupLayout
    {
        /// <summary>
        /// Construct new instance
        /// </summary>
        /// <param name="source">Object whose history is shown</param>
        public HistoryPopup(SelvedexObjectModel source)
        {
            InitializeComponent();
            // The view model is built once with the fields already set, and its properties raise
            // no change notice, so the labels show these values as they were when the popup was
            // made.
            this.BindingContext = new HistoryPopupViewModel(source);
        }
    }

    /// <summary>
    /// Use by HistoryPopup
    /// </summary>
    /// <seealso cref="ViewModels.BaseViewModel" />
    public class HistoryPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        public string CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the change date.
        /// </summary>
        /// <value>
        /// The change date.
        /// </value>
        public string ChangeDate { get; set; }

        /// <summary>
        /// Gets or sets the mailing date.
        /// </summary>
        /// <value>
        /// The mailing date.
        /// </value>
        public string MailingDate { get; set; }

        /// <summary>
        /// Gets or sets the form version.
        /// </summary>
        /// <value>
        /// The form version.
        /// </value>
        public string FormVersion { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether the mailing date is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the mailing date is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsMailingDateVisible { get; set; }

        /// <summary>
        /// Construct new instance
        /// </summary>
        public HistoryPopupViewModel(SelvedexObjectModel source)
        {
            // LocalDateTime turns the stored offset into the device's time zone, so both dates
            // show local time in the culture's short form, as "date - time".
            CreateDate = source.CreateDateOffset.LocalDateTime.ToShortDateString() + " - " + source.CreateDateOffset.LocalDateTime.ToShortTimeString();
            ChangeDate = source.ChangeDateOffset.LocalDateTime.ToShortDateString() + " - " + source.ChangeDateOffset.LocalDateTime.ToShortTimeString();


            // LastMailingDate is null when the record was never mailed; the flag hides both
            // mailing labels, and MailingDate then stays null.
            IsMailingDateVisible = source.LastMailingDate.HasValue;

            if (IsMailingDateVisible)
            {
                var mailingDate = source.LastMailingDate.Value.LocalDateTime;
                MailingDate = mailingDate.ToShortDateString() + " - " + mailingDate.ToShortTimeString();
            }


            // Shows the version of the form definition the record was filled in on, with that
            // definition's own change date, e.g. "v3 (date - time)".
            var changedFormDate = source.FormDefinition.ChangeDateOffset.LocalDateTime;
            this.FormVersion = string.Format("v{0} ({1} - {2})", source.FormDefinition.Version, changedFormDate.ToShortDateString(), changedFormDate.ToShortTimeString());
        }

    }
}
