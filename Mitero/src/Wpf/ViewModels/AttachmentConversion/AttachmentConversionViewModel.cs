/*
 * Lets the user pick how attachments turn into links, and writes the choice to the Outlook
 * settings. The constructor maps the two stored settings, AutoConvert and ConvertAboveMBs, onto
 * one of three modes. The three bool properties are radio-button views of that mode. Save maps the
 * mode back to the two settings, logs an analytics event and asks the host to close through
 * DialogCloseMessage, with this view model as token.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.AttachmentConversion
{
    /// <summary>
    /// Shown once when large attachments are added: the user picks whether attachments become
    /// links always, above a size, or only when chosen. Save writes the two settings.
    /// </summary>
    public class AttachmentConversionViewModel : ViewModelBase
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly IAnalyticsService analyticsService;
        private AttachmentConversionMode conversionMode;
        private int thresholdMBs;

        public AttachmentConversionViewModel()
        {
            settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            analyticsService = Ioc.ServiceLocator.GetInstance<IAnalyticsService>();

            var settings = settingsProvider.OutlookSettings;
            // Read before the mode is picked, so a stored threshold of 0 or less means convert all
            // when AutoConvert is on. Example: AutoConvert true with 0 gives All; AutoConvert true
            // with 5 gives Threshold.
            thresholdMBs = (int)settings.ConvertAboveMBs.Value;
            if (!(bool)settings.AutoConvert.Value)
            {
                conversionMode = AttachmentConversionMode.None;
            }
            else
            {
                conversionMode = thresholdMBs > 0 ? AttachmentConversionMode.Threshold : AttachmentConversionMode.All;
            }

            // A non-positive threshold is replaced only after the mode is chosen. The field then
            // shows the default if the user switches to Threshold, and the mode already read is
            // not changed.
            if (thresholdMBs <= 0)
            {
                thresholdMBs = OutlookAccountSettings.DEFAULT_CONVERT_ABOVE_MBS;
            }

            // Save is blocked only in Threshold mode with a threshold of 0 or less.
            SaveCommand = new RelayCommand(ExecuteSaveCommand, () => ConversionMode != AttachmentConversionMode.Threshold || ThresholdMBs > 0);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
        }

        public AttachmentConversionMode ConversionMode
        {
            get => conversionMode;
            set
            {
                // One mode change flips all three bool views at once, so each must be raised to
                // keep the radio buttons in step.
                Set(ref conversionMode, value);
                RaisePropertyChanged(nameof(ConvertAll));
                RaisePropertyChanged(nameof(ConvertThreshold));
                RaisePropertyChanged(nameof(ConvertChosen));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ConvertAll
        {
            get => ConversionMode == AttachmentConversionMode.All;
            // A false value is ignored; the mode changes only when another option is set true.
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

        public int ThresholdMBs
        {
            get => thresholdMBs;
            set
            {
                Set(ref thresholdMBs, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand SaveCommand { get; }

        public RelayCommand CancelCommand { get; }

        private void ExecuteSaveCommand()
        {
            var settings = settingsProvider.OutlookSettings;
            var autoConvert = ConversionMode != AttachmentConversionMode.None;
            // Threshold mode saves the chosen size. All saves 0, which the constructor reads back
            // as All.
            var threshold = ConversionMode == AttachmentConversionMode.Threshold ? ThresholdMBs : 0;

            settings.AutoConvert = settings.AutoConvert.Set(autoConvert);
            // With conversion off, ConvertAboveMBs keeps its stored value.
            if (autoConvert)
            {
                settings.ConvertAboveMBs = settings.ConvertAboveMBs.Set(threshold);
            }

            settings.Save();

            if (!autoConvert)
            {
                analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.Manual));
            }
            else if (threshold > 0)
            {
                analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.OverSize,
                    new Dictionary<object, object> { { ShareOptionsEventItemsName.ConvertThreshold, threshold } }));
            }
            else
            {
                analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.Always));
            }

            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        private void ExecuteCancelCommand()
        {
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }
    }
}
