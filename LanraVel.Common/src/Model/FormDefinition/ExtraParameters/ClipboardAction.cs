/*
 * Clipboard operation: None by default, then Copy and Paste, numbered 0 to 2.
 */
namespace LanraVel.Common.Model.FormDefinition.ExtraParameters
{
    public enum ClipboardAction
    {
        None,
        Copy,
        Paste
    }
}
