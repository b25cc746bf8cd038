/*
 * Backs the link-insertion options page, where the user chooses between a banner and a text link,
 * edits the two mask texts for sent and requested links, and picks the culture whose default texts
 * fill those masks. Edits go into local copies (UseBanner, SendMask, RequestMask). They reach the
 * settings stores only when Save finds that both texts pass the two-'#' check. The same check
 * drives per-field errors through IDataErrorInfo. The isInternalSet flag separates assignments
 * made during construction and reset from user edits, and only user edits can trigger the
 * culture-change warning and text replacement.
 */
using Mitero.Extensions;
using Mitero.Localization;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Wpf.Views.MessageBox;

using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight.Command;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    public class LinkInsertionOptionsViewModel : OlpSettingViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Matches when some line holds exactly two '#' characters: the group captures the first
        /// '#', then the rest of the line may hold exactly one more. With Multiline, ^ and $ bind
        /// to each line and '.' stops at line breaks. For example "Click #here# now" matches, while
        /// "Click #here" (one) and "#a#b#" (three) do not.
        /// </summary>
        private static readonly Regex HashRegex = new Regex(@"^(?:(?!#).)*(#)(?:(?!\1).)*\1(?:(?!\1).)*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private readonly Services.ICultureService cultureService;
        /// <summary>
        /// Set once the user accepts the culture-change warning, so later culture changes on this
        /// instance replace the texts without asking again.
        /// </summary>
        private bool preventCultureChangeWarning = false;
        private bool canEditAttachMask;
        /// <summary>
        /// True while the constructor or ResetToDefault assigns values; setters then skip writing
        /// UseBanner and skip the culture warning and text replacement. It starts true so the
        /// constructor's assignments count as internal.
        /// </summary>
        private bool isInternalSet = true;
        private CultureInfo selectedBannerCulture;
        private bool isCultureSelectionEnabled;

        /// <summary>
        /// Reports defaults only when none of UseBanner, SendMask and RequestMask reports IsLocal
        /// and the selected culture equals the culture service's current resource culture.
        /// </summary>
        protected override bool IsDefault
            => !UseBanner.IsLocal && !SendMask.IsLocal && !RequestMask.IsLocal && SelectedBannerCulture == cultureService.CurrentResourceCulture;

        public IDictionary<CultureInfo, string> CultureList { get; }

        /// <summary>
        /// These read the stored settings, not the local copies, so they reflect what may be
        /// configured rather than pending edits.
        /// </summary>
        public bool CanEditAttachmentPreferences => SettingsProvider.OutlookSettings.UseBanner.CanConfigure;

        public bool CanEditRequestMask => SettingsProvider.OutlookSettings.RequestMask.CanConfigure;

        public bool IsRequestTextEnabled => SettingsProvider.OutlookSettings.RequestMask.CanConfigure;

        /// <summary>
        /// DisplayBanner and DisplayTextLink are opposite views of the single UseBanner flag, so
        /// setting one to true implies the other is false without extra state.
        /// </summary>
        public bool DisplayBanner
        {
            get => UseBanner.Value;
            set
            {
                // Writes UseBanner only for user edits; an internal set just raises the
                // notifications.
                if(!isInternalSet)
                    UseBanner = UseBanner.Set(value);
                RaisePropertyChanged(() => DisplayBanner);
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool DisplayTextLink
        {
            get => !UseBanner.Value;
            set
            {
                if (!isInternalSet)
                    UseBanner = UseBanner.Set(!value);
                // The attach text is editable only when the text link is chosen and SendMask can
                // be configured; this is recomputed on every set, including when the value is
                // false.
                CanEditAttachMask = SendMask.CanConfigure && value;
                RaisePropertyChanged(() => DisplayTextLink);
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public string AttachText
        {
            get => SendMask.Value;
            set
            {
                // Each edit replaces SendMask with the result of Set, and the save command is
                // refreshed so its availability is re-queried after the text changes.
                SendMask = SendMask.Set(value);
                SaveCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => AttachText);
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }
        public bool CanEditAttachMask
        {
            get => canEditAttachMask;
            set => Set(ref canEditAttachMask, value);
        }
        public string RequestText
        {
            get => RequestMask.Value;
            set
            {
                RequestMask = RequestMask.Set(value);
                SaveCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => RequestText);
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }
        public CultureInfo SelectedBannerCulture
        {
            get => selectedBannerCulture;
            set
            {
                // Internal assignments just store the value, with no warning dialog and no
                // replacement of the mask texts.
                if (isInternalSet)
                {
                    Set(ref selectedBannerCulture, value);
                    return;
                }
                // If the user cancels the warning, the field keeps its old culture and no
                // notification is raised.
                if (ShouldUpdateLanguage())
                {
                    Set(ref selectedBannerCulture, value);
                    UseDefaultsCommand.RaiseCanExecuteChanged();
                    // Accepting a new culture overwrites each configurable mask with that
                    // culture's default text through the public setters, so the local copies,
                    // commands and notifications all update and any typed text is lost. For
                    // example, a custom "Get #files#" becomes the new culture's DefaultSendText
                    // resource.
                    if(SendMask.CanConfigure)
                        AttachText = SelectedBannerCulture.GetLocalizedResource("DefaultSendText");
                    if (RequestMask.CanConfigure)
                        RequestText = SelectedBannerCulture.GetLocalizedResource("DefaultRequestText");
                }
            }
        }
        public bool IsCultureSelectionEnabled
        {
            get => isCultureSelectionEnabled;
            set => Set(ref isCultureSelectionEnabled, value);
        }
        private bool ShouldUpdateLanguage()
        {
            // The warning appears only before it has been accepted once, and only when at least
            // one of BannerHTML, RequestMask or SendMask is set and configurable in the stored
            // settings. Otherwise the change proceeds silently. && binds tighter than ||, so each
            // IsSet/CanConfigure pair is tested as a unit.
            if (!preventCultureChangeWarning && (SettingsProvider.OutlookSettings.BannerHTML.IsSet && SettingsProvider.OutlookSettings.BannerHTML.CanConfigure
                ||SettingsProvider.OutlookSettings.RequestMask.IsSet && SettingsProvider.OutlookSettings.RequestMask.CanConfigure
                ||SettingsProvider.OutlookSettings.SendMask.IsSet && SettingsProvider.OutlookSettings.SendMask.CanConfigure))
            {
                var model = new MessageBoxHost(new MessageBoxViewModel()
                {
                    MessageHeaderText = Localized.LinkLanguageChangedTitle,
                    MessageText =  Localized.LinkLanguageChangedText,
                    Buttons = MessageBoxButtonType.OkCancel,
                    MessageIcon = MessageBoxIconType.WarningOrange
                });
                // Only OK accepts; any other result leaves the culture unchanged, and the warning
                // will appear again on the next attempt.
                if (model.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    preventCultureChangeWarning = true;
                    return true;
                }
                return false;
            }
            return true;
        }
        public LinkInsertionOptionsViewModel()
        {
            // The culture service must be resolved before SelectedBannerCulture and IsDefault use
            // it.
            cultureService = Ioc.ServiceLocator.GetInstance<Services.ICultureService>();
            CultureList = cultureService.AvailableCultures;
            IsCultureSelectionEnabled = RequestMask.CanConfigure || BannerHTML.CanConfigure || SendMask.CanConfigure;
            // When no culture-dependent setting can be configured, the stored banner culture is
            // ignored and the current resource culture is used; otherwise a null stored culture
            // also falls back to it.
            SelectedBannerCulture = IsCultureSelectionEnabled ? (SettingsProvider.PluginSettings.BannerResourceCulture ?? cultureService.CurrentResourceCulture) : cultureService.CurrentResourceCulture;
            // Computed here because DisplayTextLink's setter, which normally keeps it current, is
            // not run during construction.
            CanEditAttachMask = SendMask.CanConfigure && DisplayTextLink;
            // Cleared last so every assignment above counted as internal; from here on, setters
            // treat changes as user edits.
            isInternalSet = false;
        }

        protected override bool Save()
        {
            // Both texts are checked even if a mask cannot be configured. Failing either shows the
            // missing-hash dialog and returns false before anything is written.
            if (!ValidateLinkText(AttachText) || !ValidateLinkText(RequestText))
            {
                var view = new MissingHashView(new MessageBoxViewModel { MessageIcon = MessageBoxIconType.WarningRed });
                var validationModel = new MessageBoxHost(view.ViewModel) { View = view, Text = Localized.MissingHashMark };
                validationModel.ShowDialog();
                return false;
            }

            // UseBanner is copied unconditionally. Each mask is copied only when its text differs
            // from the stored value and the mask is configurable.
            SettingsProvider.OutlookSettings.UseBanner = UseBanner;

            if (AttachText != SettingsProvider.OutlookSettings.SendMask.Value && SendMask.CanConfigure)
            {
                SettingsProvider.OutlookSettings.SendMask = SendMask;
            }
            if (RequestText != SettingsProvider.OutlookSettings.RequestMask.Value && RequestMask.CanConfigure)
            {
                SettingsProvider.OutlookSettings.RequestMask = RequestMask;
            }
            if (SelectedBannerCulture != SettingsProvider.PluginSettings.BannerResourceCulture)
            {
                SettingsProvider.PluginSettings.BannerResourceCulture = SelectedBannerCulture;
            }
            // Both stores are saved after all assignments, so the banner choice, mask texts and
            // culture are persisted together.
            SettingsProvider.OutlookSettings.Save();
            SettingsProvider.PluginSettings.Save();
            return true;
        }

        protected override void ResetToDefault()
        {
            // Marks the following assignments as internal so the culture setter neither prompts
            // nor overwrites the freshly reset mask texts.
            isInternalSet = true;
            // Reset values come from the stored settings and replace the local copies directly,
            // bypassing the property setters, so notifications for the bound properties are raised
            // by hand.
            UseBanner = SettingsProvider.OutlookSettings.UseBanner.Reset();
            RaisePropertyChanged(() => DisplayBanner);
            RaisePropertyChanged(() => DisplayTextLink);

            SendMask = SettingsProvider.OutlookSettings.SendMask.Reset();
            RaisePropertyChanged(() => AttachText);
            // Recomputed by hand because DisplayTextLink's setter is not run here.
            CanEditAttachMask = SendMask.CanConfigure && DisplayTextLink;

            RequestMask = SettingsProvider.OutlookSettings.RequestMask.Reset();
            RaisePropertyChanged(() => RequestText);
            SelectedBannerCulture = cultureService.CurrentResourceCulture;
            isInternalSet = false;
        }

        protected override void SendEventToPendo(OptionsEventResult saveOption)
        {
            // Only the banner choice and selected culture are reported with the save outcome; the
            // mask texts are not included.
            var options = new Dictionary<object, object>
            {
                {nameof(UseBanner), UseBanner.Value },
                {nameof(SelectedBannerCulture), SelectedBannerCulture }
            };
            analyticsService.LogEvent(analyticsService.Events.Options.SaveOptions(OptionsEventCategory.InsertLink, saveOption, options));
        }

        /// <summary>
        /// Returns true only when HashRegex finds a line with exactly two '#'.
        /// </summary>
        private bool ValidateLinkText(string textToValidate)
        {
            var match = HashRegex.Match(textToValidate);
            return match.Success;
        }

        /// <summary>
        /// No object-level error is reported; validation happens per property through the indexer.
        /// </summary>
        string System.ComponentModel.IDataErrorInfo.Error => null;

        string System.ComponentModel.IDataErrorInfo.this[string columnName]
        {
            get
            {
                string result = null;

                // Only AttachText and RequestText are validated; any other name returns null,
                // meaning no error. Because Save applies the same rule, a field shown without an
                // error also passes Save's check.
                switch (columnName)
                {
                    case "AttachText":
                        if (!ValidateLinkText(AttachText))
                            result = Localized.MaskTextInstructions;
                        break;
                    case "RequestText":
                        if (!ValidateLinkText(RequestText))
                            result = Localized.MaskTextInstructions;
                        break;
                }
                return result;
            }
        }
    }
}
