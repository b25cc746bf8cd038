/*
 * Backs the general options page by turning five of the base class's working copies (AutoConvert,
 * ConvertAboveMBs, AttachLinkToFiles, LinkExpiration and RequestExpiration) into bindable
 * properties. The three conversion choices and the threshold box are all views of just AutoConvert
 * and ConvertAboveMBs, so each change to them ends in RaiseConversionChanged, which refreshes them
 * together. A flag set by the view when the threshold box is emptied holds Save back, and Save and
 * Use defaults act on those same five settings.
 */
using System.Collections.Generic;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using Mitero.Wpf.Enumerations;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    /// <summary>
    /// General options page: when attachments are converted to links, the link icon, and how long
    /// shares and requests last.
    /// </summary>
    public class GeneralOptionsViewModel : OlpSettingViewModelBase
    {
        /// <summary>
        /// Set only by SetEmptyCondition and read only by CanExecuteSaveCommand; applying a mode, a
        /// valid threshold or the defaults clears it.
        /// </summary>
        private bool isThresholdEmpty;

        public GeneralOptionsViewModel()
        {
            // The two lists differ only in the flag passed to GetValidExpirations: false for
            // shares, true for requests.
            ShareExpirationOptions = NamedEnums.FileExpirationForever.GetValidExpirations(false);
            RequestExpirationOptions = NamedEnums.FileExpirationForever.GetValidExpirations(true);
        }

        /// <summary>
        /// Both settings must be configurable, because every conversion mode writes AutoConvert and
        /// two of the modes also write ConvertAboveMBs.
        /// </summary>
        public bool CanEditConversion => SettingsProvider.OutlookSettings.AutoConvert.CanConfigure && SettingsProvider.OutlookSettings.ConvertAboveMBs.CanConfigure;

        public bool CanEditShowIcon => SettingsProvider.OutlookSettings.AttachLinkToFiles.CanConfigure;

        public bool CanEditShareExpiration => SettingsProvider.OutlookSettings.LinkExpiration.CanConfigure;

        public bool CanEditRequestExpiration => SettingsProvider.OutlookSettings.RequestExpiration.CanConfigure;

        /// <summary>
        /// Auto-convert off means only chosen files are converted; on with a threshold of 0 means
        /// every attachment is converted.
        /// </summary>
        public AttachmentConversionMode ConversionMode
        {
            get
            {
                if (!(bool)AutoConvert.Value)
                {
                    return AttachmentConversionMode.None;
                }

                // Only a value above 0 counts as a threshold, so a stored negative value also
                // reads as All.
                return (int)ConvertAboveMBs.Value > 0 ? AttachmentConversionMode.Threshold : AttachmentConversionMode.All;
            }
            set
            {
                switch (value)
                {
                    case AttachmentConversionMode.None:
                        // Only AutoConvert is turned off and the threshold is kept, so a threshold
                        // of 10 comes back as 10 when Threshold is chosen again.
                        AutoConvert = AutoConvert.Set(false);
                        break;
                    case AttachmentConversionMode.All:
                        AutoConvert = AutoConvert.Set(true);
                        // All is stored as a threshold of 0, which drops any threshold chosen
                        // before.
                        ConvertAboveMBs = ConvertAboveMBs.Set(0);
                        break;
                    case AttachmentConversionMode.Threshold:
                        AutoConvert = AutoConvert.Set(true);
                        // Coming from All, the threshold is 0 and would read back as All, so the
                        // default is stored to make the mode read back as Threshold.
                        if ((int)ConvertAboveMBs.Value <= 0)
                        {
                            ConvertAboveMBs = ConvertAboveMBs.Set(OutlookAccountSettings.DEFAULT_CONVERT_ABOVE_MBS);
                        }
                        break;
                }

                // After any mode choice a Threshold mode always has a positive value, so an
                // earlier emptied box no longer blocks Save.
                isThresholdEmpty = false;
                RaiseConversionChanged();
            }
        }

        public bool ConvertAll
        {
            get => ConversionMode == AttachmentConversionMode.All;
            // Setting false is ignored and only setting true applies a mode, so the choice being
            // left cannot change the mode.
            set { if (value) ConversionMode = AttachmentConversionMode.All; }
        }

        public bool ConvertThreshold
        {
            get => ConversionMode == AttachmentConversionMode.Threshold;
            set { if (value) ConversionMode = AttachmentConversionMode.Threshold; }
        }

        public bool ConvertChosen
        {
            get => ConversionMode == AttachmentConversionMode.None;
            set { if (value) ConversionMode = AttachmentConversionMode.None; }
        }

        /// <summary>
        /// The threshold in megabytes as typed; text that is not a positive number is ignored.
        /// </summary>
        public string ThresholdText
        {
            // Any value other than a positive threshold shows as an empty box, so All mode, with
            // its threshold of 0, shows no number.
            get => (int)ConvertAboveMBs.Value > 0 ? ((int)ConvertAboveMBs.Value).ToString() : string.Empty;
            set
            {
                // A valid number also turns AutoConvert on, making the mode Threshold; for
                // example, "25" stores 25 MB, while "0", "-3" or "abc" leave every value as it
                // was.
                if (int.TryParse(value, out var megabytes) && megabytes > 0)
                {
                    ConvertAboveMBs = ConvertAboveMBs.Set(megabytes);
                    AutoConvert = AutoConvert.Set(true);
                    isThresholdEmpty = false;
                    RaiseConversionChanged();
                }
            }
        }

        public bool ShowIcon
        {
            get => (bool)AttachLinkToFiles.Value;
            set
            {
                // The result of Set is assigned back to the working copy; the stored settings
                // change only in Save.
                AttachLinkToFiles = AttachLinkToFiles.Set(value);
                RaisePropertyChanged(nameof(ShowIcon));
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<NamedEnumValue<Expiration>> ShareExpirationOptions { get; }

        public IEnumerable<NamedEnumValue<Expiration>> RequestExpirationOptions { get; }

        public Expiration SelectedShareExpiration
        {
            get => (Expiration)LinkExpiration.Value;
            set
            {
                LinkExpiration = LinkExpiration.Set(value);
                RaisePropertyChanged(nameof(SelectedShareExpiration));
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public Expiration SelectedRequestExpiration
        {
            get => (Expiration)RequestExpiration.Value;
            set
            {
                RequestExpiration = RequestExpiration.Set(value);
                RaisePropertyChanged(nameof(SelectedRequestExpiration));
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The page holds the defaults only when none of the five settings it edits has a local
        /// value; any local value enables Use defaults.
        /// </summary>
        protected override bool IsDefault =>
            !AutoConvert.IsLocal &&
            !ConvertAboveMBs.IsLocal &&
            !AttachLinkToFiles.IsLocal &&
            !LinkExpiration.IsLocal &&
            !RequestExpiration.IsLocal;

        /// <summary>
        /// Called by the view when the threshold box is emptied: saving waits for a number while
        /// the threshold choice is selected.
        /// </summary>
        public void SetEmptyCondition()
        {
            isThresholdEmpty = true;
            SaveCommand.RaiseCanExecuteChanged();
        }

        protected override bool CanExecuteSaveCommand()
        {
            // Save is blocked only when the box has been emptied and the mode is Threshold; with
            // None or All an empty box does not matter.
            return !(isThresholdEmpty && ConversionMode == AttachmentConversionMode.Threshold);
        }

        protected override bool Save()
        {
            SettingsProvider.OutlookSettings.AutoConvert = AutoConvert;
            SettingsProvider.OutlookSettings.ConvertAboveMBs = ConvertAboveMBs;
            SettingsProvider.OutlookSettings.AttachLinkToFiles = AttachLinkToFiles;
            SettingsProvider.OutlookSettings.LinkExpiration = LinkExpiration;
            SettingsProvider.OutlookSettings.RequestExpiration = RequestExpiration;
            // The five copies are assigned first and then persisted with one Save call; returning
            // true lets the base class log the event and close the page.
            SettingsProvider.OutlookSettings.Save();

            return true;
        }

        protected override void ResetToDefault()
        {
            AutoConvert = SettingsProvider.OutlookSettings.AutoConvert.Reset();
            ConvertAboveMBs = SettingsProvider.OutlookSettings.ConvertAboveMBs.Reset();
            AttachLinkToFiles = SettingsProvider.OutlookSettings.AttachLinkToFiles.Reset();
            LinkExpiration = SettingsProvider.OutlookSettings.LinkExpiration.Reset();
            RequestExpiration = SettingsProvider.OutlookSettings.RequestExpiration.Reset();
            // Cleared because the reset values replace whatever was in the threshold box.
            isThresholdEmpty = false;

            RaiseConversionChanged();
            RaisePropertyChanged(nameof(ShowIcon));
            RaisePropertyChanged(nameof(SelectedShareExpiration));
            RaisePropertyChanged(nameof(SelectedRequestExpiration));
        }

        protected override void SendEventToPendo(OptionsEventResult saveOption)
        {
            var properties = new Dictionary<object, object>
            {
                { "AutoConvert", AutoConvert.Value },
                { "ConvertAboveMBs", ConvertAboveMBs.Value },
                { "AttachLinkToFiles", AttachLinkToFiles.Value },
                { "LinkExpiration", LinkExpiration.Value },
                { "RequestExpiration", RequestExpiration.Value }
            };
            analyticsService.LogEvent(analyticsService.Events.Options.SaveOptions(OptionsEventCategory.General, saveOption, properties));
        }

        private void RaiseConversionChanged()
        {
            // ThresholdText is included because the box shows empty for every mode except a
            // positive threshold, and Save's state depends on the mode.
            RaisePropertyChanged(nameof(ConversionMode));
            RaisePropertyChanged(nameof(ConvertAll));
            RaisePropertyChanged(nameof(ConvertThreshold));
            RaisePropertyChanged(nameof(ConvertChosen));
            RaisePropertyChanged(nameof(ThresholdText));
            UseDefaultsCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }
    }
}
