/*
 * Kinds of change to an item: added, updated or deleted.
 */
namespace Unit.Common.Enum
{
    public enum ChangeAction
    {
        Add,
        Update,
        Delete
    }
}
