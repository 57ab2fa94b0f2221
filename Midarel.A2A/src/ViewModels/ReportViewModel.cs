using System.Globalization;
using Midarel.A2A.Infrastructure;
using Midarel.A2A.Models;
using Midarel.A2A.Utilities;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// レポート画面のViewModel: the selection, the calculation figures and chart images, the
    /// psychrometric chart image and the appearance images of the model picked, in the report language.
    /// </summary>
    public class ReportViewModel
    {
        private ISelectionSettings settings;
        private IUserSetting userSetting;
        private ImageCalculateViewModel calculation;

        public ReportViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;
        }

        /// <summary>
        /// 選定結果
        /// </summary>
        public SelectionData Selection
        {
            get { return this.settings.Selection; }
        }

        public CalculationSetting CalculationHeating
        {
            get { return this.settings.CalculationHeating; }
        }

        public CalculationSetting CalculationCooling
        {
            get { return this.settings.CalculationCooling; }
        }

        /// <summary>
        /// 計算結果 (loads, running costs, payback)
        /// </summary>
        public ImageCalculateViewModel Calculation
        {
            get { return this.calculation ?? (this.calculation = new ImageCalculateViewModel(this.settings, this.userSetting)); }
        }

        /// <summary>
        /// Chart images made by ImageCalculateView and ImagePsychrometricView (PNG).
        /// </summary>
        public byte[] AnnualCostImage
        {
            get { return this.userSetting.TemporarySetting.AnnualCostImage; }
        }

        public byte[] PayBackImage
        {
            get { return this.userSetting.TemporarySetting.PayBackImage; }
        }

        public byte[] OutdoorAirLoadImage
        {
            get { return this.userSetting.TemporarySetting.OutdoorAirLoadImage; }
        }

        public byte[] PsychrometricImage
        {
            get { return this.userSetting.TemporarySetting.PsychrometricImage; }
        }

        /// <summary>
        /// 外観図 1-3: full paths made from the model's Image entry (a format, {0} = page 1 to 3,
        /// relative to the program folder); null with no model or no Image entry.
        /// </summary>
        public string AppearanceImage1
        {
            get { return this.GetAppearanceImage(1); }
        }

        public string AppearanceImage2
        {
            get { return this.GetAppearanceImage(2); }
        }

        public string AppearanceImage3
        {
            get { return this.GetAppearanceImage(3); }
        }

        /// <summary>
        /// Culture of the language chosen in the options.
        /// </summary>
        public CultureInfo SelectCultureInfo
        {
            get
            {
                CultureInfo culture;
                return CultureResources.Cultures.TryGetValue(this.settings.Options.Language, out culture) ? culture : CultureInfo.CurrentUICulture;
            }
        }

        private string GetAppearanceImage(int page)
        {
            var model = this.settings.Selection.SelectModel;
            if (model == null || this.userSetting.ModelSpecifications == null)
            {
                return null;
            }
            ModelSpecification spec = this.userSetting.ModelSpecifications.GetSelectModel(model.ModelID);
            if (spec == null || string.IsNullOrEmpty(spec.Image))
            {
                return null;
            }
            return ApplicationUtility.GetAppPath(string.Format(spec.Image, page));
        }
    }
}
