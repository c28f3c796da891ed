namespace LanraVel.Common.Framework.Manager
{
    /// <summary>
    /// Marks a type that SingletonManager may hold as the one instance for the application.
    /// </summary>
    public interface ISingletonManageable
    {
    }
}
