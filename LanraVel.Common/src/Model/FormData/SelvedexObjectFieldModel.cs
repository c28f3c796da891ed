/*
 * Holds the value of one field on a form object and chooses which typed slot counts as that value
 * based on the field definition's type: string, decimal, date offset, bool, WKT, reference point,
 * or list entries. FormFieldDefinition must be set before GetValue, SetDefaultValue,
 * SetValueFromField or Merge run, because each of them switches on its FieldType. The Values
 * collection is shared state: AddNewValue and MarkAsDeleted keep the entries' Order numbering, and
 * the handler wired in the constructor records every removed entry in the owning object's
 * ClientDeletedFields while TrackChanges is on. Merge takes in a server version by comparing
 * change dates, and it respects entries the client deleted. CheckDeletedValues then drops entries
 * that the server deleted.
 */
using Newtonsoft.Json;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Unit.Common.Tools;

namespace LanraVel.Common.Model.FormData
{
    /// <summary>
    /// Änderungen hier müssen ebenfalls in der SelvedexObjectFieldEntity Entity berücksichtigt werden
    /// </summary>
    public class SelvedexObjectFieldModel : NotifyPropertyChangedBaseModel
    {
        /// <summary>
        /// Back-reference to the owning object; it is assigned through the SelvedexObject property
        /// so that SelvedexObjectId is copied along with it.
        /// </summary>
        private SelvedexObjectModel _selvedexObject;
        /// <summary>
        /// Starts as true, so a new field is visible until something sets it otherwise.
        /// </summary>
        private bool _isVisible = true;

        /// <summary>
        /// Typed value slots; only the one that GetValue selects for the field type is meaningful
        /// as the field's value.
        /// </summary>
        private BezugspunktModel _bezugspunkt;
        private string _valueStr;
        private decimal? _valueNum;
        private DateTimeOffset? _valueDtOffset;
        private bool? _valueBl;
        private string _valueWkt;
        private string _valueExternalCode;
        private string _valueExternalKey;

        private string _comment;
        private string _errorMessage;

        /// <summary>
        /// Excluded from both serializers; the Values CollectionChanged handler reads it to decide
        /// whether to raise a Values property notification.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; } // Integrity: READONLY nach Constructor, nur zum beschreiben markiert
        /// <summary>
        /// Serialized while FormFieldDefinition is not, so after deserialization only this id
        /// identifies the definition; ToString prints "NotLoaded" when the object is absent.
        /// </summary>
        public Guid FormFieldDefinitionId { get; set; }
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public FormFieldDefinitionModel FormFieldDefinition { get; set; } // INFO: darf nur von FormFieldDefinitionModel.FormFieldDefinitionRequestModel-Property gesetzt werden wegen Referenzbeziehungen // Integrity: READONLY Setter nur direkt nach Constructor, nur zum beschreiben markiert

        /// <summary>
        /// Wird meist kurz nach der Objektanlage zum Handlersystem des neu angelegten Objekts gesetzt, danach IMMER READONLY (FormulaGenerator verwendet dies als Bezug)
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Guid SelvedexObjectId { get; private set; }
        /// <summary>
        /// The setter copies Id only for a non-null object; assigning null keeps the previously
        /// stored SelvedexObjectId.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public SelvedexObjectModel SelvedexObject
        {
            get => _selvedexObject;
            set // readonly: nur zum setzen
            {
                _selvedexObject = value;
                if (value != null)
                    SelvedexObjectId = value.Id; // Permanente Referenz hier einsetzen (ID wird erst beim SaveChanges in CTX gesetzt)
            }
        } // wird beim erstellen mitgesetzt

        /// <summary>
        /// Liste der Felder die dieses Feld referenzieren damit Werte eines anderen Feldes als Variable in einer Formel benutzen
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public List<SelvedexObjectFieldModel> FormulaArgumentOf { get; private set; } = new();
        /// <summary>
        /// Liste der Felder die dieses Feld referenzieren um die Sichtbarkeit zu bestimmen
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public List<SelvedexObjectFieldModel> VisibilityFormulaArgumentOf { get; private set; } = new();

