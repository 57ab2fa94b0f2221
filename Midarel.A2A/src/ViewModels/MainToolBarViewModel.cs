/*
 * Tool bar view model that runs the New, Save, Export (Appearance) and Print preview commands
 * against the shared selection settings and user settings. Each command asks the view for
 * confirmation or a file name through an InteractionRequest, then resolves what it needs from the
 * Unity container through the service locator. Saving writes the settings object to an XML path
 * held in userSetting. The view model also tracks whether a model is selected by listening to the
 * settings and to the current Selection object. When the settings report "DeletePropertyChanged"
 * and then "UpdateSetting", it moves that listener from the old Selection to the new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Midarel.A2A.Common;
using Midarel.A2A.Models;
using Midarel.A2A.Infrastructure.Behaviors;
using CommonServiceLocator;
using Unity;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Diagnostics;
using Midarel.A2A.Manager;
using Midarel.A2A.Views;
using Midarel.A2A.Utilities;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// 工具栏ViewModel.
    /// </summary>
    public class MainToolBarViewModel: NotificationObject
    {
       
        #region 字段

        /// <summary>
        /// 选择申请书数据上下文.
        /// </summary>
        private ISelectionSettings settings;

        /// <summary>
        /// 用户设置数据对象数据上下文.
        /// </summary>
        private IUserSetting userSetting;

        /// <summary>
        /// 新建命令.
        /// </summary>
        private DelegateCommand newCommand;
 
        /// <summary>
        /// 保存命令.
        /// </summary>
        private DelegateCommand saveCommand;

        /// <summary>
        /// 导出命令.
        /// </summary>
        private DelegateCommand appearanceCommand;

        /// <summary>
        /// 打印命令.
        /// </summary>
        private DelegateCommand<object> previewCommand;
        #endregion

 

        #region 构造

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="settings">选择申请数据上下文.</param>
        /// <param name="userSetting">用户设置数据上下文.</param>
        public MainToolBarViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            // Both dependencies are kept for the object's whole life. The constructor subscribes
            // to settings.Selection, so Selection must already be non-null when this runs.
            this.settings = settings;
            this.userSetting = userSetting;
            
            //New
            NewFileInformationRequest = new InteractionRequest<MessageConfirmation>();
            //Save
            SaveFileRequest = new InteractionRequest<SaveFileDialogConfirmation>();
            SaveCompleteInformationRequest = new InteractionRequest<MessageConfirmation>();
            //Export
            AppearanceErrorRequest = new InteractionRequest<MessageConfirmation>();
            
            //创建事件
            this.settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
            //选择申请书
            this.settings.Selection.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnSelectDataPropertyChanged);
        }
        #endregion

        /// <summary>
        /// 选择型号状态.
        /// </summary>
        public Boolean IsSelectedModel
        {
            get
            {
                // This is true as soon as any model is selected. The Appearance command reads
                // SelectModel.ModelName without its own null check.
                return this.settings.Selection.SelectModel != null;
            }

        }

        // 选择申请书PropertyChanged.
        private void OnSelectDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only "SelectModel" changes matter here; every other Selection property name is
            // ignored.
            if (args.PropertyName == "SelectModel")
            {
                this.RaisePropertyChanged(() => this.IsSelectedModel);
            }
        }

        // SettingsPropertyChanged.
        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // A freshly created delegate unsubscribes the earlier one, because delegate equality
            // compares target and method. This detaches from the Selection object that is current
            // when the event arrives.
            if (args.PropertyName == "DeletePropertyChanged")
            {
                this.settings.Selection.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnSelectDataPropertyChanged);

            }
            else if (args.PropertyName == "UpdateSetting")
            {
                // This subscribes to whatever Selection the settings now hold, then re-raises
                // IsSelectedModel so bindings re-read it against that object.
                this.settings.Selection.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnSelectDataPropertyChanged);
                this.RaisePropertyChanged(() => this.IsSelectedModel);
            }
        }

        #region 命令定义


        /// <summary>
        /// New
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                // The command is created on first read and then cached, so every binding shares
                // one DelegateCommand instance.
                return this.newCommand ?? (this.newCommand = new DelegateCommand(this.ExecuteNewCommand, this.CanExecuteNewCommand));
            }
        }

        private void ExecuteNewCommand()
        {
            MessageConfirmation info = new MessageConfirmation();
            // Nothing changes until the view's callback reports Confirmed. A cancelled dialog
            // returns early and leaves the settings, the change flag and the file path untouched.
            this.NewFileInformationRequest.Raise(info,
                (MessageConfirmation conf) =>
                {
                    if (conf.Confirmed == false)
                    {
                        return;
                    }
                    // Settings are reset on the instance the container resolves for
                    // ISelectionSettings, not on the settings field of this view model.
                    IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();

                    ISelectionSettings settings = container.Resolve(typeof(ISelectionSettings)) as ISelectionSettings;
                    settings.UpdateSettings();
                    // After a reset the document counts as unchanged and untitled, so the next
                    // Save goes through the file dialog.
                    this.userSetting.IsChanges = false;
                   //清空文件路径
                    this.userSetting.SettingFilePath = String.Empty;

                });


        }

        /// <summary>
        /// This is always true, so the bound control is never disabled by the command.
        /// </summary>
        private Boolean CanExecuteNewCommand()
        {
            return true;
        }


        /// <summary>
        /// 保存
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return this.saveCommand ?? (this.saveCommand = new DelegateCommand(this.ExecuteSaveCommand, this.CanExecuteSaveCommand));
            }
        }

        private void ExecuteSaveCommand()
        {
            // A save dialog is only shown when no path is stored yet. Once a path is set, later
            // saves overwrite that file without asking.
            if (string.IsNullOrEmpty(this.userSetting.SettingFilePath))
            {
                this.SaveFileRequest.Raise(new SaveFileDialogConfirmation(),
                    (conf =>
                    {
                        if (conf.Confirmed == false)
                        {
                            return;
                        }
                        // The chosen file name becomes the stored path, so it is reused by every
                        // later save.
                        this.userSetting.SettingFilePath = conf.FileName;
                    })); 
                // This check sees the chosen path only if the view ran the callback before Raise
                // returned. A cancelled dialog leaves the path empty, and the method stops before
                // writing.
                if (string.IsNullOrEmpty(this.userSetting.SettingFilePath))
                {
                    return;
                }

            }
            //写到XML文件中
            IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // The registered ISelectionSettings singleton is resolved, so the settings on screen are
            // written (a concrete-type resolve would build a fresh default object).
            SelectionSettings settings = container.Resolve(typeof(ISelectionSettings)) as SelectionSettings;

            // The resolved settings and the stored path go to the manager. The change flag is
            // cleared and the completion message is raised after Write returns, so an exception
            // from Write skips both.
            SelectionSettingsManager settingsManager = new SelectionSettingsManager();
            settingsManager.Write(settings, this.userSetting.SettingFilePath);
                    this.userSetting.IsChanges = false;
            this.SaveCompleteInformationRequest.Raise(new MessageConfirmation());
  
        }

        private Boolean CanExecuteSaveCommand()
        {
            return true;
        }


        /// <summary>
        /// 导出
        /// </summary>
        public ICommand AppearanceCommand
        {
            get
            {
                return this.appearanceCommand ?? (this.appearanceCommand = new DelegateCommand(this.ExecuteAppearanceCommand, this.CanExecuteAppearanceCommand));
            }
        }

        private void ExecuteAppearanceCommand()
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            try
            {
                processStartInfo.CreateNoWindow = false;
                processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                
                // The executable path comes from the app setting keyed "Appearance" combined with
                // the selected model's name, then resolved by ApplicationUtility.GetAppPath.
                processStartInfo.FileName = ApplicationUtility.GetAppPath(
                    ApplicationUtility.GetAppSetting("Appearance",
                    this.settings.Selection.SelectModel.ModelName));

                process.StartInfo = processStartInfo;

                // Process.Start returns false when no new process was started. Only that case
                // shows the error dialog. An exception, for example a missing file, goes to the
                // catch block instead.
                if (!process.Start())
                {
                    this.AppearanceErrorRequest.Raise(new MessageConfirmation());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written to the trace and not shown. This includes the one thrown
                // when no model is selected.
                Common.Trace.Write(ex);
            }
        }

        private Boolean CanExecuteAppearanceCommand()
        {
            return true;
        }


        /// <summary>
        /// 打印
        /// </summary>
        public ICommand PreviewCommand
        {
            get
            {
                return this.previewCommand ?? (this.previewCommand = new DelegateCommand<object>(this.ExecutePreviewCommand, this.CanExecutePreviewCommand));
            }
        }

        private void ExecutePreviewCommand(object parameter)
        {
            try
            {
                // The window type and visibility flag are written before ProcessView is resolved,
                // so the dialog can read them from the shared user settings.
                this.userSetting.ProcessSetting.ProcessWindowType = typeof(ReportView);
                this.userSetting.ProcessSetting.IsAfterVisible = false;

                IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();

                Window processView = container.Resolve(typeof(ProcessView)) as Window;

                // The command parameter must be a Window or null. Any other type throws
                // InvalidCastException, which is caught and traced, and no dialog opens.
                processView.Owner = (Window)parameter;

                processView.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Trace.Write(ex);
            }
        }

        private Boolean CanExecutePreviewCommand(object parameter)
        {
            return true;
        }
        #endregion


        /// <summary>
        /// 新建对话框.
        /// </summary>
        public InteractionRequest<MessageConfirmation> NewFileInformationRequest { get; private set; }

        /// <summary>
        /// 保存对话框.
        /// </summary>
        public InteractionRequest<SaveFileDialogConfirmation> SaveFileRequest { get; private set; }
      
        /// <summary>
        /// 保存完成对话框.
        /// </summary>
        public InteractionRequest<MessageConfirmation> SaveCompleteInformationRequest { get; private set; }
    
        /// <summary>
        /// 导出失败对话框.
        /// </summary>
        public InteractionRequest<MessageConfirmation> AppearanceErrorRequest { get; private set; }

       

    }
}
