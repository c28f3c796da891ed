/*
 * Wraps the MvvmLight SimpleIoc default container behind a singleton so registrations and lookups
 * go through one place. Lookup failures are reported before they are rethrown, and generic
 * repositories are registered lazily the first time they are requested.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Framework.Repository;
using LanraVel.Common.Framework.Manager;
using Unit.Common.Model;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class IoCHelper : SingletonBase<IoCHelper>, ISingletonManageable
    {
        private SimpleIoc _simpleIoC;
        /// <summary>
        /// Resolves to SimpleIoc.Default on first read; the methods below call SimpleIoc.Default
        /// directly, so both use the same container.
        /// </summary>
        public SimpleIoc SimpleIoC => _simpleIoC ?? ( _simpleIoC = SimpleIoc.Default );

        public void Register<T>(bool createInstanceImmediately = false)
            where T : class
        {
            SimpleIoc.Default.Register<T>(createInstanceImmediately);
        }
        public void Register<TInterface, TService>(bool createInstanceImmediately = false)
            where TInterface : class
            where TService : class, TInterface
        {
            SimpleIoc.Default.Register<TInterface, TService>(createInstanceImmediately);
        }

        /// <summary>
        /// A null key returns the default instance. Any exception is reported through the
        /// AppCenterManager singleton and then rethrown with its original stack trace.
        /// </summary>
        public TInterface GetInstance<TInterface>(string key = null)
        {
            try
            {
                return SimpleIoc.Default.GetInstance<TInterface>(key);
            }
            catch (Exception ex)
            {
                SingletonBase<AppCenterManager>.Instance.Report(ex);
                throw;
            }
        }


        /// <summary>
        /// The factory is registered only when T has no registration yet, so the first factory wins
        /// and later calls are ignored, unlike the other Register overloads.
        /// </summary>
        public void Register<T>(Func<T> p) where T : class
        {
            if (!SimpleIoc.Default.IsRegistered<T>())
                SimpleIoc.Default.Register( p);
        }

        /// <summary>
        /// Registers GenericRepository&lt;T&gt; the first time a T is asked for, then returns the
        /// container's instance, which SimpleIoc reuses on later calls for the same T.
        /// </summary>
        public IGenericRepository<T> GetGenericRepository<T>() where T : class, IBaseModel, new()
        {
            if (!SimpleIoc.Default.IsRegistered<IGenericRepository<T>>())
                SimpleIoc.Default.Register<IGenericRepository<T>, GenericRepository<T>>();

            return SimpleIoc.Default.GetInstance<IGenericRepository<T>>();
        }


    }
}