        /// <summary>
        /// Counted by HasValue and HasChanged, and merged in place by Merge rather than replaced
        /// when both sides have one.
        /// </summary>
        public BezugspunktModel Bezugspunkt
        {
            get => _bezugspunkt;
            set => Set(ref _bezugspunkt, value);
        }
        /// <summary>
        /// Each value setter goes through the base Set helper; Merge and CheckDeletedValues make
        /// their assignments inside a PropertyChangedLocker scope.
        /// </summary>
        public string ValueStr
        {
            get => _valueStr;
            set => Set(ref _valueStr, value);
        }
        public decimal? ValueNum
        {
            get => _valueNum;
            set => Set(ref _valueNum, value);
        }
        public DateTimeOffset? ValueDtOffset
        {
            get => _valueDtOffset;
            set => Set(ref _valueDtOffset, value);
        }
        public bool? ValueBl
        {
            get => _valueBl;
            set => Set(ref _valueBl, value);
        }
        /// <summary>
        /// HasValue tests this slot only against null, so an empty WKT string counts as a value,
        /// unlike an empty ValueStr.
        /// </summary>
        public string ValueWkt
        {
            get => _valueWkt;
            set => Set(ref _valueWkt, value);
        }
        public string ValueExternalCode
        {
            get => _valueExternalCode;
            set => Set(ref _valueExternalCode, value);
        }
        public string ValueExternalKey
        {
            get => _valueExternalKey;
            set => Set(ref _valueExternalKey, value);
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike the value slots.
        /// </summary>
        public SelvedexObjectFieldHistoryModel History { get; set; }
        public string Comment
        {
            get => _comment;
            set => Set(ref _comment, value);
        }

        /// <summary>
        /// Derived from the definition's DefaultOrder; null while the definition is not loaded.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string Order
        {
            get
            {
                return FormFieldDefinition?.DefaultOrder;
            }
        }

        /// <summary>
        /// Last server change stamp; Merge compares it to skip an identical server state and adopts
        /// the incoming one before deciding whether local values win.
        /// </summary>
        public DateTimeOffset? ServerChangeDateOffset { get; set; }

        /// <summary>
        /// List entries for list-like field types; AddNewValue assigns their Order from the current
        /// count, and the constructor's handler watches this collection for removals.
        /// </summary>
        public SelvedexObservableCollection<ListItemValueModel> Values { get; set; } = new SelvedexObservableCollection<ListItemValueModel>();

        /// <summary>
        /// Stored through Set like the value slots.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        /// <summary>
        /// TRUE wenn irgendeiner der FelderValues belegt ist, FALSE wenn ALLE FelderValues leer
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Example: ValueStr "" with every other slot null and no entries gives false,
                // while ValueBl = false gives true because only the nullable's presence is tested;
                // Comment and the external code/key are not considered.
                if (string.IsNullOrEmpty(ValueStr) && !ValueNum.HasValue && !ValueDtOffset.HasValue && !ValueBl.HasValue && ValueWkt == null && Bezugspunkt == null && !(Values.Count > 0))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Excluded from serialization; stored through Set like the value slots.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(ref _errorMessage, value); }
        }

        /// <summary>
        /// The handler attached here is the only place where list-entry removals are recorded for
        /// the owning object; the field-definition constructor chains to this one so the handler is
        /// always attached.
        /// </summary>
        public SelvedexObjectFieldModel()
        {
            Values.CollectionChanged += (s, e) =>
             {
                 // The Values notification is passed the current TrackChanges value as its
                 // trackChanges argument.
                 if (EnablePropertyChanged)
                 {
                     NotifyPropertyChanged(TrackChanges, nameof(Values));
                 }

                 // Without tracking, removals are not recorded as client deletions.
                 if (!TrackChanges)
                     return;
                 var removedItems = e.OldItems;
                 // Reset events carry no OldItems, so the removed entries are read from the
                 // NotifyCollectionResetEventArgs; the cast relies on resets of this collection
                 // arriving in that type.
                 if (e.Action == NotifyCollectionChangedAction.Reset)
                 {
                     removedItems = ((NotifyCollectionResetEventArgs)e).RemovedItems; // Die gelöschten Items sind hier schon drinnen!
                 }
                 // Add and move events have no OldItems, so nothing is recorded for them.
                 if (removedItems == null)
                     return;

                 foreach (ListItemValueModel item in removedItems)
                 {
                     // Every removed list entry is recorded in the owning object's client-deleted
                     // set, without duplicates, so a later Merge does not bring it back from the
                     // server. This requires SelvedexObject to be attached whenever TrackChanges is
                     // on.
                     if (!SelvedexObject.ClientDeletedFields.Contains(item.Id))
                         SelvedexObject.ClientDeletedFields.Add(item.Id);
                 }
             };
        }

