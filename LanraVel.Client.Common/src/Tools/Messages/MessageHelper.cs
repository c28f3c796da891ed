/*
 * Routes app-wide events through the MvvmLight default Messenger, giving each event a static Send
 * method and a matching Register method grouped by area, plus the payload classes that some events
 * carry. A message reaches a registered action only when both its compile-time type and its string
 * token match the registration. For that reason, each pair here repeats one literal token and one
 * type, and changing either side alone stops delivery without any error. Notifications travel
 * without a token, errors under "SendError", and every other event under a token spelled like its
 * method name.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using LanraVel.Client.Common.Models.Common;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.FormData;
using Unit.Common.Model.Map.Shapes;
using static LanraVel.Client.Common.Tools.Messages.Message;
using NotificationMessage = LanraVel.Client.Common.Tools.Messages.Message.NotificationMessage;

namespace LanraVel.Client.Common.Tools.Messages
{
    public partial class MessageHelper
    {
        public static void Unregister(object recipient)
        {
            // Removes all of the recipient's registrations across every token and message type at
            // once, so a recipient subscribed through several helpers needs only this call.
            Messenger.Default.Unregister(recipient);
        }
    }

    public partial class MessageHelper
    {
        public static class NotificationMessageHelper
        {
            /// <summary>
            /// Sent without a token, so only registrations made without a token receive it, such as
            /// the one below; registrations under any token ignore it.
            /// </summary>
            public static void Send(NotificationMessage messageNotification)
            {
                Messenger.Default.Send(messageNotification);
            }

            public static void Register(object recipient, Action<NotificationMessage> action)
            {
                // Because there is no token, any other registration for NotificationMessage
                // without a token also receives these messages.
                Messenger.Default.Register(recipient, action);
            }
        }

        public static class ErrorMessageHelper
        {
            public static void Send(ErrorMessage messageError)
            {
                // The parameter is typed ErrorMessage, so the message is always sent as that type,
                // even when the instance is a subclass, and the Register below receives it.
                Messenger.Default.Send(messageError, "SendError");
            }

            public static void Register(object recipient, Action<ErrorMessage> action)
            {
                Messenger.Default.Register(recipient, "SendError", action);
            }
        }

        public static class FormDefinitionMessageHelper
        {
            public static void SendHasLastFormDefinition()
            {
                // A bare new object() carries no data and only signals the event; every
                // parameterless Send in this file follows this pattern, and its handlers get an
                // Action<object> whose argument holds nothing useful.
                Messenger.Default.Send(new object(), "HasLastFormDefinition");
            }

            public static void RegisterHasLastFormDefinition(object recipient, Action<object> action)
            {
                // The registered type must be object to match the send; an Action<string> under
                // the same token would never fire.
                Messenger.Default.Register(recipient, "HasLastFormDefinition", action);
            }

            public static void SendFormDefinitionChanged()
            {
                Messenger.Default.Send(new object(), "FormDefinitionChanged");
            }

            public static void RegisterFormDefinitionChanged(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "FormDefinitionChanged", action);
            }
        }

        public static class DataImportMessageHelper
        {
            public static void SendImportPackageChanged(ImportPackageMessage packageMessage)
            {
                // The payload bundles the package with optional progress values, so a single token
                // covers both package changes and progress updates.
                Messenger.Default.Send(packageMessage, "ImportPackageChanged");
            }

            public static void RegisterImportPackageChanged(object recipient, Action<ImportPackageMessage> action)
            {
                Messenger.Default.Register(recipient, "ImportPackageChanged", action);
            }
        }

        public static class ApplicationMessageHelper
        {
            public static void SendDeviceAuthenticated()
            {
                Messenger.Default.Send(new object(), "DeviceAuthenticated");
            }

            public static void RegisterDeviceAuthenticated(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "DeviceAuthenticated", action);
            }

            public static void SendApplicationSleep()
            {
                Messenger.Default.Send(new object(), "ApplicationSleep");
            }

            public static void RegisterApplicationSleep(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "ApplicationSleep", action);
            }
            public static void SendKeepAppAlive(bool keepAlive)
            {
                // Sent as a bool value; an Action<bool?> or Action<object> under "KeepAppAlive"
                // would not match it.
                Messenger.Default.Send(keepAlive, "KeepAppAlive");
            }

            public static void RegisterKeepAppAlive(object recipient, Action<bool> action)
            {
                Messenger.Default.Register(recipient, "KeepAppAlive", action);
            }

            public static void SendStartDownload()
            {
                Messenger.Default.Send(new object(), "StartDownload");
            }

            public static void RegisterStartDownload(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "StartDownload", action);
            }

            public static void SendStartUpload()
            {
                Messenger.Default.Send(new object(), "StartUpload");
            }

            public static void RegisterStartUpload(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "StartUpload", action);
            }

            public static void SendStartDataSync()
            {
                Messenger.Default.Send(new object(), "StartDataSync");
            }

            public static void RegisterStartDataSync(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "StartDataSync", action);
            }

            public static void SendKillBackgroundServices()
            {
                Messenger.Default.Send(new object(), "KillBackgroundServices");
            }

            public static void RegisterKillBackgroundServices(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "KillBackgroundServices", action);
            }

            public static void SendBadgeDataSyncCounter(SyncBadgeType syncType, int count)
            {
                // Wraps both arguments into a single BadgeCounterMessage, so handlers register for
                // that type rather than for int.
                Messenger.Default.Send(new BadgeCounterMessage(syncType, count), "BadgeDataSyncCounter");
            }

            public static void RegisterBadgeDataSyncCounter(object recipient, Action<BadgeCounterMessage> action)
            {
                Messenger.Default.Register(recipient, "BadgeDataSyncCounter", action);
            }
            public static void SendIsOnlineChanged(bool isOnline)
            {
                // Handlers must register an Action<bool> under "IsOnlineChanged" to receive the
                // new state.
                Messenger.Default.Send(isOnline, "IsOnlineChanged");
            }
            public static void RegisterIsOnlineChanged(object recipient, Action<bool> action)
            {
                Messenger.Default.Register(recipient, "IsOnlineChanged", action);
            }

        }

        public static class MapMessageHelper
        {
            /// <summary>
            /// Open/close measure box (after drawing shape).
            /// </summary>
            public static void SendMeasureBoxToggle(bool open)
            {
                // Handlers receive the bool as it was sent.
                Messenger.Default.Send(open, "MeasureBoxToggle");
            }

            public static void RegisterMeasureBoxToggle(object recipient, Action<bool> action)
            {
                Messenger.Default.Register(recipient, "MeasureBoxToggle", action);
            }

            public static void SendDrawingPositionsChanged(List<UnitPoint> positions)
            {
                // Handlers must register for List<UnitPoint> exactly; an IEnumerable<UnitPoint> or
                // array registration under this token would not receive it.
                Messenger.Default.Send(positions, "DrawingPositionsChanged");
            }

            public static void RegisterDrawingPositionsChanged(object recipient, Action<List<UnitPoint>> action)
            {
                Messenger.Default.Register(recipient, "DrawingPositionsChanged", action);
            }

            public static void SendResetDrawingShape()
            {
                Messenger.Default.Send(new object(), "ResetDrawingShape");
            }

            public static void RegisterResetDrawingShape(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "ResetDrawingShape", action);
            }

            public static void SendResetExistingShape()
            {
                Messenger.Default.Send(new object(), "ResetExistingShape");
            }

            public static void RegisterResetExistingShape(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "ResetExistingShape", action);
            }

            public static void SendUndoLastDrawingChange()
            {
                Messenger.Default.Send(new object(), "UndoLastDrawingChange");
            }

            public static void RegisterUndoLastDrawingChange(object recipient, Action<object> action)
            {
                Messenger.Default.Register(recipient, "UndoLastDrawingChange", action);
            }

            public static void SendStartPlaceObject(PlaceMapObjectMessage msg)
            {
                // StartPlaceObject and EndPlaceObject share the PlaceMapObjectMessage type, so
                // only the token tells the two events apart.
                Messenger.Default.Send(msg, "StartPlaceObject");
            }

            public static void RegisterStartPlaceObject(object recipient, Action<PlaceMapObjectMessage> action)
            {
                Messenger.Default.Register(recipient, "StartPlaceObject", action);
            }

            public static void SendEndPlaceObject(PlaceMapObjectMessage msg)
            {
                Messenger.Default.Send(msg, "EndPlaceObject");
            }

            public static void RegisterEndPlaceObject(object recipient, Action<PlaceMapObjectMessage> action)
            {
                Messenger.Default.Register(recipient, "EndPlaceObject", action);
            }

            public static void SendGeolocatorChanged(GeolocatorChangedMessage geolocatorChanged)
            {
                Messenger.Default.Send(geolocatorChanged, "GeolocatorChanged");
            }

            public static void RegisterGeolocatorChanged(object recipient, Action<GeolocatorChangedMessage> action)
            {
                Messenger.Default.Register(recipient, "GeolocatorChanged", action);
            }

            public static void SendToggleCreationWizard(bool open)
            {
                Messenger.Default.Send(open, "ToggleCreationWizard");
            }

            public static void RegisterToggleCreationWizard(object recipient, Action<bool> action)
            {
                Messenger.Default.Register(recipient, "ToggleCreationWizard", action);
            }

            public static void SendToggleEditionWizard(bool open)
            {
                Messenger.Default.Send(open, "ToggleEditionWizard");
            }

            public static void RegisterToggleEditionWizard(object recipient, Action<bool> action)
            {
                Messenger.Default.Register(recipient, "ToggleEditionWizard", action);
            }

            public static void SendSelectedObjectUpdated(Guid? mapObjectId)
            {
                // Sent typed as Guid?, so null can be sent, and handlers must register
                // Action<Guid?>; an Action<Guid> under this token would not receive it.
                Messenger.Default.Send(mapObjectId, "SelectedObjectUpdated");
            }

            public static void RegisterSelectedObjectUpdated(object recipient, Action<Guid?> action)
            {
                Messenger.Default.Register(recipient, "SelectedObjectUpdated", action);
            }
        }

        public static class FormCreationHelper
        {
            public static void SendCreationWizardGoToStep(int step)
            {
                // The step travels as an int, and handlers register Action<int> under
                // "CreationWizardGoToStep".
                Messenger.Default.Send(step, "CreationWizardGoToStep");
            }

            public static void RegisterCreationWizardGoToStep(object recipient, Action<int> action)
            {
                Messenger.Default.Register(recipient, "CreationWizardGoToStep", action);
            }
        }

        public static class FormDataMessageHelper
        {
            public static void SendSelvedexObjectDeleted(Guid observationId)
            {
                Messenger.Default.Send(observationId, "SelvedexObjectDeleted");
            }

            public static void RegisterSelvedexObjectDeleted(object recipient, Action<Guid> action)
            {
                Messenger.Default.Register(recipient, "SelvedexObjectDeleted", action);
            }

            public static void SendFormDataChanged(List<Guid> updatedObjects)
            {
                // Handlers must register for List<Guid>; the ids are whatever list the sender
                // built.
                Messenger.Default.Send(updatedObjects, "FormDataChanged");
            }

            public static void RegisterFormDataChanged(object recipient, Action<List<Guid>> action)
            {
                Messenger.Default.Register(recipient, "FormDataChanged", action);
            }

            public static void SendMediaChanged(Guid obsObjId, Guid photoFieldId)
            {
                // Item1 is the observation object id and Item2 the photo field id, and handlers
                // read them by position.
                Messenger.Default.Send(new Tuple<Guid, Guid>(obsObjId, photoFieldId), "MediaChanged");
            }

            public static void RegisterMediaChanged(object recipient, Action<Tuple<Guid, Guid>> action)
            {
                Messenger.Default.Register(recipient, "MediaChanged", action);
            }

            public static void SendMediaHistoryChanged(Guid obsObjId, Guid photoFieldHistoryId)
            {
                // Uses the same Tuple<Guid, Guid> shape as MediaChanged, but Item2 here is the
                // photo field history id; only the token separates the two.
                Messenger.Default.Send(new Tuple<Guid, Guid>(obsObjId, photoFieldHistoryId), "MediaHistoryChanged");
            }

            public static void RegisterMediaHistoryChanged(object recipient, Action<Tuple<Guid, Guid>> action)
            {
                Messenger.Default.Register(recipient, "MediaHistoryChanged", action);
            }

            public static void SendDefaultPhotoChanged(Guid selvedexObjectId)
            {
                // The id alone is the payload; handlers register Action<Guid> under
                // "DefaultPhotoChanged".
                Messenger.Default.Send(selvedexObjectId, "DefaultPhotoChanged");
            }

            public static void RegisterDefaultPhotoChanged(object recipient, Action<Guid> action)
            {
                Messenger.Default.Register(recipient, "DefaultPhotoChanged", action);
            }

            public static void SendOpenSelvedexObject(Guid selvedexObjectId)
            {
                Messenger.Default.Send(selvedexObjectId, "OpenSelvedexObject");
            }

            public static void RegisterOpenSelvedexObject(object recipient, Action<Guid> action)
            {
                Messenger.Default.Register(recipient, "OpenSelvedexObject", action);
            }

            public static void SendParentUpdated(Guid selvedexObjectId)
            {
                Messenger.Default.Send(selvedexObjectId, "ParentUpdated");
            }

            public static void RegisterParentUpdated(object recipient, Action<Guid> action)
            {
                Messenger.Default.Register(recipient, "ParentUpdated", action);
            }

            public static void SendSetPdfChanged(Guid selvedexObjectId, Guid dataFieldId)
            {
                // Item1 is the object id and Item2 the data field id, in the same tuple type as
                // the media events.
                Messenger.Default.Send(new Tuple<Guid, Guid>(selvedexObjectId, dataFieldId), "SetPdfChanged");
            }

            public static void RegisterSetPdfChanged(object recipient, Action<Tuple<Guid, Guid>> action)
            {
                Messenger.Default.Register(recipient, "SetPdfChanged", action);
            }
        }
    }

    public partial class Message
    {
        /// <summary>
        /// Payload sent without a token through NotificationMessageHelper; CancelText and
        /// AfterHideCallback default to null when omitted.
        /// </summary>
        public class NotificationMessage
        {
            public NotificationMessage(string message, string title, string confirmText, string cancelText = null, Action<bool> afterHideCallback = null)
            {
                Message = message;
                Title = title;
                ConfirmText = confirmText;
                CancelText = cancelText;

                AfterHideCallback = afterHideCallback;
            }

            public string Title { get; set; }
            public string Message { get; set; }
            public string ConfirmText { get; set; }
            public string CancelText { get; set; }

            public Action<bool> AfterHideCallback { get; set; }
        }

        public class ErrorMessage
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public Exception Exception { get; set; }

            /// <summary>
            /// Uses the localized ResStrings.Error as the title and leaves Exception null.
            /// </summary>
            public ErrorMessage(string message)
                : this(Resources.ResStrings.Error, message)
            { }
            public ErrorMessage(string title, string message)
            {
                Title = title;
                Message = message;
            }
            /// <summary>
            /// A null ex gives a null Message and Exception, but the title is still set to
            /// ResStrings.Error.
            /// </summary>
            public ErrorMessage(Exception ex)
            {
                Title = Resources.ResStrings.Error;
                Message = ex?.Message;
                Exception = ex;
            }
            /// <summary>
            /// Unlike the overload above, ex is dereferenced without a null check, so a null ex
            /// throws NullReferenceException.
            /// </summary>
            public ErrorMessage(string title, Exception ex)
            {
                Title = title;
                Message = ex.Message;
                Exception = ex;
            }
        }

        /// <summary>
        /// The three values are set once in the constructor and cannot change afterward.
        /// ImportProgress and ProgressionMessage stay null when omitted, so handlers must accept a
        /// package update that has no progress.
        /// </summary>
        public class ImportPackageMessage
        {
            public ImportPackageModel Package { get; }
            public double? ImportProgress { get; }
            public string ProgressionMessage { get; }

            public ImportPackageMessage(ImportPackageModel package, double? importProgress = null, string progressionMessage = null)
            {
                Package = package;
                ImportProgress = importProgress;
                ProgressionMessage = progressionMessage;
            }
        }

        /// <summary>
        /// Mutable payload shared by StartPlaceObject and EndPlaceObject. Position, Polygon and
        /// Polyline are independent properties, and nothing here limits how many of them are set.
        /// </summary>
        public class PlaceMapObjectMessage
        {
            public string InfoMessage { get; set; }
            public string InfoTitle { get; set; }
            public UnitPoint Position { get; set; }
            public UnitPolygon Polygon { get; set; }
            public UnitPolyline Polyline { get; set; }
            public Guid? ObjectId { get; set; }
            public Guid? ObjectFieldServerId { get; set; }
            public Guid? BezugspunktId { get; set; }
            public bool DeletePosition { get; set; }
            public PlacementType Type { get; set; }
        }

        /// <summary>
        /// Holds the id of the object to delete, a SelvedexObjectFieldModel and a parameterless
        /// Action, all settable after construction.
        /// </summary>
        public class DeleteSelvedexObjectMessage
        {
            public Guid ObjectToDeleteId { get; set; }
            public SelvedexObjectFieldModel DetachFromField { get; set; }
            public Action Callback { get; set; }
        }

        /// <summary>
        /// Both values are fixed at construction, so the coordinates a handler receives match those
        /// the sender passed to SendGeolocatorChanged.
        /// </summary>
        public class GeolocatorChangedMessage
        {
            public UnitPoint MapCoordinates { get; }
            public bool ZoomToPosition { get; }

            public GeolocatorChangedMessage(UnitPoint mapCoordinates, bool zoomToPosition)
            {
                MapCoordinates = mapCoordinates;
                ZoomToPosition = zoomToPosition;
            }
        }

        public class BadgeCounterMessage
        {
            public int Count { get; set; }
            public SyncBadgeType SyncType { get; set; }

            /// <summary>
            /// Takes syncType first and count second, the reverse of the property order, matching
            /// the call in SendBadgeDataSyncCounter.
            /// </summary>
            public BadgeCounterMessage(SyncBadgeType syncType, int count)
            {
                Count = count;
                SyncType = syncType;
            }
        }
    }
}
