using System;
using System.Collections.Generic;

namespace LanraVel.Common.Framework.Manager
{
    /// <summary>
    /// Registry that keeps one instance for each concrete type.
    /// </summary>
    public class SingletonManager
    {
        /// <summary>
        /// Only one instance for all application
        /// </summary>
        public static readonly SingletonManager Instance = new SingletonManager();

        /// <summary>
        /// internal list of singelton (USE GET object to access data)
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Type, ISingletonManageable> _contentDictionary = new System.Collections.Generic.Dictionary<System.Type, ISingletonManageable>();

        /// <summary>
        /// simple object to lock acces in the get method
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// (Should not be accesible) Initialze new instance of SingletonManager
        /// </summary>
        protected SingletonManager()
        {}

        /// <summary>
        /// Add new element in SingletonManager
        /// </summary>
        public void Add(ISingletonManageable newElement)
        {
            // Keyed by runtime type; adding a second instance of the same type throws
            // ArgumentException.
            _contentDictionary.Add(newElement.GetType(), newElement);
        }

        /// <summary>
        /// Remove element
        /// </summary>
        public void Remove(ISingletonManageable element)
        {
            // Removes by type, so any instance of that type is removed, not only this one. A
            // cached SingletonBase instance stays in use.
            _contentDictionary.Remove(element.GetType());
        }

        /// <summary>
        /// Check if element object is in singleton base
        /// </summary>
        /// <param name="elementType">Element type</param>
        /// <returns>true if element exist</returns>
        public bool Contains(Type elementType)
        {
            return _contentDictionary.ContainsKey(elementType);
        }

        /// <summary>
        /// remove all elements of singleton base
        /// </summary>
        public void Clear()
        {
            // Clear does not reset the instances cached in SingletonBase, so those still return
            // the old objects.
            _contentDictionary.Clear();
        }

        /// <summary>
        /// Return instance of one object
        /// </summary>
        public T Get<T>() where T : ISingletonManageable, new()
        {
            // Only creation is locked; Add, Remove and Clear are not, so calling them at the same
            // time as Get is not guarded.
            lock (_locker)
            {
              if (!_contentDictionary.ContainsKey(typeof(T)))
              {
                Add(new T());
              }
            }

            // Read outside the lock; a Remove or Clear between the lock and here throws
            // KeyNotFoundException.
            return (T)_contentDictionary[typeof(T)];

        }
    }
}
