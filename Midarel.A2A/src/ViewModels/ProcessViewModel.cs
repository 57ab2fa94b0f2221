/*
 * Shows a progress window that animates trailing dots and runs a one-time processing sequence. A
 * one-second dispatcher timer updates the dot text on each tick. Once the target view is visible,
 * the timer queues a single run of the processing step on the view's dispatcher. That step clears
 * the temporary setting, copies the selected return and outdoor air conditions into the heating or
 * the cooling calculation setting, and then shows three modal windows owned by the progress
 * window. When they have closed, a later tick sets the window's DialogResult to true. The close
 * command detaches and drops the timer so no more ticks arrive.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using CommonServiceLocator;
using Unity;
using Midarel.A2A.Models;
using Midarel.A2A.Views;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// ProcessViewModelクラス
    /// </summary>
    public class ProcessViewModel : NotificationObject, IView
    {
        #region メンバー変数
        /// <summary>
        /// ドットベース文字列定数
        /// </summary>
        private const string BaseDotString = ".";

        /// <summary>
        /// ユーザー選択データモデル
        /// </summary>
        private ISelectionSettings settings;

        /// <summary>
        /// ユーザー設定モデル
        /// </summary>
        private IUserSetting userSetting;

        /// <summary>
        /// ディスパッチ系タイマー
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// ドット出力数
        /// </summary>
        private int dotCount;

        /// <summary>
        /// ドット文字列
        /// </summary>
        private string dotString;

        /// <summary>
        /// 実行中フラグ。
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// 完了フラグ。
        /// </summary>
        private bool isCompleted;

        /// <summary>
        /// 終了用コマンド
        /// </summary>
        private DelegateCommand closedCommand;
        #endregion

        #region 初期化
        /// <summary>
        /// コンストラクター
        /// </summary>
        public ProcessViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;

            // The timer starts here, before TargetView can be assigned, so TargetView has to be
            // set before the first tick about a second later, because TimerTick reads it without a
            // null check.
            SetDispatcherTimer();
        }
        #endregion

        #region プロパティ
        #region ターゲットビュー
        /// <summary>
        /// ターゲットビューへのプロパティ。読み取り/書き込み可能
        /// </summary>
        public FrameworkElement TargetView { get; set; }
        #endregion

        #region 処理中メッセージ
        /// <summary>
        /// 処理中メッセージへのプロパティを取得。読み取り専用
        /// </summary>
        public string ProcessMessage
        {
            // The text comes from the resources and never changes, so this property raises no
            // change notification.
            get { return Properties.Resources.Message_ProcessingMessage; }
        }
        #endregion

        #region ドットメッセージ
        /// <summary>
        /// ドットメッセージへのプロパティを取得。読み取り専用
        /// </summary>
        public string ProcessingDotMessage
        {
            // TimerTick rewrites this value each second and raises PropertyChanged for it.
            get { return this.dotString; }
        }
        #endregion

        #region 終了コマンド
        /// <summary>
        /// 終了コマンドへのプロパティを取得。読み取り専用
        /// </summary>
        public ICommand ClosedCommand
        {
            get 
            { 
                // The command is built on first read and then cached, so every binding shares one
                // instance.
                return this.closedCommand
                    ?? (this.closedCommand = new DelegateCommand(
                        this.ExecuteClosedCommand, 
                        this.CanExecuteClosedCommand));
            }
        }
        #endregion
        #endregion

        #region イベントハンドラ
        #region 終了コマンド実行時
        /// <summary>
        /// 終了コマンド実行可能時
        /// </summary>
        private bool CanExecuteClosedCommand()
        {
            // Closing is allowed at any time, including while the process is running.
            return true;
        }

        /// <summary>
        /// 終了コマンド実行時
        /// </summary>
        private void ExecuteClosedCommand()
        {
            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Stop();
                // Detaching the handler and clearing the field means a second execution of the
                // command finds null and does nothing.
                this.dispatcherTimer.Tick -= this.TimerTick;
                this.dispatcherTimer = null;
            }
        }
        #endregion

        #region タイマーティック時
        /// <summary>
        /// タイマーティック時
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            // ドットを表示する
            if (this.dotCount >= 3)
            {
                // The count cycles 0, 1, 2, 3 and back to 0, so the text reads ".", "..", "..."
                // and then empty on the tick after three dots.
                this.dotCount = 0;
                this.dotString = string.Empty;
            }
            else
            {
                this.dotCount++;
                this.dotString += BaseDotString;
            }
            this.RaisePropertyChanged(()=>this.ProcessingDotMessage);

            // スケジュール処理内容を実行する
            if (this.TargetView.IsVisible && !this.isRunning)
            {
                // The flag is set before queuing and never cleared, so ExecuteProcess runs at most
                // once. Ticks keep arriving while its modal dialogs are open, and the flag
                // prevents them from starting it again.
                this.isRunning = true;
                // The call is queued at Loaded priority instead of being made directly, so this
                // handler returns and the window can finish loading before the dialogs open.
                this.TargetView.Dispatcher.BeginInvoke(
                     new Action(() =>
                     {
                         this.ExecuteProcess();
                     }),
                     DispatcherPriority.Loaded);
            }
            
            // スケジュール処理がすべて完了していたら、ウィンドウを閉じる
            if (this.isCompleted && this.TargetView is Window)
            {
                ((Window)this.TargetView).DialogResult = true;
            }
        }
        #endregion
        #endregion

        #region プライベートメソッド
        #region ディスパッチャタイマー設定
        /// <summary>
        /// ディスパッチャタイマー設定
        /// </summary>
        private void SetDispatcherTimer()
        {
            this.dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            this.dispatcherTimer.Tick += this.TimerTick;
            this.dispatcherTimer.Start();
        }
        #endregion

        #region プロセス実行
        /// <summary>
        /// プロセス実行
        /// </summary>
        private void ExecuteProcess()
        {
            this.userSetting.TemporarySetting.ClearSetting();

            // 利用時の計算設定初期値を通用
            var data = this.settings.Selection;
            CalculationSetting setting;
            // Heating is chosen when the return air is at least as warm as the outdoor air. For
            // example, 22 against 5 gives heating, 26 against 33 gives cooling, and equal values
            // give heating.
            if (data.ReturnAirDryBulbTemperature >= data.OutdoorAirDryBulbTemperature)
            {
                setting = this.settings.CalculationHeating;
            }
            else
            {
                setting = this.settings.CalculationCooling;
            }
            // The chosen setting object is changed in place, so anything holding the same instance
            // sees these four values.
            setting.IndoorDryBulbTemperature = data.ReturnAirDryBulbTemperature;
            setting.IndoorRelativeHumidity = data.ReturnAirRelativeHumidity;
            setting.OutdoorDryBulbTemperature = data.OutdoorAirDryBulbTemperature;
            setting.OutdoorRelativeHumidity = data.OutdoorAirRelativeHumidity;

            // 各ウィンドウを表示する
            var parent = (Window)this.TargetView;
            // Each ShowDialog below blocks until its window closes, so the three windows appear
            // strictly one after another.
            var containter = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var window1 = containter.Resolve(typeof(ImageCalculateView)) as Window;
            window1.Owner = parent;
            window1.ShowDialog();
            var window2 = containter.Resolve(typeof(ImagePsychrometricView)) as Window;
            window2.Owner = parent;
            window2.ShowDialog();
            // The type of the third window comes from the user's process setting rather than being
            // fixed here.
            var window3 = containter.Resolve(this.userSetting.ProcessSetting.ProcessWindowType) as Window;
            window3.Owner = parent;
            if (!this.userSetting.ProcessSetting.IsAfterVisible)
            {
                // When the progress window should not stay visible afterwards, the last window is
                // owned by the progress window's owner. The progress window is then moved
                // off-screen by its own size plus 20; for example, a width of 300 gives Left -320.
                window3.Owner = parent.Owner;
                parent.Left = -(parent.Width + 20);
                parent.Top = -(parent.Height + 20);
            }
            // After this dialog returns, only the completion flag is set, and the progress window
            // closes on the next timer tick when TimerTick assigns DialogResult.
            window3.ShowDialog();

            // 完了フラグをON
            this.isCompleted = true;
        }
        #endregion
        #endregion
    }
}
