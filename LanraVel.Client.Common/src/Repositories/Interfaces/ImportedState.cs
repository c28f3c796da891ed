/*
 * Three states: None, Imported and UserCreated, with the default values 0, 1 and 2.
 */
namespace LanraVel.Client.Common.Repositories.Interfaces
{
    public enum ImportedState
    {
        None,
        Imported,
        UserCreated
    }
}
