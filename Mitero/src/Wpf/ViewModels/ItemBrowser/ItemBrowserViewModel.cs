/*
 * Drives a folder browser. ResetAsync stores the options, picks action and filter providers and a
 * validator for them, and loads the top folder and root items; until it runs, OpenFolderAsync does
 * nothing. OpenFolderAsync then moves down into a child or back up the Path, and each load cancels
 * the one before it through a shared CancellationTokenSource. Item view models send
 * GetChildrenMessage and SelectMessage with this view model as token. ToggleSelection keeps the
 * picked list, and AcceptAsync validates it, stores Result and sends DialogCloseMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Extensions;
using Mitero.Fetchers;
using Mitero.Services;
using Mitero.ShareInfo;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.ItemBrowser.Actions;
using Mitero.Wpf.ViewModels.ItemBrowser.Filters;
using Mitero.Wpf.ViewModels.ItemBrowser.Messages;
using Mitero.Wpf.ViewModels.ItemBrowser.Validators;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser
{
    /// <summary>
    /// Browses the account one folder at a time. Folders and files are shown through the filters
    /// and actions of the usage; the items the user ticks are validated and returned as Result.
    /// </summary>
    public class ItemBrowserViewModel : ViewModelBase, IItemBrowserViewModel
    {
        private const string LogPrefix = "[ItemBrowserViewModel]";

        private readonly IItemFetcher itemFetcher;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// Holds the view models of the ticked items, which may belong to folders no longer shown.
        /// ShowItemsAsync swaps in the new view model when an item's folder is shown again.
        /// </summary>
        private readonly List<IItemViewModel> selectedItems = new List<IItemViewModel>();

        private ItemBrowserOptions options;
        private ItemActionProviderBase actionProvider;
        private ItemFilterProviderBase filterProvider;
        private ISelectedItemsValidator validator;
        /// <summary>
        /// Belongs to the latest load. StartLoad cancels it before replacing it, so an older load
        /// stops at its cancellation check instead of changing Path and Items.
        /// </summary>
        private CancellationTokenSource loadCancellation;
        private bool isBusy;
        private string errorMessage;

        public ItemBrowserViewModel(IItemFetcher itemFetcher, ILoggingService loggingService)
        {
            this.itemFetcher = itemFetcher;
            this.loggingService = loggingService;

            // OK needs at least one picked item and no running load; IsBusy and
            // RaiseSelectionChanged refresh its CanExecute.
            OkCommand = new RelayCommand(() => AcceptAsync().Forget(), () => HasSelection && !IsBusy);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            // Up opens the folder before the last one on Path, and is disabled at the top, where
            // ParentFolder is null.
            UpCommand = new RelayCommand(() => OpenFolderAsync(ParentFolder).Forget(), () => ParentFolder != null && !IsBusy);
            OpenFolderCommand = new RelayCommand<FolderViewModel>(folder => OpenFolderAsync(folder).Forget());

            // The item view models send their requests with this view model as the token.
            MessengerInstance.Register<GetChildrenMessage>(this, this, message => OpenFolderAsync(message.Folder).Forget());
            MessengerInstance.Register<SelectMessage>(this, this, message => ToggleSelection(message.Item));
        }

        /// <summary>
        /// The items picked when the user accepted; null while open or after a cancel.
        /// </summary>
        public IEnumerable<Item> Result { get; private set; }

        public ShareOptions ShareOptions { get; private set; }

        /// <summary>
        /// The content of the folder shown.
        /// </summary>
        public ObservableCollection<IItemViewModel> Items { get; } = new ObservableCollection<IItemViewModel>();

        /// <summary>
        /// The folders from the top folder down to the one shown.
        /// </summary>
        public ObservableCollection<FolderViewModel> Path { get; } = new ObservableCollection<FolderViewModel>();

        public FolderViewModel CurrentFolder => Path.LastOrDefault();

        /// <summary>
        /// With Path top, A, B the parent is A; with only the top folder there is none.
        /// </summary>
        private FolderViewModel ParentFolder => Path.Count > 1 ? Path[Path.Count - 2] : null;

        /// <summary>
        /// A new list on each read, so later ticks do not change a list already handed out, such as
        /// Result.
        /// </summary>
        public IEnumerable<Item> SelectedItems => selectedItems.Select(i => i.Item).ToList();

        public bool HasSelection => selectedItems.Count > 0;

        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                Set(ref isBusy, value);
                OkCommand.RaiseCanExecuteChanged();
                UpCommand.RaiseCanExecuteChanged();
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            private set => Set(ref errorMessage, value);
        }

        public RelayCommand OkCommand { get; }

        public RelayCommand CancelCommand { get; }

        public RelayCommand UpCommand { get; }

        public RelayCommand<FolderViewModel> OpenFolderCommand { get; }

        /// <summary>
        /// Starts over for a new use of the browser: clears the selection and shows the top
        /// level of the account.
        /// </summary>
        public async Task ResetAsync(ItemBrowserOptions options)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));

            Result = null;
            ShareOptions = options.ShareOptions;
            ErrorMessage = null;
            selectedItems.Clear();
            Items.Clear();
            Path.Clear();
            RaiseSelectionChanged();

            actionProvider = Ioc.ServiceLocator.GetInstance<IItemActionProviderFactory>().GetProvider(options);
            filterProvider = Ioc.ServiceLocator.GetInstance<IItemFilterProviderFactory>().GetProvider(options);
            validator = new SelectedItemsValidator(options);

            var token = StartLoad();
            IsBusy = true;
            try
            {
                var top = await itemFetcher.GetTopFolderAsync(token);
                var rootItems = await itemFetcher.GetRootLevelItemsAsync(token);
                // A load cancelled while fetching stops here at the latest, before Path or Items
                // change.
                token.ThrowIfCancellationRequested();

                // With no top folder Path stays empty, so Up stays disabled and no folder counts
                // as the top.
                if (top != null)
                {
                    Path.Add(new FolderViewModel(top, this));
                }

                // Root items are flagged top level, so their folders get IsTopLevelFolder.
                await ShowItemsAsync(rootItems, true);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // A cancel is not treated as an error. Other failures are logged and their message
                // shown, and the cleared lists stay empty.
                loggingService.Error(ex, $"{LogPrefix} Unable to load the top level items.");
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsBusy = false;
                // CurrentFolder is computed from Path, so its change is raised by hand once the
                // load ends.
                RaisePropertyChanged(nameof(CurrentFolder));
            }
        }

        /// <summary>
        /// Shows the content of a folder: a child of the folder shown, or one of the folders on
        /// the path back up. The top folder shows the root level items.
        /// </summary>
        public async Task OpenFolderAsync(FolderViewModel folder)
        {
            // Ignores a null folder, a folder that cannot list children, and any call made before
            // ResetAsync.
            if (folder == null || !folder.CanGetChildren || options == null)
            {
                return;
            }

            var token = StartLoad();
            IsBusy = true;
            try
            {
                // The top folder is recognised by reference to Path[0], and it lists the root
                // level items instead of its own children.
                var isTop = Path.Count > 0 && ReferenceEquals(Path[0], folder);
                var children = isTop
                    ? await itemFetcher.GetRootLevelItemsAsync(token)
                    : await itemFetcher.GetChildrenAsync(folder.Folder, token);
                token.ThrowIfCancellationRequested();

                // A folder already on Path means going back up, and everything after it is
                // removed. Example: Path top, A, B, C with folder A leaves top, A. Any other
                // folder is appended as a child of the one shown.
                var index = Path.IndexOf(folder);
                if (index >= 0)
                {
                    while (Path.Count > index + 1)
                    {
                        Path.RemoveAt(Path.Count - 1);
                    }
                }
                else
                {
                    Path.Add(folder);
                }

                // An error from an earlier load is cleared only after this load's fetch succeeds.
                ErrorMessage = null;
                await ShowItemsAsync(children, isTop);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to load the children of {folder.Name}.");
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsBusy = false;
                RaisePropertyChanged(nameof(CurrentFolder));
            }
        }

        /// <summary>
        /// Validates the picked items; on success they become Result and the dialog is asked to
        /// close. A blocking result keeps the dialog open and is reported to the view.
        /// </summary>
        public async Task<bool> AcceptAsync()
        {
            var items = SelectedItems;

            // Before ResetAsync there is no validator, and the selection is accepted as it is.
            var validation = validator == null
                ? new ValidationResult { Result = ValidationResultType.Success }
                : await validator.ApplyValidationsAsync(items);

            // Any non-success result with text is reported, including results that still let the
            // items through.
            if (validation.Result != ValidationResultType.Success && !string.IsNullOrWhiteSpace(validation.Message))
            {
                Messenger.Current.Send(new ValidationErrorMessage(validation.Message, validation.Title), this);
            }

            if (validation.Result == ValidationResultType.Error)
            {
                return false;
            }

            Result = items;
            Messenger.Current.Send(new DialogCloseMessage(), this);
            return true;
        }

        private void ExecuteCancelCommand()
        {
            // Stops a running load, so its fetched items are not shown after the dialog closes.
            loadCancellation?.Cancel();
            Result = null;
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        /// <summary>
        /// Ticks or unticks an item. Folder and single-file uses keep at most one item ticked.
        /// </summary>
        private void ToggleSelection(IItemViewModel item)
        {
            // Items whose tick box is disabled or hidden cannot be toggled, even by message.
            if (item == null || !item.IsSelectEnabled || !item.IsSelectVisible)
            {
                return;
            }

            // Matched by item Id, not by view model, because showing a folder again creates new
            // view models for the same items.
            var existing = selectedItems.FirstOrDefault(i => i.Item.Id == item.Item.Id);
            if (existing != null)
            {
                selectedItems.Remove(existing);
                // Both are unticked, because the stored view model may come from an earlier
                // showing of the folder and the sender from the current one.
                existing.IsSelected = false;
                item.IsSelected = false;
            }
            else
            {
                // In single-pick uses, a new pick first unticks and drops every earlier one.
                if (IsSingleSelection)
                {
                    foreach (var other in selectedItems)
                    {
                        other.IsSelected = false;
                    }

                    selectedItems.Clear();
                }

                selectedItems.Add(item);
                item.IsSelected = true;
            }

            RaiseSelectionChanged();
        }

        /// <summary>
        /// Every other usage, and any call before ResetAsync, allows several picks.
        /// </summary>
        private bool IsSingleSelection =>
            options != null &&
            (options.ItemBrowserUsage == ItemBrowserUsage.RequestShare ||
             options.ItemBrowserUsage == ItemBrowserUsage.SaveToFolder ||
             options.ItemBrowserUsage == ItemBrowserUsage.Workflow);

        private async Task ShowItemsAsync(IEnumerable<Item> items, bool topLevel)
        {
            // A null list shows as empty; items that are neither Folder nor File are dropped.
            var viewModels = (items ?? Enumerable.Empty<Item>())
                .Select(CreateItemViewModel)
                .Where(vm => vm != null)
                .ToList();

            foreach (var folder in viewModels.OfType<FolderViewModel>())
            {
                folder.IsTopLevelFolder = topLevel;
            }

            // Filters run before actions, so actions are applied only to items that will be shown.
            var visible = filterProvider.ApplyFilters(viewModels).ToList();
            await actionProvider.ApplyActionsAsync(visible);

            // Items picked in another folder stay picked when their folder is shown again.
            for (var i = 0; i < visible.Count; i++)
            {
                // Example: item 7 was ticked in folder A. Opening A again finds it here, ticks the
                // new view model and stores it in place of the old one, so a later untick reaches
                // the one on screen.
                var picked = selectedItems.FindIndex(s => s.Item.Id == visible[i].Item.Id);
                if (picked >= 0)
                {
                    visible[i].IsSelected = true;
                    selectedItems[picked] = visible[i];
                }
            }

            Items.Clear();
            foreach (var viewModel in visible)
            {
                Items.Add(viewModel);
            }
        }

        private IItemViewModel CreateItemViewModel(Item item)
        {
            switch (item)
            {
                case Folder folder:
                    return new FolderViewModel(folder, this);
                case File file:
                    return new FileViewModel(file, this);
                default:
                    return null;
            }
        }

        private CancellationToken StartLoad()
        {
            loadCancellation?.Cancel();
            loadCancellation = new CancellationTokenSource();
            return loadCancellation.Token;
        }

        /// <summary>
        /// Called after every selection change, so the OK button and the bindings on HasSelection
        /// and SelectedItems follow the picked list.
        /// </summary>
        private void RaiseSelectionChanged()
        {
            RaisePropertyChanged(nameof(HasSelection));
            RaisePropertyChanged(nameof(SelectedItems));
            OkCommand.RaiseCanExecuteChanged();
        }
    }
}
