/*
 * Adds geolocated axes, fetched through the view model, to a unit picker and passes the chosen
 * axis to the form coordinator. The constructor starts LoadAxisAsync in the background. That
 * method waits on a flag shared by all instances so only one fetch runs at a time, then merges new
 * axes into the items and stores them in _geolocatedAxis. ExternalItemSelected looks picked ids up
 * in that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.WebApi;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class UnitAxisPicker : UnitPicker
    {
        /// <summary>
        /// Axes from the last load. ExternalItemSelected uses this list to map a picked item id
        /// back to its Axis. It is cleared on each load.
        /// </summary>
        private List<Axis> _geolocatedAxis = new List<Axis>();
        /// <summary>
        /// Static, so every picker of this type shares it: while one instance is fetching, the
        /// others wait.
        /// </summary>
        private static bool _isLoadingAxis = false;

        public UnitAxisPicker(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel, field)
        {
            TaskHelper.RunSafe(async () => { await LoadAxisAsync(); }, true);
        }

        private async Task LoadAxisAsync()
        {
            ObservableCollection<Axis> geolocatedAxis;
            try
            {
                // Polls once per second until no other picker is loading.
                while (_isLoadingAxis)
                {
                    await Task.Delay(1000);
                }

                _isLoadingAxis = true;
                geolocatedAxis = await ViewModel.GetGeolocatedAxisAsync();
            }
            finally
            {
                // Reset in finally so a failed fetch does not leave later pickers waiting.
                _isLoadingAxis = false;
            }

            _geolocatedAxis.Clear();
            if (geolocatedAxis == null || Source == null)
                return;

            _geolocatedAxis.AddRange(geolocatedAxis);

            // Axes go after the leading entries: one, or two when free text is enabled. For
            // example, with free text on, the axes land at index 2, then 3, 4 and so on.
            var insertIndex = Source.FormFieldDefinition.LstIsFreeTextEnabled ? 2 : 1;
            var items = ItemsSource.Cast<ListItemModel>().ToList();
            foreach (var axis in geolocatedAxis)
            {
                var name = axis.Nummer + " - " + axis.Name;
                // An axis whose Id is already an item is skipped and does not advance insertIndex.
                if (items.Any(i => i.Id == axis.Id))
                    continue;

                items.Insert(insertIndex, new ListItemModel
                {
                    Id = axis.Id,
                    NameEn = name,
                    NameDe = name,
                    NameFr = name,
                    NameIt = name,
                    IsExternalItem = true
                });
                insertIndex++;
            }

            // OrderBy is stable, so items with equal Order keep the sequence built above.
            SetItemsSource(items.OrderBy(l => l.Order).ToList());
        }

        public override void ExternalItemSelected(Guid? itemId)
        {
            base.ExternalItemSelected(itemId);

            // Null when the id is not among the loaded axes, for instance before loading has
            // finished. The coordinator is still called.
            var axis = (Axis)_geolocatedAxis.FirstOrDefault(a => a.Id == itemId);
            SingletonBase<FormFieldsCoordinator>.Instance.GeolocatedAxisSelected(Source, axis);
        }

    }
}
