/*
 * Options for a new workflow: message, due date, whether to restart on a new version, and workflow
 * type. Due starts 30 days after construction time. DueDateIsValid accepts only dates strictly
 * after today and no more than MaxDaysInFuture days ahead. Changes to Due or WorkflowType re-raise
 * DueDateIsValid and CanRestartOnNewVersion, which depend on them.
 */
using System;
using GalaSoft.MvvmLight;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.Workflows
{
    public class WorkflowOptionsViewModel : ViewModelBase
    {
        public const int MaxDaysInFuture = 365;

        private string message;
        private DateTime? due = DateTime.Now.AddDays(30);
        /// <summary>
        /// Defaults to true whatever the workflow type is; CanRestartOnNewVersion only reports
        /// whether the option applies.
        /// </summary>
        private bool restartOnNewVersion = true;
        private WorkflowType workflowType;

        public string Message
        {
            get => this.message;
            set => this.Set(nameof(message), ref message, value);
        }

        public DateTime? Due
        {
            get => this.due;
            set
            {
                if (this.Set(nameof(Due), ref this.due, value))
                {
                    this.RaisePropertyChanged(nameof(DueDateIsValid));
                }
            }
        }

        public bool RestartOnNewVersion
        {
            get => this.restartOnNewVersion;
            set
            {
                this.Set(nameof(RestartOnNewVersion), ref this.restartOnNewVersion, value);
            }
        }

        public bool CanRestartOnNewVersion => this.WorkflowType == WorkflowType.BuiltIn;

        public WorkflowType WorkflowType
        {
            get => this.workflowType;
            set
            {
                if (this.Set(nameof(WorkflowType), ref this.workflowType, value))
                {
                    this.RaisePropertyChanged(nameof(CanRestartOnNewVersion));
                }
            }
        }

        /// <summary>
        /// Compares calendar dates only and ignores the time of day. Today fails and tomorrow
        /// passes; today plus 365 days passes and today plus 366 fails.
        /// </summary>
        public bool DueDateIsValid =>
            this.Due.HasValue && this.Due.Value.Date > DateTime.Today &&
            this.Due.Value.Date <= DateTime.Today.AddDays(MaxDaysInFuture);
    }
}
