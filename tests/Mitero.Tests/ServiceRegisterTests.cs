/*
 * Checks that every service the add-in registers can be built from the container. The constructor
 * points app data and the cloud store at a new temporary folder, clears the synchronization
 * context, and installs a fresh container, messenger and view model locator as the global ones.
 * Dispose shuts the lifecycle service down, restores both environment variables and removes the
 * folder. The one test registers an in-memory Outlook application and runs the registration. It
 * then reads the container's private factory table and resolves every type and key, gathering
 * failures so that one assertion reports them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero.Services;
using ShareFile.Api.Client.Requests.Providers;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so classes sharing it never change
    /// the static Ioc properties or these environment variables at the same time.
    /// </summary>
    [Collection("Add-in")]
    public class ServiceRegisterTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// folder name.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "mitero-register-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// the test. Dispose writes them back, and a null removes the variable.
        /// </summary>
        private readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        private readonly string savedCloudRoot = Environment.GetEnvironmentVariable(CloudStore.RootVariable);
        private readonly SimpleIoc ioc = new SimpleIoc();

        public ServiceRegisterTests()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, Path.Combine(root, "cloud"));
            // Leaves the test thread with no current context, so code that captures
            // SynchronizationContext.Current finds none.
            SynchronizationContext.SetSynchronizationContext(null);
            // The instance is not kept; only its construction is needed before the container is
            // set up.
            new AddinModule();
            Ioc.ServiceLocator = ioc;
            Ioc.Messenger = new GalaSoft.MvvmLight.Messaging.Messenger();
            Ioc.ViewModelLocator = new ViewModelLocator();
        }

        public void Dispose()
        {
            // Services are stopped before the folder is deleted, so they are no longer writing
            // under it.
            ioc.GetInstance<ILifecycleService>().Shutdown();
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, savedCloudRoot);
            if (Directory.Exists(root))
            {
                try { Directory.Delete(root, true); } catch (IOException) { } // a background write may still hold the folder
            }
        }

        [Fact]
        public void EveryRegisteredServiceResolves()
        {
            // Registered before RegisterServices, so that services which take the Outlook
            // application can be resolved.
            ioc.Register<Microsoft.Office.Interop.Outlook.Application>(() => new ApplicationObject("user@example.com"));
            new ServiceRegister().RegisterServices(ioc);

            // SimpleIoc keeps no public list of its registrations: its factory table is read.
            var factories = (System.Collections.IDictionary)typeof(SimpleIoc)
                .GetField("_factories", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ioc);
            // Guards the reflection read: an empty or wrong table would otherwise let the loop
            // below pass with nothing checked.
            Assert.Contains(typeof(ILoginService), factories.Keys.Cast<Type>());

            var failures = new List<string>();
            // Each entry maps a service type to an inner dictionary keyed by instance key, so
            // every keyed registration is resolved, the default one included.
            foreach (System.Collections.DictionaryEntry entry in factories)
            foreach (string key in ((System.Collections.IDictionary)entry.Value).Keys)
            {
                var service = (Type)entry.Key;
                try
                {
                    // A factory that returns null counts as a failure, just as a thrown exception
                    // does.
                    if (ioc.GetInstance(service, key) == null)
                    {
                        failures.Add(service.FullName + ": null");
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException reaches the innermost exception, so the message names the
                    // root cause rather than a wrapper.
                    failures.Add(service.FullName + ": " + ex.GetBaseException().Message);
                }
            }
            // Failures are joined with newlines, so a single run lists every broken registration.
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
