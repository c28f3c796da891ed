/*
 * Most error codes are 10000 plus 100 times the stage that failed: RpgInProcess 4 gives ErrorRpg
 * 10400.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum ReportQueueStatus
    {
        Pending = 0,
        InProcess = 1,

        MapMaterialsPrepared = 2,
        DataPrepared = 3,
        RpgInProcess = 4,

        Generated = 5,

        Sent = 6,
        SentToIk = 7,

        ErrorUndefined = 10000,
        ErrorMapMaterials = 10200,
        ErrorData = 10300,
        ErrorRpg = 10400,
        ErrorSending = 10600,

        ErrorDeleted = 10999
    }
}
