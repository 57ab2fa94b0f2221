/*
 * Builds the data for three report charts (cumulative running cost, investment payback and
 * outdoor-air load) from the heating and cooling settings. It then lays those charts out
 * off-screen at fixed pixel sizes and saves each one as PNG bytes in the user's temporary
 * settings. Enthalpies, loads, yearly money and unit prices are getter properties that recompute
 * on every read, so chart data always reflects the settings at the moment it is read. Image output
 * is started by SetInitialChartImage after TargetView is assigned. Each chart then passes through
 * a Loaded handler and a LayoutUpdated handler before it is captured. When all three are captured,
 * the images are stored and the hosting window is closed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Midarel.A2A.Common;
using Midarel.A2A.Models;
using Midarel.A2A.Views;
using System.Windows.Forms;
using Midarel.A2A.Calculater;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// Serves as the view model for a RenderChartView given through IView.TargetView. Its numbers
    /// are read from settings and from the SelectionViewModel built in the constructor.
    /// </summary>
    public class ImageCalculateViewModel : IView
    {
        /// <summary>
        /// 最大計算年数
        /// </summary>
        private const int MaxCalculateYear = 10;

        /// <summary>
        /// Receives the finished chart images through TemporarySetting once all three captures are
        /// done.
        /// </summary>
        IUserSetting userSetting;
        /// <summary>
        /// Supplies the heating and cooling conditions (temperatures, humidity, hours, COP, energy
        /// cost) and the selected model and unit count used for prices.
        /// </summary>
        ISelectionSettings settings;
        /// <summary>
        /// Built from the same settings and user setting, it is the only source here of the
        /// exchanger efficiencies (a percentage, divided by 100 before use) and RealAirVolume.
        /// </summary>
        SelectionViewModel selectionViewModel;

        /// <summary>
        /// イメージ出力用状態設定
        /// </summary>
        ImageChartSetting annualCostChart;

        /// <summary>
        /// イメージ出力用状態設定
        /// </summary>
        ImageChartSetting payBackChart;

        /// <summary>
        /// イメージ出力用状態設定
        /// </summary>
        ImageChartSetting outdoorAirLoadChart;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="userSetting"></param>
        public ImageCalculateViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;

            selectionViewModel = new SelectionViewModel(settings, userSetting);
        }

        #region IView
        /// <summary>
        /// Must be set to a RenderChartView before SetInitialChartImage, because InitialChartImage
        /// casts it to that type. ClaerViewEvent sets it back to null.
        /// </summary>
        public FrameworkElement TargetView { get; set; }
        #endregion

        /// <summary>
        /// 対象ビュー
        /// </summary>
        RenderChartView ChartView { get; set; }

        #region 年間ランニングコスト
        /// <summary>
        /// 年間ランニングコストグラフ用データソース
        /// </summary>
        public ReportChartDataCollection AnnualCostChartData
        {
            get
            {
                // Yearly amounts are double sums cast to decimal, so each line's slope below is
                // one year's recovered money for that exchanger type.
                decimal resultAirToAir = (decimal)(CalculateHeatingRecoveredMoneyAirToAir + CalculateCoolingRecoveredMoneyAirToAir);
                decimal resultSensibleHeat = (decimal)(CalculateHeatingRecoveredMoneySensibleHeat + CalculateCoolingRecoveredMoneySensibleHeat);
                decimal resultConventional = (decimal)(CalculateHeatingRecoveredMoneyConventional + CalculateCoolingRecoveredMoneyConventional);

                var source = new ReportChartDataCollection();


                // Runs from year 0 through MaxPayBackYear inclusive, so this x-range matches the
                // payback chart. For example, a payback reached in year 5 gives 6 points, and one
                // never reached gives 11 points (years 0–10).
                for (int year = 0; year <= MaxPayBackYear; year++)
                {
                    // Each point is a cumulative total, annual amount × year. For example, 30,000
                    // per year gives 90,000 at year 3 and always 0 at year 0.
                    source.Add(new ReportChartDataPoint()
                    {
                        PointX = decimal.ToDouble((decimal)year),
                        PointY1 = decimal.ToDouble(resultAirToAir * (decimal)year),
                        PointY2 = decimal.ToDouble(resultSensibleHeat * (decimal)year),
                        PointY3 = decimal.ToDouble(resultConventional * (decimal)year),
                    });
                }

                return source;
            }
        }
        #endregion

        #region ペイバック
        /// <summary>
        /// ペイバックグラフ用データソース
        /// </summary>
        public ReportChartDataCollection PayBackChartData
        {
            get
            {
                // The extra purchase price of the air-to-air unit over the conventional
                // ventilator, which is the starting height of the payback line.
                var resultMoney = CalculatePriceAirToAir - CalculatePriceConventional;

                // The yearly money the conventional ventilator recovers minus what the air-to-air
                // unit recovers, i.e. the amount the remaining balance drops each year.
                var resultDecrease = (decimal)(CalculateHeatingRecoveredMoneyConventional + CalculateCoolingRecoveredMoneyConventional)
                                     - (decimal)(CalculateHeatingRecoveredMoneyAirToAir + CalculateCoolingRecoveredMoneyAirToAir);

                var source = new ReportChartDataCollection();

                // The loop is capped at MaxCalculateYear (10) so a balance that never reaches zero
                // still ends the series at year 10.
                for (int year = 0; year <= MaxCalculateYear; year++)
                {
                    // Example: price gap 500,000 and yearly drop 120,000 give 500,000, 380,000,
                    // 260,000, 140,000, 20,000, then −100,000 at year 5.
                    var payback = resultMoney - resultDecrease * (decimal)year;

                    source.Add(new ReportChartDataPoint()
                    {
                        PointX = decimal.ToDouble((decimal)year),
                        PointY1 = decimal.ToDouble(payback),
                    });

                    // The first point at or below zero is added before the break, so the line
                    // visibly crosses the axis. In the example above, the series ends with year 5,
                    // giving 6 points. A zero price gap stops after year 0.
                    if (payback <= 0)
                    {
                        break;
                    }
                }

                return source;
            }
        }

        /// <summary>
        /// Sets the top of the payback chart's y axis with 20% headroom over the starting price
        /// gap. For example, 500,000 gives 600,000. A negative gap gives a negative maximum.
        /// </summary>
        public double MaxPayBackValue
        {
            get
            {
                return decimal.ToDouble((CalculatePriceAirToAir - CalculatePriceConventional) * 1.2m);
            }
        }
        #endregion

        #region 外気負荷
        /// <summary>
        /// 外気負荷グラフ用データソース
        /// </summary>
        public ReportChartDataCollection OutdoorAirLoadChartDataHeating
        {
            get
            {
                // Builds three stacked bars in the order air-to-air, sensible heat, conventional.
                // PointY1 is the load left after each method and PointY2 is its reduction against
                // the conventional load.
                var source = new ReportChartDataCollection();

                // Example with conventional 9.33 and air-to-air 2.80: PointY1 is 2.80 and PointY2
                // is 6.53, so the stacked bar totals the conventional load.
                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadAirToAir,
                    PointY1 = CalculateHeatingOutdoorAirLoadAirToAir,
                    PointY2 = CalculateHeatingOutdoorAirLoadConventional - CalculateHeatingOutdoorAirLoadAirToAir
                });

                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadSensible,
                    PointY1 = CalculateHeatingOutdoorAirLoadSensibleHeat,
                    PointY2 = CalculateHeatingOutdoorAirLoadConventional - CalculateHeatingOutdoorAirLoadSensibleHeat,
                });

                // The conventional bar has no reduction by definition, so its upper segment is
                // fixed at 0.
                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadConventional,
                    PointY1 = CalculateHeatingOutdoorAirLoadConventional,
                    PointY2 = 0.0,
                });

                // Any negative segment is clamped to 0 so that bars never draw below the axis.
                // This can happen when indoor and outdoor enthalpies swap order or when a method's
                // load exceeds the conventional one.
                foreach (var item in source)
                {
                    if (item.PointY1 < 0.0)
                    {
                        item.PointY1 = 0.0;
                    }

                    if (item.PointY2 < 0.0)
                    {
                        item.PointY2 = 0.0;
                    }
                }

                return source;
            }
        }

        public ReportChartDataCollection OutdoorAirLoadChartDataCooling
        {
            get
            {
                // Same three-bar layout and clamping as the heating series, but fed by the cooling
                // loads.
                var source = new ReportChartDataCollection();

                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadAirToAir,
                    PointY1 = CalculateCoolingOutdoorAirLoadAirToAir,
                    PointY2 = CalculateCoolingOutdoorAirLoadConventional - CalculateCoolingOutdoorAirLoadAirToAir
                });

                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadSensible,
                    PointY1 = CalculateCoolingOutdoorAirLoadSensibleHeat,
                    PointY2 = CalculateCoolingOutdoorAirLoadConventional - CalculateCoolingOutdoorAirLoadSensibleHeat,
                });

                source.Add(new ReportChartDataPoint()
                {
                    ItemName = Properties.Resources.ReportView_OutdoorAirLoadConventional,
                    PointY1 = CalculateCoolingOutdoorAirLoadConventional,
                    PointY2 = 0.0,
                });

                foreach (var item in source)
                {
                    if (item.PointY1 < 0.0)
                    {
                        item.PointY1 = 0.0;
                    }

                    if (item.PointY2 < 0.0)
                    {
                        item.PointY2 = 0.0;
                    }
                }

                return source;
            }
        }

        
        #endregion

        #region 算出
        /// <summary>
        /// ペイバックで計算する、投資回収不可の目印値
        /// </summary>
        private int MaxPayBackYear
        {
            get
            {
                // Repeats the payback loop of PayBackChartData without building points, so the
                // annual cost chart spans the same years as the payback chart.
                var resultMoney = CalculatePriceAirToAir - CalculatePriceConventional;
                var resultDecrease = (decimal)(CalculateHeatingRecoveredMoneyConventional + CalculateCoolingRecoveredMoneyConventional)
                                     - (decimal)(CalculateHeatingRecoveredMoneyAirToAir + CalculateCoolingRecoveredMoneyAirToAir);

                // Holds the last year visited. This is the first year whose balance is ≤ 0, or 10
                // when the balance stays positive through every year, for example when the yearly
                // drop is zero or negative.
                var maxYear = 0;

                for (int year = 0; year <= MaxCalculateYear; year++)
                {
                    maxYear = year;

                    var payback = resultMoney - resultDecrease * (decimal)year;

                    if (payback <= 0)
                    {
                        break;
                    }
                }

                return maxYear;
            }
        }

        #region 共通

        /// <summary>
        /// 外気エンタルピー
        /// </summary>
        public double CalculateOutdoorHeatingEnthalpy
        {
            get
            {
                // A new PsychrometricCalculater is built on every read. None of these enthalpy
                // getters cache anything, so a change to the settings shows up at the next read.
                var psychrometrics = new PsychrometricCalculater(userSetting);
                return psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(settings.CalculationHeating.OutdoorDryBulbTemperature,
                                                    settings.CalculationHeating.OutdoorRelativeHumidity);
            }
        }
        public double CalculateOutdoorCoolingEnthalpy
        {
            get
            {
                var psychrometrics = new PsychrometricCalculater(userSetting);
                return psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(settings.CalculationCooling.OutdoorDryBulbTemperature,
                                                    settings.CalculationCooling.OutdoorRelativeHumidity);
            }
        }

        /// <summary>
        /// 室内エンタルピー
        /// </summary>
        public double CalculateIndoorHeatingEnthalpy
        {
            get
            {
                var psychrometrics = new PsychrometricCalculater(userSetting);
                return psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(settings.CalculationHeating.IndoorDryBulbTemperature,
                                                    settings.CalculationHeating.IndoorRelativeHumidity);
            }
        }
        public double CalculateIndoorCoolingEnthalpy
        {
            get
            {
                var psychrometrics = new PsychrometricCalculater(userSetting);
                return psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(settings.CalculationCooling.IndoorDryBulbTemperature,
                                                    settings.CalculationCooling.IndoorRelativeHumidity);
            }
        }

        /// <summary>
        /// 給気エンタルピー
        /// </summary>
        public double CalculateSupplyAirHeatingEnthalpy
        {
            get
            {
                // Moves the outdoor enthalpy toward the indoor one by the efficiency fraction.
                // Example: outdoor 10, indoor 38, efficiency 70 gives 10 − (10 − 38) × 0.7 = 29.6.
                return CalculateOutdoorHeatingEnthalpy
                        - (CalculateOutdoorHeatingEnthalpy - CalculateIndoorHeatingEnthalpy)
                        //外気と室内(排気)エンタルピーの差分に熱交換効率を分配加算
                        * (selectionViewModel.EnthalpyExchangerEfficiencyHeating / 100);
            }
        }
        public double CalculateSupplyAirCoolingEnthalpy
        {
            get
            {
                // Same interpolation for cooling. Example: outdoor 80, indoor 50, efficiency 60
                // gives 80 − 30 × 0.6 = 62.
                return CalculateOutdoorCoolingEnthalpy
                        - (CalculateOutdoorCoolingEnthalpy - CalculateIndoorCoolingEnthalpy)
                        //外気と室内(排気)エンタルピーの差分に熱交換効率を分配加算
                        * (selectionViewModel.EnthalpyExchangerEfficiencyCooling / 100);
            }
        }
        #endregion

        #region 外気負荷

        #region 外気負荷
        /// <summary>
        /// The indoor minus supply enthalpy difference, times RealAirVolume and 1.2, divided by
        /// 3600. With the supply formula this equals (indoor − outdoor) × (1 − efficiency).
        /// Example: 28 × 0.3 = 8.4 before the volume factor.
        /// </summary>
        public double CalculateHeatingOutdoorAirLoadAirToAir
        {
            get
            {
                //顕熱＋潜熱
                return ((CalculateIndoorHeatingEnthalpy - CalculateSupplyAirHeatingEnthalpy) //績
                        * selectionViewModel.RealAirVolume //工
                        * 1.2) / 3600; //定
            }
        }

        public double CalculateHeatingOutdoorAirLoadSensibleHeat
        {
            get
            {
                // Interpolates from the indoor side using the same enthalpy efficiency, so indoor
                // − result reduces to (indoor − outdoor) × efficiency. In the example with 28 and
                // 70% this is 19.6.
                double result = CalculateIndoorHeatingEnthalpy 
                                - (CalculateIndoorHeatingEnthalpy - CalculateOutdoorHeatingEnthalpy)
                                * (selectionViewModel.EnthalpyExchangerEfficiencyHeating / 100);

                return ((CalculateIndoorHeatingEnthalpy - result)
                         * selectionViewModel.RealAirVolume //工
                         * 1.2) / 3600; //定
            }
        }

        public double CalculateHeatingOutdoorAirLoadConventional
        {
            get
            {
                // The full indoor to outdoor difference with no recovery. It is the baseline the
                // two other heating loads are subtracted from in the chart data.
                return ((CalculateIndoorHeatingEnthalpy - CalculateOutdoorHeatingEnthalpy) //績
                        * selectionViewModel.RealAirVolume //工
                        * 1.2) / 3600; //定
            }
        }
        #endregion

        #region 総熱回収

        /// <summary>
        /// 外気負荷(総熱回収)
        /// </summary>
        public double CalculateHeatingTotalHeatRecovered
        {
            get
            {
                // Supply minus outdoor enthalpy, which equals (indoor − outdoor) × efficiency, is
                // the heat the exchanger returns to the incoming air.
                return ((CalculateSupplyAirHeatingEnthalpy - CalculateOutdoorHeatingEnthalpy) //績
                        //工 01.プロセス
                        * selectionViewModel.RealAirVolume
                        //定
                        * 1.2) / 3600;
            }
        }

        /// <summary>
        /// 暖房運転時間
        /// </summary>
        public double CalculateHeatingOperationTime
        {
            get
            {
                // Annual operating hours as a plain product. Example: 10 hours × 20 days × 6
                // months = 1,200. A zero in any factor makes every yearly money value for heating
                // 0.
                return settings.CalculationHeating.HoursInDay
                     * settings.CalculationHeating.DaysInMonth
                     * settings.CalculationHeating.MonthsInYear;
            }
        }

        /// <summary>
        /// 総熱回収による1年間の省エネ金額
        /// </summary>
        public double CalculateHeatingMoneySaved
        {
            get
            {
                // Heat recovered divided by COP gives input energy. This is then scaled by yearly
                // hours and energy cost. A COP of 0 produces an infinite or NaN double, not an
                // exception.
                return CalculateHeatingTotalHeatRecovered
                     / settings.CalculationHeating.Cop
                     * CalculateHeatingOperationTime
                     * settings.CalculationHeating.EnergyCost;
            }
        }
        #endregion

        #region 外気負荷で運転させて戻る1年間の回収金額
        public double CalculateHeatingRecoveredMoneyAirToAir
        {
            get
            {
                // The yearly cost of covering the air-to-air load. These three RecoveredMoney
                // values feed the annual cost lines and the payback slope. When they are summed
                // and cast to decimal there, an infinite or NaN result throws OverflowException.
                return CalculateHeatingOutdoorAirLoadAirToAir
                     / settings.CalculationHeating.Cop
                     * CalculateHeatingOperationTime
                     * settings.CalculationHeating.EnergyCost;
            }
        }

        public double CalculateHeatingRecoveredMoneySensibleHeat
        {
            get
            {
                return CalculateHeatingOutdoorAirLoadSensibleHeat
                     / settings.CalculationHeating.Cop
                     * CalculateHeatingOperationTime
                     * settings.CalculationHeating.EnergyCost;
            }
        }

        public double CalculateHeatingRecoveredMoneyConventional
        {
            get
            {
                return CalculateHeatingOutdoorAirLoadConventional
                     / settings.CalculationHeating.Cop
                     * CalculateHeatingOperationTime
                     * settings.CalculationHeating.EnergyCost;
            }
        }
        #endregion

        #endregion

        #region 冷房外気負荷
        public double CalculateCoolingOutdoorAirLoadAirToAir
        {
            // For cooling the supply enthalpy is above indoor, so the difference is taken as
            // supply − indoor. This equals (outdoor − indoor) × (1 − efficiency) and stays
            // positive when outdoor is hotter.
            get
            {
                //顕熱＋潜熱
                return ((CalculateSupplyAirCoolingEnthalpy - CalculateIndoorCoolingEnthalpy) //績
                        * selectionViewModel.RealAirVolume //工
                        * 1.2) / 3600; //定
            }
        }

        public double CalculateCoolingOutdoorAirLoadSensibleHeat
        {
            get
            {
                // Interpolates from the indoor side with the cooling efficiency. result − indoor
                // reduces to (outdoor − indoor) × efficiency, the mirror of the heating sensible
                // formula.
                double result = CalculateIndoorCoolingEnthalpy
                                - (CalculateIndoorCoolingEnthalpy - CalculateOutdoorCoolingEnthalpy)
                                * (selectionViewModel.EnthalpyExchangerEfficiencyCooling / 100);

                return ((result - CalculateIndoorCoolingEnthalpy)
                         * selectionViewModel.RealAirVolume //工
                         * 1.2) / 3600; //定
            }
        }

        public double CalculateCoolingOutdoorAirLoadConventional
        {
            get
            {
                // The full outdoor minus indoor difference, the cooling baseline that the two
                // recovered loads are compared against.
                return ((CalculateOutdoorCoolingEnthalpy - CalculateIndoorCoolingEnthalpy) //績
                        * selectionViewModel.RealAirVolume //工
                        * 1.2) / 3600; //定
            }
        }
        #endregion

        #region 冷房総熱回収
        /// <summary>
        /// 冷房用外気負荷(総熱回収)
        /// </summary>
        public double CalculateCoolingTotalHeatRecovered
        {
            get
            {
                // Outdoor minus supply enthalpy equals (outdoor − indoor) × efficiency, the load
                // removed from incoming air.
                return ((CalculateOutdoorCoolingEnthalpy - CalculateSupplyAirCoolingEnthalpy) //績
                        //工 01.プロセス
                        * selectionViewModel.RealAirVolume
                        //定
                        * 1.2) / 3600;
            }
        }

        /// <summary>
        /// 冷房運転時間
        /// </summary>
        public double CalculateCoolingOperationTime
        {
            get
            {
                // Computed the same way as the heating hours, but from the cooling settings, so
                // the two seasons can run different hours.
                return settings.CalculationCooling.HoursInDay
                     * settings.CalculationCooling.DaysInMonth
                     * settings.CalculationCooling.MonthsInYear;
            }
        }

        /// <summary>
        /// 冷房総熱回収による1年間の省エネ金額
        /// </summary>
        public double CalculateCoolingMoneySaved
        {
            get
            {
                // Uses the same shape as the heating money saved, with the cooling COP, hours and
                // energy cost.
                return CalculateCoolingTotalHeatRecovered
                     / settings.CalculationCooling.Cop
                     * CalculateCoolingOperationTime
                     * settings.CalculationCooling.EnergyCost;
            }
        }
        #endregion

        #region 冷房外気負荷で運転させて戻る1年間の回収金額
        public double CalculateCoolingRecoveredMoneyAirToAir
        {
            get
            {
                // The yearly cost for the air-to-air cooling load. It is added to the heating
                // value in AnnualCostChartData and PayBackChartData.
                return CalculateCoolingOutdoorAirLoadAirToAir
                     / settings.CalculationCooling.Cop
                     * CalculateCoolingOperationTime
                     * settings.CalculationCooling.EnergyCost;
            }
        }

        public double CalculateCoolingRecoveredMoneySensibleHeat
        {
            get
            {
                return CalculateCoolingOutdoorAirLoadSensibleHeat
                     / settings.CalculationCooling.Cop
                     * CalculateCoolingOperationTime
                     * settings.CalculationCooling.EnergyCost;
            }
        }

        public double CalculateCoolingRecoveredMoneyConventional
        {
            get
            {
                return CalculateCoolingOutdoorAirLoadConventional
                     / settings.CalculationCooling.Cop
                     * CalculateCoolingOperationTime
                     * settings.CalculationCooling.EnergyCost;
            }
        }

        #endregion

        #region 金額
        public decimal CalculatePriceAirToAir
        {
            get
            {
                // With no model selected the price is 0, so the payback line starts at 0 and ends
                // after year 0.
                if (settings.Selection.SelectModel == null)
                {
                    return 0;
                }

                // Looks the model up again by ID on every read. An ID missing from ModelList also
                // yields a price of 0.
                var model = settings.Options.ModelList.GetModelSetting(settings.Selection.SelectModel.ModelID);

                if (model == null)
                {
                    return 0;
                }

                // Unit price × number of units. Example: 250,000 × 2 = 500,000.
                return (decimal)model.AirToAirPrice * settings.Selection.SelectModel.Units;
            }
        }

        public decimal CalculatePriceSensibleHeat
        {
            get
            {
                if (settings.Selection.SelectModel == null)
                {
                    return 0;
                }

                ModelSetting model = settings.Options.ModelList.GetModelSetting(settings.Selection.SelectModel.ModelID);

                if (model == null)
                {
                    return 0;
                }

                // Follows the same lookup and zero rules as CalculatePriceAirToAir, but uses the
                // sensible heat exchanger price.
                return (decimal)model.SensibleHeatExchangerPrice * settings.Selection.SelectModel.Units;
            }
        }

        public decimal CalculatePriceConventional
        {
            get
            {
                if (settings.Selection.SelectModel == null)
                {
                    return 0;
                }

                ModelSetting model = settings.Options.ModelList.GetModelSetting(settings.Selection.SelectModel.ModelID);

                if (model == null)
                {
                    return 0;
                }

                // This price is subtracted from the air-to-air price to give the payback starting
                // amount.
                return (decimal)model.ConventionalVentilatorPrice * settings.Selection.SelectModel.Units;
            }
        }
        #endregion

        #endregion

        #region チャートデータ出力
        /// <summary>
        /// イメージ出力用初期化
        /// </summary>
        private void InitialChartImage()
        {
            //チャートの画像を、チャート個別サイズで画像化
            annualCostChart = new ImageChartSetting()
                                  {
                                      ImageWidth = 820,
                                      ImageHeight = 450,
                                      ImageMargin = 7,
                                  };

            // Uses the same 820 × 450 canvas and 7 px margin as the annual cost chart.
            payBackChart = new ImageChartSetting()
                                  {
                                      ImageWidth = 820,
                                      ImageHeight = 450,
                                      ImageMargin = 7,
                                  };

            // Is taller than the other charts because the grid holds the heating and cooling bar
            // charts stacked, each getting half of the 520 height.
            outdoorAirLoadChart = new ImageChartSetting()
                                  {
                                      ImageWidth = 820,
                                      ImageHeight = 520,
                                      ImageMargin = 7,
                                  };

            // Throws InvalidCastException if TargetView is some other element, and leaves
            // ChartView null if TargetView is null. Every later step needs this cast to succeed.
            ChartView = (RenderChartView)TargetView;

            //チャートのマージンは形状を整えたとき、スケールを外部へ溢れ出させない
            //その為、アートボードよりも上下左右7px引く(画像生成時に7pxBaseの大きさになるように)
            Action<FrameworkElement, Infragistics.Controls.Charts.XamDataChart, object, ImageChartSetting> setSize = (targetGrid, targetChart, context, imageSetting) =>
            {
                // Assigns the data before sizing so the measure and arrange below lay out the
                // chart with its real series.
                targetChart.DataContext = context;
                targetChart.Width = imageSetting.ImageWidth;
                targetChart.Height = imageSetting.ImageHeight;
                targetChart.Padding = new Thickness(imageSetting.ImageMargin);

                // Measuring and arranging by hand gives the chart its final size even when the
                // window has not laid it out yet. The chart is done first, then its containing
                // grid, both at the full canvas size.
                targetChart.Measure(imageSetting.Size);
                targetChart.Arrange(imageSetting.Rect);

                targetGrid.Width = imageSetting.ImageWidth;
                targetGrid.Height = imageSetting.ImageHeight;

                targetGrid.Measure(imageSetting.Size);
                targetGrid.Arrange(imageSetting.Rect);
            };

            // Reading AnnualCostChartData and PayBackChartData here builds each collection once
            // and binds it. Later changes to settings are not shown until this runs again.
            setSize(ChartView.ChartAnnualCostGrid, ChartView.ChartAnnualCost, AnnualCostChartData, annualCostChart);
            setSize(ChartView.ChartPayBackGrid, ChartView.ChartPayBack, PayBackChartData, payBackChart);

            // Without this cap the axis would scale to the data. With it, the y range is the price
            // gap plus 20%.
            ChartView.xmYAxisPayBack.MaximumValue = MaxPayBackValue;

            ChartView.ChartOutdoorAirLoadHeating.DataContext = OutdoorAirLoadChartDataHeating;
            ChartView.ChartOutdoorAirLoadCooling.DataContext = OutdoorAirLoadChartDataCooling;
            ChartView.ChartOutdoorAirLoadGrid.Width = outdoorAirLoadChart.ImageWidth;
            ChartView.ChartOutdoorAirLoadGrid.Height = outdoorAirLoadChart.ImageHeight;

            ChartView.ChartOutdoorAirLoadHeating.Width = outdoorAirLoadChart.ImageWidth;
            // Each bar chart gets half the grid height (260 of 520) and double the margin (14 px)
            // as padding, so two stacked charts fill the grid.
            ChartView.ChartOutdoorAirLoadHeating.Height = outdoorAirLoadChart.ImageHeight / 2;
            ChartView.ChartOutdoorAirLoadCooling.Width = outdoorAirLoadChart.ImageWidth;
            ChartView.ChartOutdoorAirLoadCooling.Height = outdoorAirLoadChart.ImageHeight / 2;

            ChartView.ChartOutdoorAirLoadHeating.Padding = new Thickness(outdoorAirLoadChart.ImageMargin * 2);
            ChartView.ChartOutdoorAirLoadCooling.Padding = new Thickness(outdoorAirLoadChart.ImageMargin * 2);

            // Width 820 by half height 260, placed at the origin, shared by both outdoor-air
            // charts.
            var size = new Size(outdoorAirLoadChart.ImageWidth, outdoorAirLoadChart.ImageHeight / 2);
            var rect = new Rect(0, 0, outdoorAirLoadChart.ImageWidth, outdoorAirLoadChart.ImageHeight / 2);

            ChartView.ChartOutdoorAirLoadHeating.Measure(size);
            ChartView.ChartOutdoorAirLoadHeating.Arrange(rect);
            ChartView.ChartOutdoorAirLoadCooling.Measure(size);
            ChartView.ChartOutdoorAirLoadCooling.Arrange(rect);

            // The grid is arranged after its two children, at the full 820 × 520 canvas.
            ChartView.ChartOutdoorAirLoadGrid.Measure(outdoorAirLoadChart.Size);
            ChartView.ChartOutdoorAirLoadGrid.Arrange(outdoorAirLoadChart.Rect);

            // Forces a synchronous layout pass on all three grids before the Loaded handlers are
            // attached.
            ChartView.ChartAnnualCostGrid.UpdateLayout();
            ChartView.ChartPayBackGrid.UpdateLayout();
            ChartView.ChartOutdoorAirLoadGrid.UpdateLayout();

            //チャート画像化(致命的に読込が遅い為 2度目のRenderイベント内を条件としています)
            ChartView.ChartAnnualCost.Loaded += OnLoadedChartAnnualCostEvent;
            // Loaded is hooked on the pay-back chart itself, but for the outdoor-air load it is
            // hooked on the grid that contains both bar charts.
            ChartView.ChartPayBack.Loaded += OnLoadedChartPayBackEvent;
            ChartView.ChartOutdoorAirLoadGrid.Loaded += OnLoadedChartOutdoorAirLoadEvent;
        }

        /// <summary>
        /// 年間ランニングコストチャート-Loadedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnLoadedChartAnnualCostEvent(object sender, EventArgs e)
        {
            // Detaches itself so this runs once per chart. It then waits for a layout update of
            // the label before capturing, and the forced UpdateLayout triggers that update.
            ChartView.ChartAnnualCost.Loaded -= OnLoadedChartAnnualCostEvent;
            ChartView.AnnualLastUpdateLabel.LayoutUpdated += OnUpdateChartAnnualCostEvent;
            ChartView.ChartAnnualCostGrid.UpdateLayout();
        }

        /// <summary>
        /// 年間ランニングコストチャート-LayoutUpdatedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnUpdateChartAnnualCostEvent(object sender, EventArgs e)
        {
            // Captures the grid first, then detaches so later layout passes do not render again or
            // call CheckImageMaked a second time.
            MakeChartImage(ChartView.ChartAnnualCostGrid, annualCostChart);

            ChartView.AnnualLastUpdateLabel.LayoutUpdated -= OnUpdateChartAnnualCostEvent;
            // Marked finished even if MakeChartImage failed, in which case the stored Image is
            // null.
            annualCostChart.IsFinish = true;
            CheckImageMaked();
        }

        /// <summary>
        /// ペイアウトチャート-Loadedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnLoadedChartPayBackEvent(object sender, EventArgs e)
        {
            // Follows the same one-shot Loaded then LayoutUpdated pattern as the annual cost
            // chart, using the pay-back label and grid.
            ChartView.ChartPayBack.Loaded -= OnLoadedChartPayBackEvent;
            ChartView.PayBackLastUpdateLabel.LayoutUpdated += OnUpdateChartPayBackEvent;
            ChartView.ChartPayBackGrid.UpdateLayout();
        }

        /// <summary>
        /// ペイアウトチャート-LayoutUpdatedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnUpdateChartPayBackEvent(object sender, EventArgs e)
        {
            // Renders the pay-back grid, detaches the handler, then marks this chart finished.
            MakeChartImage(ChartView.ChartPayBackGrid, payBackChart);

            ChartView.PayBackLastUpdateLabel.LayoutUpdated -= OnUpdateChartPayBackEvent;
            payBackChart.IsFinish = true;
            CheckImageMaked();
        }

        /// <summary>
        /// 外気負荷チャート-Loadedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnLoadedChartOutdoorAirLoadEvent(object sender, EventArgs e)
        {
            // Uses the grid's Loaded event and the outdoor-air label's LayoutUpdated to drive
            // capture of both bar charts as one image.
            ChartView.ChartOutdoorAirLoadGrid.Loaded -= OnLoadedChartOutdoorAirLoadEvent;
            ChartView.OutdoorAirLastUpdateLabel.LayoutUpdated += OnUpdateChartOutdoorAirLoadEvent;
            ChartView.ChartOutdoorAirLoadGrid.UpdateLayout();
        }

        /// <summary>
        /// 外気負荷-LayoutUpdatedイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnUpdateChartOutdoorAirLoadEvent(object sender, EventArgs e)
        {
            // The whole grid is captured, so heating and cooling appear together in a single PNG.
            MakeChartImage(ChartView.ChartOutdoorAirLoadGrid, outdoorAirLoadChart);

            ChartView.OutdoorAirLastUpdateLabel.LayoutUpdated -= OnUpdateChartOutdoorAirLoadEvent;
            outdoorAirLoadChart.IsFinish = true;
            CheckImageMaked();
        }

        /// <summary>
        /// 対象控から、画像を生成して、byte配列として格納
        /// </summary>
        /// <param name="targetControl"></param>
        /// <param name="imageSetting"></param>
        private void MakeChartImage(FrameworkElement targetControl, ImageChartSetting imageSetting)
        {
            try
            {
                // Paints the control through a VisualBrush into a rectangle the size of the
                // canvas, so the output does not depend on the control's position in its parent.
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    VisualBrush visualBrush = new VisualBrush(targetControl);
                    drawingContext.DrawRectangle(visualBrush, null, imageSetting.Rect);
                }

                // The bitmap takes the control's laid-out size at 96 DPI, one pixel per
                // device-independent unit. This equals the canvas size only if layout matched the
                // earlier measure and arrange.
                var bitmap = new RenderTargetBitmap((int)targetControl.ActualWidth,
                                                   (int)targetControl.ActualHeight,
                                                   96,
                                                   96,
                                                   PixelFormats.Default);
                bitmap.Render(drawingVisual);


                // Encodes the single rendered frame as PNG.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    // GetBuffer returns the stream's internal array. That array can be longer than
                    // the bytes written.
                    imageSetting.Image = ms.GetBuffer();
                }
            }
            catch (Exception e)
            {
                // Any failure in drawing, rendering or encoding is traced and not rethrown, and
                // leaves a null image.
                Trace.Write(e);

                imageSetting.Image = null;
            }
        }

        /// <summary>
        /// イメージ出力チェック
        /// </summary>
        private void CheckImageMaked()
        {
            // Runs after each capture but acts only when the third chart finishes, in whatever
            // order the three finish.
            if (annualCostChart.IsFinish && payBackChart.IsFinish && outdoorAirLoadChart.IsFinish)
            {
                //計算結果のレポートで使うグラフのイメージ作成が完了したら
                //userSettingに格納
                userSetting.TemporarySetting.AnnualCostImage = annualCostChart.Image;
                userSetting.TemporarySetting.PayBackImage = payBackChart.Image;
                userSetting.TemporarySetting.OutdoorAirLoadImage = outdoorAirLoadChart.Image;
                // The window is looked up before ClaerViewEvent, because that call sets TargetView
                // to null.
                var currentWindow = Window.GetWindow(TargetView);
                ClaerViewEvent();
                // Closing the window ends the off-screen rendering. By then the images are already
                // stored in TemporarySetting.
                currentWindow.Close();
            }
        }

        /// <summary>
        /// 開放処理
        /// </summary>
        public void ClaerViewEvent()
        {
            // A second call, or one after CheckImageMaked, returns here because TargetView is
            // already null.
            if (TargetView == null)
            {
                return;
            }

            // Every handler is removed, including ones already removed. Removing a handler that is
            // not attached has no effect, so this works at any stage of the capture.
            ChartView.ChartAnnualCost.Loaded -= OnLoadedChartAnnualCostEvent;
            ChartView.AnnualLastUpdateLabel.LayoutUpdated -= OnUpdateChartAnnualCostEvent;
            ChartView.ChartPayBack.Loaded -= OnLoadedChartPayBackEvent;
            ChartView.PayBackLastUpdateLabel.LayoutUpdated -= OnUpdateChartPayBackEvent;
            ChartView.ChartOutdoorAirLoadGrid.Loaded -= OnLoadedChartOutdoorAirLoadEvent;
            ChartView.OutdoorAirLastUpdateLabel.LayoutUpdated -= OnUpdateChartOutdoorAirLoadEvent;
            // Clears the bindings so the charts stop holding the data collections.
            ChartView.ChartAnnualCost.DataContext = null;
            ChartView.ChartPayBack.DataContext = null;
            ChartView.ChartOutdoorAirLoadHeating.DataContext = null;
            ChartView.ChartOutdoorAirLoadCooling.DataContext = null;

            TargetView = null;
            ChartView = null;
        }

        /// <summary>
        /// チャートイメージ出力用初期化
        /// </summary>
        public void SetInitialChartImage()
        {
            // The public entry point. TargetView must already be the RenderChartView, and the
            // chart images appear in TemporarySetting only after the three Loaded and
            // LayoutUpdated rounds complete.
            InitialChartImage();
        }

        #endregion
    }

    /// <summary>
    /// チャートタイプ設定クラス
    /// </summary>
    public class ImageChartSetting
    {
        /// <summary>
        /// 画像幅
        /// </summary>
        public double ImageWidth { get; set; }
        
        /// <summary>
        /// 画像高さ
        /// </summary>
        public double ImageHeight { get; set; }
        
        /// <summary>
        /// 画像マージン
        /// </summary>
        public double ImageMargin { get; set; }
        
        /// <summary>
        /// 画像バイナリ
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// 本イメージ出力完了
        /// </summary>
        public bool IsFinish { get; set; }

        /// <summary>
        /// 画像サイズ生成
        /// </summary>
        public Size Size
        {
            get
            {
                // Is built fresh from the current width and height on each read, so later changes
                // to the sizes take effect.
                return new Size(ImageWidth, ImageHeight);
            }
        }

        /// <summary>
        /// 画像Rect生成
        /// </summary>
        public Rect Rect
        {
            get
            {
                // Places the rectangle at the origin (0, 0), using the size from the Size
                // property.
                return new Rect(Size);
            }
        }
    }
}
