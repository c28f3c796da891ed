namespace LanraVel.Common.Framework.Manager
{
    /// <summary>
    /// T must also be registered in SingletonManager; the instance is cached after the first read.
    /// </summary>
    public class SingletonBase<T> where T: ISingletonManageable, new()
    {
        /// <summary>
        /// Element in SingletonManager
        /// </summary>
        private static T _instance;

        /// <summary>
        /// Return or Create the instance (Only one for all application)
        /// </summary>
        public static T Instance
        {
            get 
            {
 	            // Not locked; two first reads both go to the manager, and since the manager locks
 	            // creation they receive the same instance.
 	            if (_instance == null)
                    _instance = SingletonManager.Instance.Get<T>();

                return _instance;
            }
        }
    }
}