        /// <summary>
        /// formFieldDef must be non-null because its Id is read directly; AttachTo then links the
        /// owner and copies its Id.
        /// </summary>
        public SelvedexObjectFieldModel(FormFieldDefinitionModel formFieldDef, SelvedexObjectModel attachedObject) : this()
        {
            FormFieldDefinition = formFieldDef;
            FormFieldDefinitionId = formFieldDef.Id;

            AttachTo(attachedObject);
        }

        /// <summary>
        /// Sets the back-reference and appends with Order equal to the current count, e.g. with
        /// entries ordered 0 and 1 the new one gets 2, so sequential adds keep Order contiguous
        /// from 0.
        /// </summary>
        public ListItemValueModel AddNewValue(ListItemValueModel newListItemValue)
        {
            newListItemValue.Field = this;
            newListItemValue.Order = Values.Count;
            Values.Add(newListItemValue);

            return newListItemValue;
        }

        /// <summary>
        /// Setzt den DeletedState des gegebenen ListItemValues auf Delete
        /// </summary>
        public void MarkAsDeleted(ListItemValueModel listItemValue, bool notifyChanges = true)
        {
            // A null argument is ignored without touching Values or the change date.
            if (listItemValue == null)
                return;

            // Reference equality is tried first; an id match covers a copy of the same entry
            // coming from elsewhere.
            var localListItemValue = Values.FirstOrDefault(v => v == listItemValue);
            if (localListItemValue == null) // Vergleich per ID wenn Referenzen nicht passen
                localListItemValue = Values.FirstOrDefault(v => v.Id == listItemValue.Id);

            // FirstOrDefault (wenn das listItemValue NICHT das selbe Referenzobjekt ist kommt es zur InvalidOperationException
            Values.Remove(localListItemValue);

            // An entry not found in Values leaves the orders and change dates untouched.
            if (localListItemValue == null)
                return;

            // Order neu vergeben
            int order = -1;
            // Renumbers from 0 after a removal, e.g. orders 0,1,2,3 with 1 removed become 0,1,2,
            // and only the two entries whose Order changed get a new ChangeDateOffset.
            foreach (ListItemValueModel lstItemValue in Values)
            {
                order++;
                if (lstItemValue.Order != order)
                {
                    lstItemValue.Order = order;
                    lstItemValue.ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
                }
            }

            // Bumping the field's own change date lets Merge keep this local state against an
            // older server version.
            ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
            // Passing false lets a caller do several removals and raise a single notification
            // itself.
            if (notifyChanges)
                NotifyPropertyChanged(nameof(Values));
        }

        /// <summary>
        /// Goes through the SelvedexObject setter, so a non-null object also supplies
        /// SelvedexObjectId.
        /// </summary>
        public void AttachTo(SelvedexObjectModel selvedexObject)
        {
            SelvedexObject = selvedexObject;
        }

