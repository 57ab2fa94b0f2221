using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.ViewModel;
using CommonServiceLocator;
using Unity;
using Midarel.A2A.Infrastructure.Behaviors;
using Midarel.A2A.Manager;
using Midarel.A2A.Models;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// メインウィンドウのメニューViewModel: open a settings file, open the calculation-setting and
    /// output windows, exit.
    /// </summary>
    public class MainMenuBarViewModel : NotificationObject
    {
        private ISelectionSettings settings;
        private IUserSetting userSetting;

        private DelegateCommand openCommand;
        private DelegateCommand<object> calculationSettingCommand;
        private DelegateCommand<object> outputCommand;
        private DelegateCommand exitCommand;

        public MainMenuBarViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;
            this.OpenFileRequest = new InteractionRequest<OpenFileDialogConfirmation>();
            this.OpenErrorRequest = new InteractionRequest<MessageConfirmation>();
        }

        /// <summary>
        /// 開くダイアログ
        /// </summary>
        public InteractionRequest<OpenFileDialogConfirmation> OpenFileRequest { get; private set; }

        /// <summary>
        /// 読込失敗ダイアログ
        /// </summary>
        public InteractionRequest<MessageConfirmation> OpenErrorRequest { get; private set; }

        /// <summary>
        /// 開く: reads the settings file chosen and installs it in place of the current settings.
        /// </summary>
        public ICommand OpenCommand
        {
            get { return this.openCommand ?? (this.openCommand = new DelegateCommand(this.ExecuteOpenCommand)); }
        }

        /// <summary>
        /// 計算設定 (parameter = owner Window)
        /// </summary>
        public ICommand CalculationSettingCommand
        {
            get { return this.calculationSettingCommand ?? (this.calculationSettingCommand = new DelegateCommand<object>(o => this.ShowWindow("CalculationSettingView", o))); }
        }

        /// <summary>
        /// 出力 (parameter = owner Window)
        /// </summary>
        public ICommand OutputCommand
        {
            get { return this.outputCommand ?? (this.outputCommand = new DelegateCommand<object>(o => this.ShowWindow("OutputView", o))); }
        }

        /// <summary>
        /// 終了
        /// </summary>
        public ICommand ExitCommand
        {
            get { return this.exitCommand ?? (this.exitCommand = new DelegateCommand(() => Application.Current.Shutdown())); }
        }

        private void ExecuteOpenCommand()
        {
            this.OpenFileRequest.Raise(new OpenFileDialogConfirmation(), conf =>
                {
                    if (!conf.Confirmed)
                    {
                        return;
                    }
                    SelectionSettings newSettings = new SelectionSettingsManager().Read(conf.FileName);
                    if (newSettings == null)
                    {
                        this.OpenErrorRequest.Raise(new MessageConfirmation());
                        return;
                    }
                    this.settings.UpdateSettings(newSettings);
                    // The file opened becomes the one Save writes to.
                    this.userSetting.SettingFilePath = conf.FileName;
                    this.userSetting.IsChanges = false;
                });
        }

        /// <summary>
        /// Shows the window registered under the name given (MainModule) as a dialog of the owner.
        /// </summary>
        private void ShowWindow(string name, object owner)
        {
            try
            {
                IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();
                Window window = container.Resolve<object>(name) as Window;
                window.Owner = owner as Window;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Trace.Write(ex);
            }
        }
    }
}
