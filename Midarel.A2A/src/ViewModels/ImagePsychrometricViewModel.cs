/*
 * Renders the psychrometric chart view offscreen into PNG bytes, stores them in the user's
 * temporary settings and then closes the window that hosts the view. SetInitialChartImage gives
 * the view a chart view model flagged for image making, fixes its grid at 820×600 and forces a
 * layout. A chain of events then follows: Loaded on the grid, then the first LayoutUpdated on the
 * last-update label. That step captures the image and sets the finished flag, and CheckImageMaked
 * copies the bytes, clears the view references and closes the window. TargetView must be a
 * PsychrometricChartView inside a Window before starting.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Midarel.A2A.Common;
using Midarel.A2A.Models;
using Midarel.A2A.Views;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// 湿度図画像生成画面のViewModel
    /// </summary>
    public class ImagePsychrometricViewModel : IView
    {
        #region The private members

        /// <summary>
        /// 個人設定へのアクセスインターフェイス
        /// </summary>
        private IUserSetting userSetting;

        /// <summary>
        /// 機器選定の設定へのアクセスインターフェイス
        /// </summary>
        private ISelectionSettings settings;

        /// <summary>
        /// チャート表示属性
        /// </summary>
        private SelectionViewModel selectionViewModel;

        /// <summary>
        /// 湿度図チャート表示属性
        /// </summary>
        private ImageChartSetting psychrometricChart = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Both settings objects are kept for the chart view model built in InitialChartImage and
        /// for handing over the finished image.
        /// </summary>
        public ImagePsychrometricViewModel(
            ISelectionSettings settings,
            IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;
            this.selectionViewModel = new SelectionViewModel(settings, userSetting);
        }

        #endregion
        #region Properties

        /// <summary>
        /// View側のViewModelでもないViewModelなので、Viewの参照は使わないが、
        /// 将来View側のViewModelとなった時に備えて
        /// TargetViewで参照を実装しておく。
        /// </summary>
        public FrameworkElement TargetView { get; set; }

        /// <summary>
        /// チャートのビュー
        /// </summary>
        private PsychrometricChartView ChartView { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// 湿度図生成画面で画像ファイルを作る
        /// </summary>
        private void InitialChartImage()
        {
            // TargetView must already be a PsychrometricChartView; any other element type makes
            // this cast throw.
            ChartView = (PsychrometricChartView)TargetView;

            // システム設定（システム設定と個人設定が含まれている）
            ChartView.DataContext = new PsychrometricChartViewModel(settings, userSetting) { IsMakeChartImage = true };

            // This setting object also carries the finished flag and the PNG bytes between the
            // event handlers.
            psychrometricChart = new ImageChartSetting()
            {
                ImageWidth = 820,
                ImageHeight = 600,
                ImageMargin = 2
            };

            // Dropping the second row's minimum height and the margins lets the grid lay out to
            // exactly the fixed image size.
            ChartView.ChartGrid.RowDefinitions[1].MinHeight = 0;
            ChartView.ChartGrid.Margin = new Thickness(0);
            ChartView.PointGrid.Margin = new Thickness(12, 7, 10, 7);  // 12(左軸数字），10（右軸ラベル）7（上下軸の数字と文字）

            // PsychrometricChartView のズレの加算分
            int chartWidth = 18;
            // For example, with 820×600 the data chart becomes 820−18 = 802 wide and 600−33 = 567
            // high.
            int chartHeight = 33;

            // 湿度図のサイズを変更する
            ChartView.ChartGrid.Width = psychrometricChart.ImageWidth;
            ChartView.ChartGrid.Height = psychrometricChart.ImageHeight;

            // 湿度図は指定サイズから指定サイズより小さいのは額縁分だけを考慮する
            ChartView.DataChart.Width = psychrometricChart.ImageWidth - chartWidth;
            ChartView.DataChart.Height = psychrometricChart.ImageHeight - chartHeight;

            // Explicit Measure and Arrange size the grid and chart without waiting for a normal
            // layout pass; the chart gets the same 802×567 box it was sized to.
            ChartView.ChartGrid.Measure(psychrometricChart.Size);
            ChartView.ChartGrid.Arrange(psychrometricChart.Rect);

            ChartView.DataChart.Measure(new Size(psychrometricChart.ImageWidth - chartWidth, psychrometricChart.ImageHeight - chartHeight));
            ChartView.DataChart.Arrange(new Rect(0, 0, psychrometricChart.ImageWidth - chartWidth, psychrometricChart.ImageHeight - chartHeight));

            ChartView.ChartGrid.UpdateLayout();

            // No image is made here; capture happens later in the Loaded and LayoutUpdated
            // handlers.
            ChartView.ChartGrid.Loaded += new RoutedEventHandler(OnLoadedChartEvent);
        }

        /// <summary>
        /// 湿度図チャートのロードイベント
        /// </summary>
        private void OnLoadedChartEvent(object sender, EventArgs e)
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal, so this handler runs once; UpdateLayout then triggers the pass that
            // raises LayoutUpdated.
            ChartView.ChartGrid.Loaded -= new RoutedEventHandler(OnLoadedChartEvent);
            ChartView.LastUpdateLabel.LayoutUpdated += new EventHandler(OnUpdateChartEvent);
            ChartView.ChartGrid.UpdateLayout();
        }

        /// <summary>
        /// 湿度図チャートのレイアウト更新イベント
        /// </summary>
        private void OnUpdateChartEvent(object sender, EventArgs e)
        {
            // The capture runs on the first LayoutUpdated, and the handler is then removed so
            // later layout passes don't render again.
            MakeChartImage(ChartView.ChartGrid, psychrometricChart);
            ChartView.LastUpdateLabel.LayoutUpdated -= new EventHandler(OnUpdateChartEvent);

            psychrometricChart.IsFinish = true;
            CheckImageMaked();
        }

        /// <summary>
        /// チャート画像を作る
        /// </summary>
        private void MakeChartImage(FrameworkElement targetControl, ImageChartSetting imageSetting)
        {
            try
            {
                // 描画する
                DrawingVisual drawingVisual = new DrawingVisual();
                // The control is painted through a VisualBrush into imageSetting.Rect, and the
                // bitmap takes the control's actual size at 96 DPI with fractions truncated, so an
                // 820×600 grid gives an 820×600 pixel image.
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    VisualBrush drawVisualBrush = new VisualBrush(targetControl);
                    drawingContext.DrawRectangle(drawVisualBrush, null, imageSetting.Rect);
                }

                // チャートを画像に変換する（Pngファイルのサイズは変更しない）
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)targetControl.ActualWidth, (int)targetControl.ActualHeight, 96, 96, PixelFormats.Default);
                rtb.Render(drawingVisual);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    encoder.Save(stream);
                    imageSetting.Image = stream.GetBuffer();
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is traced and Image becomes null, which CheckImageMaked
                // then stores as the result.
                Trace.Write(ex);
                imageSetting.Image = null;
            }
        }

        /// <summary>
        /// 湿度図のパスを設定して終了する
        /// </summary>
        private void CheckImageMaked()
        {
            // Proceeds only after OnUpdateChartEvent has set IsFinish.
            if (psychrometricChart.IsFinish == true)
            {
                // 最初から作った湿度図を保存する。
                userSetting.TemporarySetting.PsychrometricImage = psychrometricChart.Image;

                // 終了する
                Window window = Window.GetWindow(TargetView);
                // The window must be found before this call, because ClaerViewEvent sets
                // TargetView to null.
                ClaerViewEvent();
                window.Close();
            }
        }

        #region ClaerViewEvent() : public method

        /// <summary>
        /// ビューのイベントからクリアする。
        /// </summary>
        public void ClaerViewEvent()
        {
            // 破棄済みの場合は、何もしない。
            if (this.TargetView == null)
            {
                // A second call finds TargetView already null and does nothing, so clearing can be
                // repeated.
                return;
            }

            // Both handlers are removed in case the chain was stopped partway; removing a handler
            // that isn't attached has no effect.
            ChartView.ChartGrid.Loaded -= new RoutedEventHandler(OnLoadedChartEvent);
            ChartView.LastUpdateLabel.LayoutUpdated -= new EventHandler(OnUpdateChartEvent);
            ChartView.DataContext = null;
            TargetView = null;
            ChartView = null;
        }

        #endregion

        #region SetInitialChartImage() : public method

        /// <summary>
        /// 湿度図のイメージ作成を開始する。
        /// </summary>
        public void SetInitialChartImage()
        {
            // Public entry point; TargetView has to be set before it is called.
            InitialChartImage();
        }

        #endregion

        #endregion
    }
}