        public object GetValue()
        {
            // Returns the slot that matches the type: a string, decimal, date offset or bool, the
            // whole Values collection, its first entry (null when empty) for nested types, the
            // owner's ParentId, or the definition's formula text.
            switch (FormFieldDefinition.FieldType)
            {
                case FormFieldType.TextField:
                case FormFieldType.Photo:
                case FormFieldType.Voice:
                case FormFieldType.Coordinates:
                case FormFieldType.MapFile:
                case FormFieldType.Hyperlink:
                case FormFieldType.Axis:
                case FormFieldType.Label:
                case FormFieldType.Signature:
                    return ValueStr;

                case FormFieldType.MapWkt:
                    return ValueWkt;

                case FormFieldType.Numeric:
                case FormFieldType.LabelNumeric:
                    return ValueNum;

                case FormFieldType.Date:
                case FormFieldType.Time:
                    return ValueDtOffset;

                case FormFieldType.List:
                case FormFieldType.SegmentedControl:
                case FormFieldType.UserGroup:
                case FormFieldType.ComboBox:
                case FormFieldType.PdfViewer:
                case FormFieldType.TreeView:
                case FormFieldType.SubForm:
                    return Values;

                case FormFieldType.NestedPdfViewer:
                case FormFieldType.NestedForm:
                    return Values.FirstOrDefault();

                case FormFieldType.ParentForm:
                    return SelvedexObject.ParentId;

                case FormFieldType.RadioButton:
                case FormFieldType.CheckBox:
                case FormFieldType.ExpanderControl:
                    return ValueBl;

                case FormFieldType.Bezugspunkt:
                    return Bezugspunkt;

                case FormFieldType.Formula:
                    return FormFieldDefinition?.FormulaDefinition ?? "Formula"; // Fixer Fallback-String da Formular-Objekte von den Formelfeldern nicht verwendet werden

                // Any type not listed yields null, which SetValueFromField treats as a request to
                // clear every slot.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Setzt Default-Wert wenn einer in FormDefinition definitert wurde (Remote oder lokal). Muss immer
        /// nach dem Add in die SelvedexObject-Collection aufgerufen werden da die Referenzen zwischen SelvedexObject und Felder zuweisen benötigt wird
        /// </summary>
        public void SetDefaultValue()
        {
            // Requires FormFieldDefinition to be set; the Bezugspunkt case also uses this field's
            // Id, and list cases go through AddNewValue.
            FormFieldDefinitionModel fieldDef = FormFieldDefinition;

            switch (fieldDef.FieldType)
            {
                case FormFieldType.TextField:
                case FormFieldType.Label:
                    // Only non-empty defaults are applied, so a missing default leaves the current
                    // value as it is.
                    if (!string.IsNullOrEmpty(fieldDef.TextDefaultValue))
                        ValueStr = fieldDef.TextDefaultValue;
                    break;

                case FormFieldType.Numeric:
                    if (!string.IsNullOrEmpty(fieldDef.TextDefaultValue))
                        ValueNum = decimal.Parse(fieldDef.TextDefaultValue);
                    break;

                case FormFieldType.List:
                case FormFieldType.SegmentedControl:
                case FormFieldType.UserGroup:
                case FormFieldType.ComboBox:
                case FormFieldType.TreeView:
                    if (fieldDef.LstDefaultItemId.HasValue)
                    {
                        // SingleOrDefault throws when the list holds several items with the
                        // default id; when none matches, no value is added.
                        ListItemModel defaultListItem = fieldDef.List.Items.SingleOrDefault(i => i.Id == fieldDef.LstDefaultItemId.Value);
                        if (defaultListItem != null)
                        {
                            ListItemValueModel newItemValue;
                            // User group fields wrap the item differently from ordinary list
                            // entries.
                            if (fieldDef.FieldType == FormFieldType.UserGroup)
                            {
                                newItemValue = ListItemValueModel.NewUserGroupItemValue(defaultListItem);
                            }
                            else
                            {
                                newItemValue = ListItemValueModel.NewListItemValue(defaultListItem);
                            }
                            AddNewValue(newItemValue);
                        }
                    }
                    else
                    {
                        // Without a default item id, a user group may take its default from
                        // TextDefaultValue as a Guid, wrapped in a ListItemModel that carries only
                        // that Id.
                        if (fieldDef.FieldType == FormFieldType.UserGroup && !string.IsNullOrEmpty(fieldDef.TextDefaultValue) && Guid.TryParse(fieldDef.TextDefaultValue, out Guid userGroupId))
                        {
                            ListItemModel userGroupItem = new ListItemModel
                            {
                                Id = userGroupId
                            };
                            AddNewValue(ListItemValueModel.NewUserGroupItemValue(userGroupItem));
                        }
                    }
                    break;

                case FormFieldType.Bezugspunkt:
                    // The new reference point reuses this field's Id and points back to the field.
                    Bezugspunkt = new BezugspunktModel { Id = Id, Field = this };
                    break;

                case FormFieldType.CheckBox:
                case FormFieldType.RadioButton:
                    // Only a checked default is applied; an unchecked default leaves ValueBl null
                    // rather than false, so HasValue stays false.
                    if (fieldDef.ChkIsChecked)
                        ValueBl = true;
                    break;
            }
        }

        public void SetValueFromField(SelvedexObjectFieldModel fromField, string languageCode = null)
        {
            // The type-selected value of the source decides whether to clear and supplies the
            // string form, while the raw typed slots are read regardless of the source's type.
            object fieldValue = fromField.GetValue();
            var strValue = fieldValue?.ToString();
            decimal? numValue = fromField.ValueNum;
            bool? boolValue = fromField.ValueBl;
            string wktValue = fromField.ValueWkt;
            DateTimeOffset? dateTimeOffset = fromField.ValueDtOffset;
            // Example: a Numeric source with ValueNum null gives a null value, and so does a list
            // source with no entries; either case empties every slot and Values here.
            var clearFields =
                    fieldValue == null ||
                    fieldValue is IList<ListItemValueModel> lstval && fromField.Values.Count == 0;

            if (clearFields)
            {
                ValueBl = null;
                ValueWkt = null;
                ValueNum = null;
                ValueDtOffset = null;
                ValueStr = null;
                if (Values.Count > 0)
                    Values.Clear();
                return;
            }

            // The conversion depends on this field's type, not the source's.
            switch (FormFieldDefinition.FieldType)
            {
                case FormFieldType.RadioButton:
                case FormFieldType.CheckBox:
                    // Tried in order: the bool slot, then the numeric slot truncated by the int
                    // cast (1.7 gives true, 2 and 0.5 give false), then an empty string giving
                    // null, then bool.TryParse ("True" or "false", case-insensitive); any other
                    // text throws.
                    if(boolValue.HasValue)
                    {
                        ValueBl = boolValue;
                    }
                    else if (numValue.HasValue)
                    {
                        ValueBl = (int)numValue.Value == 1;
                    }
                    else if (string.IsNullOrEmpty(strValue))
                    {
                        ValueBl = null;
                    }
                    else if(bool.TryParse(strValue, out bool parsedBl))
                    {
                        ValueBl = parsedBl;
                    }
                    else
                        throw new NotSupportedException($"Failed to convert result value {strValue} to boolean value");
                    break;

                case FormFieldType.TextField:
                case FormFieldType.Label:
                    // strValue is the source value's ToString, e.g. a Numeric 3.5 becomes its
                    // culture-formatted text.
                    ValueStr = strValue;
                    break;

                case FormFieldType.Numeric:
                case FormFieldType.LabelNumeric:
                    // The numeric slot wins; otherwise decimal.TryParse runs on the text in the
                    // current culture, and text such as "abc" throws NotSupportedException.
                    if(numValue.HasValue)
                    {
                        ValueNum = numValue;
                    }
                    else if (string.IsNullOrEmpty(strValue))
                    {
                        ValueNum = null;
                    }
                    else if (decimal.TryParse(strValue, out decimal verifiedValue))
                    {
                        ValueNum = verifiedValue;
                    }
                    else
                        throw new NotSupportedException($"Failed to convert result value {strValue} to numeric value");
                    break;

                case FormFieldType.Date:
                case FormFieldType.Time:
                    // Text is never parsed here, so a non-empty string without a date slot leaves
                    // ValueDtOffset unchanged.
                    if(dateTimeOffset.HasValue)
                    {
                        ValueDtOffset = dateTimeOffset;
                    }
                    else if(string.IsNullOrEmpty(strValue))
                    {
                        ValueDtOffset = null;
                    }
                    break;

                case FormFieldType.MapWkt:
                    ValueWkt = strValue;
                    break;

                case FormFieldType.Coordinates:
                    ValueStr = strValue;
                    break;

                case FormFieldType.List:
                case FormFieldType.SegmentedControl:
                case FormFieldType.UserGroup:
                case FormFieldType.TreeView:                    
                    // The source definition is passed along so that entries whose ids are unknown
                    // here can still be matched by code or value; ComboBox is not listed and
                    // reaches the throwing default.
                    SetListValueFrom(fieldValue, languageCode, fromField.FormFieldDefinition);
                    break;

                default:
                    // Thrown for every target type without a conversion above.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Without a source definition, entries whose id is not found here cannot be matched by
        /// code or value and are dropped.
        /// </summary>
        public void SetListValueFrom(object sourceValues, string languageCode)
        {
            SetListValueFrom(sourceValues, languageCode, null);
        }

        public void SetListValueFrom(object sourceValues, string languageCode, FormFieldDefinitionModel sourceFieldDefinition)
        {
            // The string form is used only in the name-lookup branch, when the source is neither a
            // collection nor a single list item.
            var strValue = sourceValues?.ToString();

            // Stays null unless the source is an entry collection or a single ListItemModel, which
            // then becomes one entry.
            ObservableCollection<ListItemValueModel> listItemValues = null;

            if (sourceValues is ObservableCollection<ListItemValueModel> lstVals)
            {
                listItemValues = lstVals;
            }

            if (sourceValues is ListItemModel lstItem)
            {
                listItemValues = new ObservableCollection<ListItemValueModel>();
                listItemValues.Add(ListItemValueModel.NewListItemValue(lstItem));
            }

            // Collects the resolved entries; unless they equal the current ones, Values is
            // cleared, which records the removals while tracking, and the new entries are appended
            // through AddNewValue so Order restarts at 0.
            var newValues = new List<ListItemValueModel>();
            if (listItemValues != null)
            {
                // Neue Values setzen bzw. die passenden ListItem-Objekte referenzieren, von denen die sourceValue-Einträgen "nur" eine Kopie ist
                foreach (ListItemValueModel fromFieldItem in listItemValues)
                {
                    // Free-text entries are copied as new free-text values only when this field
                    // allows free text; otherwise they go through the id matching below.
                    if (fromFieldItem.ValueListItemId == Constants.ListItem.FreeTextId && FormFieldDefinition.LstIsFreeTextEnabled)
                    {
                        newValues.Add(ListItemValueModel.NewFreeTextItemValue(fromFieldItem.ValueStr));
                        continue;
                    }

                    // Id match against this field's list; SingleOrDefault throws if the list holds
                    // duplicate ids.
                    ListItemModel listItem = FormFieldDefinition.List.Items.SingleOrDefault(
                        item => item.Id == fromFieldItem.ValueListItemId);

                    if (listItem != null)
                    {
                        newValues.Add(ListItemValueModel.NewListItemValue(listItem));
                        continue;
                    }

                    ListItemModel alternativeListItem = FormFieldDefinition.List.Items.FirstOrDefault(i => i.Id == fromFieldItem.ValueListItemId);

                    if (alternativeListItem != null)
                    {
                        newValues.Add(ListItemValueModel.NewListItemValue(alternativeListItem));
                        continue;
                    }

                    // Werte die innerhalb dieses Feldes (Formularfeld) verändert wurden, z.b. ChangeExternalID (Feature 64268)
                    if (sourceFieldDefinition != null)
                    {
                        // This assigns to the source entry, so the caller's item has its ListItem
                        // replaced by the source definition's match, or by null.
                        fromFieldItem.ListItem = sourceFieldDefinition.List.Items.SingleOrDefault(li => li.Id == fromFieldItem.ValueListItemId);
                    }
                    if (fromFieldItem.ListItem != null)
                    {
                        // Code match comes before value match, e.g. a source item coded "A1" with
                        // a different id resolves to this list's item coded "A1"; entries that
                        // match nothing are dropped silently.
                        if (!string.IsNullOrEmpty(fromFieldItem.ListItem.Code))
                        {
                            ListItemModel codeMatchItem = FormFieldDefinition.List.Items.FirstOrDefault(i => i.Code == fromFieldItem.ListItem.Code);
                            if (codeMatchItem != null)
                            {
                                newValues.Add(ListItemValueModel.NewListItemValue(codeMatchItem));
                                continue;
                            }
                        }

                        if (!string.IsNullOrEmpty(fromFieldItem.ListItem.Value))
                        {
                            ListItemModel exactValueMatch = FormFieldDefinition.List.Items.FirstOrDefault(i => i.Value == fromFieldItem.ListItem.Value);
                            if (exactValueMatch != null)
                            {
                                newValues.Add(ListItemValueModel.NewListItemValue(exactValueMatch));
                                continue;
                            }
                        }
                    }
                }
            }
            else
            {
                // The name lookup cannot run without a language, so a null languageCode throws.
                if (languageCode == null)
                    throw new ArgumentNullException(nameof(languageCode));

                // The localized name in languageCode is tried first, then HasName; when neither
                // matches, newValues stays empty and the current Values are cleared below.
                ListItemModel fromFieldItem = FormFieldDefinition.List.Items.FirstOrDefault(
                    o => o.GetName(languageCode) == strValue) ?? 
                    FormFieldDefinition.List.Items.FirstOrDefault(o => o.HasName(strValue));
                if (fromFieldItem != null)
                {
                    string currentLanguageCodeValueStr = fromFieldItem.GetName(languageCode);
                    // If an existing entry already shows that name, the method returns and leaves
                    // Values untouched; otherwise one new entry replaces the current ones.
                    if (Values.All(o => o.ValueStr != currentLanguageCodeValueStr)) 
                    {
                        ListItemValueModel newItem = ListItemValueModel.NewListItemValue(fromFieldItem);
                        newValues.Add(newItem);
                    }
                    else
                        return;
                }
            }


            // The copy is skipped when both hold the same number of entries and every current entry
            // has a matching list item id among the new entries.
            if (Values.Count > 0 && Values.Count == newValues.Count && Values.All(v => newValues.Any(nv => nv.ValueListItemId == v.ValueListItemId)))
                return; // Wenn die Werte die gleichen sind, abbrechen

            // Bestehende Values entfernen
            if (Values.Any())
                Values.Clear();

            // Neue Values setzen
            newValues.ForEach(nv => AddNewValue(nv));
        }

        /// <summary>
        /// Maps the field type through the ToMediaFileType extension; requires FormFieldDefinition.
        /// </summary>
        public MediaFileType GetMediaFileType()
        {
            return FormFieldDefinition.FieldType.ToMediaFileType();
        }

        public override string ToString()
        {
            try
            {
                GetValue();
            }
            catch
            {
                // GetValue() kennt die spezifischen Inhalt der FormField-Felder im entsprechenden Header-Footer-Detail/Kontrulle nicht und kann daher nicht "sicher" ausgeführt werden
            }

            // Example output: "Id:<id> - FieldDef:<DefaultOrder> - <NameDe> / FieldDefId:<guid>",
            // with "NotLoaded" in place of the definition part when it is absent.
            return string.Format("Id:{0} - FieldDef:{1} / FieldDefId:{2}", Id, FormFieldDefinition != null ? (FormFieldDefinition?.DefaultOrder + " - " + FormFieldDefinition?.NameDe) : "NotLoaded", FormFieldDefinitionId);
        }

        /// <summary>
        /// Calls without a trackChanges flag are forwarded with trackChanges set to true.
        /// </summary>
        public override void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            NotifyPropertyChanged(true, propertyName);
        }

        public override void NotifyPropertyChanged(bool trackChanges, [CallerMemberName] string propertyName = null)
        {
            // Hands the notification to the base implementation unchanged.
            base.NotifyPropertyChanged(trackChanges, propertyName);
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool TrackChanges
        {
            // The setter passes the new value down to each entry currently in Values; entries
            // added afterwards keep their own setting.
            get => base.TrackChanges;
            set
            {
                base.TrackChanges = value;

                if (Values != null)
                {
                    foreach (ListItemValueModel @field in Values)
                        @field.TrackChanges = value;
                }
            }
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool HasChanged
        {
            get 
            {
                // Reports a change if the field itself, any list entry or the reference point has
                // changed; the setter resets only the base flag.
                if (base.HasChanged)
                    return true;

                if (Values?.Any(o => o.HasChanged) ?? false)
                    return true;
                if (Bezugspunkt?.HasChanged ?? false)
                    return true;

                return false;
            }
            set => base.HasChanged = value;
        }

        public void Merge(SelvedexObjectFieldModel newVersion)
        {                        
            // We compare both changes based on the last known change date (on backend). 
            // So both sides must be synced with the same state to have the same ServerDateOffset!
            // If ServerDateOffset is the same on both sides we can skip the merge. so this instance must be the newest one
            if (newVersion.ServerChangeDateOffset == null || (newVersion.ServerChangeDateOffset == ServerChangeDateOffset))
            {
                return;
            }
            // The incoming stamp is stored before the date checks, so a merge that keeps the local
            // values still records the newer server state.
            ServerChangeDateOffset = newVersion.ServerChangeDateOffset;

            // Every assignment in this block runs inside the locker scope, and an early return
            // still disposes it.
            using (new PropertyChangedLocker(this))
            {
                // Non-list types are replaced as a whole unless the local change is later, e.g. a
                // local 10:05 against a server 10:00 keeps the local values and leaves HasChanged
                // as it was.
                if (!FormFieldDefinition.IsListItemValueType)
                {
                    if (ChangeDateOffset > newVersion.ChangeDateOffset)
                        return; // local change is newer than backend one

                    ValueBl = newVersion.ValueBl;
                    ValueWkt = newVersion.ValueWkt;
                    ValueDtOffset = newVersion.ValueDtOffset;
                    ValueNum = newVersion.ValueNum;
                    ValueStr = newVersion.ValueStr;
                    Comment = newVersion.Comment;

                    // A server reference point is merged into an existing local one or adopted
                    // when none exists; a missing server reference point clears the local one.
                    if (newVersion.Bezugspunkt != null)
                    {
                        if (Bezugspunkt == null)
                            Bezugspunkt = newVersion.Bezugspunkt;
                        else
                            Bezugspunkt.Merge(newVersion.Bezugspunkt);
                    }
                    else
                    {
                        Bezugspunkt = null;
                    }
                }
                else
                {
                    // List entries are matched by Id; local entries the server does not send are
                    // kept here and are only removed through CheckDeletedValues.
                    bool doNotifyValuesChanged = false;
                    foreach (ListItemValueModel newVersionValue in newVersion.Values)
                    {
                        ListItemValueModel foundLstItemValue = Values.SingleOrDefault(l => l.Id == newVersionValue.Id);
                        if (foundLstItemValue == null)
                        {
                            // in local deleted found => Skip (local change have higher priority that the backend one - enforced by try to send changes to the backend)
                            if (SelvedexObject.ClientDeletedFields.Contains(newVersionValue.Id))
                                continue;

                            // Clear all before add new one
                            if (!FormFieldDefinition.IsMultipleValues)
                                Values.Clear();

                            // add new item
                            Values.Add(newVersionValue);
                        }
                        else
                        {
                            // The per-entry merge reports whether a value changed, and these
                            // reports are combined into a single Reset notification after the
                            // loop.
                            foundLstItemValue.Merge(newVersionValue, out bool hasValueChangedItemLocChanged);
                            doNotifyValuesChanged = doNotifyValuesChanged || hasValueChangedItemLocChanged;
                        }
                    }

                    // The Reset passes through the CollectionChanged handler like any other reset.
                    if (doNotifyValuesChanged)
                        Values.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));


                    // The entries are already merged at this point; this check only decides
                    // whether the server change date is adopted and HasChanged is cleared.
                    if (ChangeDateOffset > newVersion.ChangeDateOffset)
                        return; // local change is newer than backend one
                }

                // Adopting the server's change date makes later merges compare against it.
                ChangeDateOffset = newVersion.ChangeDateOffset;
                HasChanged = false; // Loop-hole: Must happen after all sets with applied ChangeDateOffset
            } 
        }

        /// <summary>
        /// Entfernt im Arbeitsspeicher alle Values deren ID in der Liste der serverseitig gelöschten Felder enthalten ist
        /// </summary>
        internal void CheckDeletedValues(List<Guid> serverDeletedFields)
        {
            // ToList snapshots the matches, so removing them does not alter Values while it is
            // being enumerated.
            var toDel = Values.Where(v => serverDeletedFields.Contains(v.Id)).ToList();

            if (toDel.Any())
            {
                using (new PropertyChangedLocker(this))
                {
                    // Each removal still goes through the CollectionChanged handler, so with
                    // TrackChanges on the removed ids are also added to the owning object's
                    // ClientDeletedFields.
                    toDel.ForEach(toDel =>
                    {
                        Values.Remove(toDel);
                    });
                    // These removals came from the server, so they are not reported as local
                    // changes.
                    HasChanged = false;
                }
            }
        }
    }
}
