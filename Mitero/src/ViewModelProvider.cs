/*
 * Registers the application's view models in an MvvmLight SimpleIoc container through a
 * TryRegister extension, logging the start, any failure and the end.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using Mitero.Extensions;
using Mitero.Services;
using Mitero.Wpf.ViewModels.ItemBrowser;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Mitero.Wpf.ViewModels.MessageHeader;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero
{
    public class ViewModelProvider : IViewModelProvider
    {
        public void RegisterViewModels(SimpleIoc ioc, ILoggingService logger)
        {
            try
            {
                logger.Info( $"{LogTag} Registering view models" );

                // View Models
                ioc.TryRegister<IMessageHeaderViewModel, MessageHeaderViewModel>( false );
                ioc.TryRegister<IEncryptedEmailViewModel, EncryptedEmailViewModel>( false );
                ioc.TryRegister<IItemBrowserViewModel, ItemBrowserViewModel>( false );
                // Registered by concrete type only, so it is resolved by class rather than by an
                // interface.
                ioc.TryRegister<HelpOptionsViewModel>( false );
            }
            catch (Exception e)
            {
                logger.Error( e, $"{LogTag} Exception registering view models" );
                // Rethrows after logging, keeping the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs even after a rethrown exception, so "DONE" does not mean success.
                logger.Info( $"{LogTag} DONE Registering view models" );
            }
        }

        private static readonly string LogTag = "[ViewModelProvider]";
    }
}
