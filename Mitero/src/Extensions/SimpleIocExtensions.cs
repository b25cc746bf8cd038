/*
 * Each overload checks IsRegistered on its key type and calls the matching SimpleIoc Register only
 * when nothing is registered under that type yet.
 */
using System;
using GalaSoft.MvvmLight.Ioc;

namespace Mitero.Extensions
{
    /// <summary>
    /// Registrations that leave an existing registration in place, so registering services twice
    /// keeps the first registration instead of throwing.
    /// </summary>
    public static class SimpleIocExtensions
    {
        /// <summary>
        /// Keyed on TInterface, so a later call that names a different TClass for the same
        /// interface is ignored.
        /// </summary>
        public static void TryRegister<TInterface, TClass>(this SimpleIoc ioc)
            where TInterface : class
            where TClass : class, TInterface
        {
            if (!ioc.IsRegistered<TInterface>())
            {
                ioc.Register<TInterface, TClass>();
            }
        }

        /// <summary>
        /// When the interface is already registered, createInstanceImmediately is ignored and no
        /// instance is created.
        /// </summary>
        public static void TryRegister<TInterface, TClass>(this SimpleIoc ioc, bool createInstanceImmediately)
            where TInterface : class
            where TClass : class, TInterface
        {
            if (!ioc.IsRegistered<TInterface>())
            {
                ioc.Register<TInterface, TClass>(createInstanceImmediately);
            }
        }

        public static void TryRegister<TClass>(this SimpleIoc ioc, bool createInstanceImmediately)
            where TClass : class
        {
            if (!ioc.IsRegistered<TClass>())
            {
                ioc.Register<TClass>(createInstanceImmediately);
            }
        }

        /// <summary>
        /// The factory is only handed to Register, not called here; when TClass is already
        /// registered it is never used.
        /// </summary>
        public static void TryRegister<TClass>(this SimpleIoc ioc, Func<TClass> factory)
            where TClass : class
        {
            if (!ioc.IsRegistered<TClass>())
            {
                ioc.Register(factory);
            }
        }
    }
}
