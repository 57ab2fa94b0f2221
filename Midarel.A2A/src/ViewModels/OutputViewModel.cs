/*
 * Drives the output step: it exposes the user's Excel and print output settings, tracks whether
 * they have changed, and runs the report. Changes on either setting object come through one
 * handler, which marks local changes and re-raises the enabled flags and CanSubmit. Running the
 * report command first asks for a folder when Excel output is included. It then fills in the
 * shared process setting and opens a process window modally over TargetView.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Midarel.A2A.Framework;
using Midarel.A2A.Views;
using Midarel.A2A.Properties;
using Midarel.A2A.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Midarel.A2A.Infrastructure.Behaviors;
using CommonServiceLocator;
using Unity;
using System.Windows.Controls;
using Microsoft.Practices.Prism.ViewModel;
using System.Linq.Expressions;

namespace Midarel.A2A.ViewModels
{
    public class OutputViewModel : NotificationObject, IView
    {
        private ISelectionSettings settings;
        private IUserSetting userSetting;

        public OutputViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;

            // ExcelOutputSetting is the same object as userSetting.OutputExcel, so the OutputPath
            // written by the command is also visible through this property. Subscribing to both
            // settings routes every change into OnOutputSettingPropertyChanged.
            ExcelOutputSetting = this.userSetting.OutputExcel;
            ExcelOutputSetting.PropertyChanged += OnOutputSettingPropertyChanged;

            PrintOutputSetting = this.userSetting.OutputPrint;
            PrintOutputSetting.PropertyChanged += OnOutputSettingPropertyChanged;
            FolderBrowserRequest = new InteractionRequest<FolderBrowserDialogConfirmation>();
        }

        #region IView 成员
        public FrameworkElement TargetView
        {
            get;
            set;
        }
        #endregion

        public OutputSetting ExcelOutputSetting { get; private set; }

        public OutputSetting PrintOutputSetting { get; private set; }

        public bool IsExcelEnabled
        {
            get { return ExcelOutputSetting.IsOutputContain; }
        }

        public bool IsPrintEnabled
        {
            get { return PrintOutputSetting.IsOutputContain; }
        }

        /// <summary>
        /// True when at least one output is included: Excel off and print on gives true, while both
        /// off gives false.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                return ExcelOutputSetting.IsOutputContain || PrintOutputSetting.IsOutputContain;
            }
        }

        /// <summary>
        /// Set by the handler for four named property changes and never cleared in this class.
        /// </summary>
        private bool hasLocalChanges;
        public bool HasChanges
        {
            get
            {
                return hasLocalChanges;
            }
        }

        private DelegateCommand outputReportCommand;
        public ICommand OutputReportCommand
        {
            get
            {
                if (outputReportCommand == null)
                {
                    outputReportCommand = new DelegateCommand(ExecuteOutputReportCommand, CanExecuteOutputReportCommand);
                }
                return outputReportCommand;
            }
        }

        void ExecuteOutputReportCommand()
        {
            // Clearing the path first means a cancelled dialog leaves it empty, so the check below
            // stops the report instead of reusing an earlier folder.
            userSetting.OutputExcel.OutputPath = string.Empty;
            if (ExcelOutputSetting.IsOutputContain)
            {
                FolderBrowserRequest.Raise(new FolderBrowserDialogConfirmation(), (conf) =>
                {
                    if (!conf.Confirmed)
                    {
                        return;
                    }
                    userSetting.OutputExcel.OutputPath = conf.SelectedPath;
                });
                // This sees the chosen path only if the callback above has already run by the time
                // Raise returns.
                if (string.IsNullOrEmpty(userSetting.OutputExcel.OutputPath))
                {
                    return;
                }
            }

            OutputReport();
        }

        bool CanExecuteOutputReportCommand()
        {
            // Always true, so the command never disables itself; CanSubmit is exposed separately
            // for bindings.
            return true;
        }

        public InteractionRequest<FolderBrowserDialogConfirmation> FolderBrowserRequest { get; private set; }


        void OnOutputSettingPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Selection")
            {
                hasLocalChanges = true;
                RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "PsychrometricChart")
            {
                hasLocalChanges = true;
                RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "Appearance")
            {
                hasLocalChanges = true;
                RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "Calculation")
            {
                hasLocalChanges = true;
                RaisePropertyChanged(() => this.CanSubmit);
            }

            // These are raised for any property change, named above or not, so bindings on the
            // enabled flags follow each setting's IsOutputContain.
            RaisePropertyChanged(() => this.IsExcelEnabled);
            RaisePropertyChanged(() => this.IsPrintEnabled);
            RaisePropertyChanged(() => this.CanSubmit);
        }

        void OutputReport()
        {
            // The window type and visibility flag are written to the shared user setting before
            // the process view is resolved and shown.
            userSetting.ProcessSetting.ProcessWindowType = typeof(OutputReportView);
            userSetting.ProcessSetting.IsAfterVisible = true;

            IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var view = container.Resolve(typeof(ProcessView)) as Window;
            // TargetView must already hold a Window here, or this cast throws; ShowDialog blocks
            // until the process view closes.
            view.Owner = (Window)this.TargetView;
            view.ShowDialog();
        }
    }
}
