/*
 * Checks the named short-time measurements by feeding them synthetic four-channel 50 Hz records
 * and comparing the formatted result strings. The helpers chain together: Sine builds one 0.2 s
 * channel, Record puts voltage at index 0 and current at index 3, Calculate creates a measurement
 * by name and asserts that it succeeded, and Value strips the unit so numbers can be compared
 * within a tolerance. Further tests cover the factory catalogue, cubic curve fitting, CopyTo and
 * PropertyChanged, unit-prefix formatting, channel preference and results that cannot be computed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra.Double;
using MelviRix.LVDShortMath;
using Xunit;

namespace LVDShortMath.Tests
{
    public class LVDShortMathTests
    {
        /// <summary>
        /// Sample spacing in seconds. At 50 Hz this gives 200 samples per cycle, and the 2000
        /// samples of Sine span 10 cycles.
        /// </summary>
        const double HResolution = 1e-4;
        /// <summary>
        /// The three voltage units and one current unit line up with the four slots that Record
        /// builds.
        /// </summary>
        static readonly List<string> Units = new List<string> { "V", "V", "V", "A" };

        // 0.2s、采样间隔 0.1ms 的 50Hz 正弦，只在 [from, to) 内有值，phase 为滞后角度
        static List<double> Sine(double amplitude, double phase = 0, double from = 0, double to = 1)
        {
            List<double> list = new List<double>();
            // The count is fixed, so every channel built by Sine has the same length.
            for (int i = 0; i < 2000; ++i)
            {
                double t = i * HResolution;
                list.Add(t >= from && t < to ? amplitude * Math.Sin(2 * Math.PI * 50 * t - phase * Math.PI / 180) : 0);
            }
            return list;
        }

        // 电压在 Ch01（索引 0），电流在 Ch04（索引 3）
        static List<List<double>> Record(List<double> volt, List<double> current = null)
        {
            List<double> zero = Sine(0);
            // All three zero slots reference the same list. Tests that need another signal there
            // assign a new list to the slot instead of editing it.
            return new List<List<double>> { volt, zero, zero, current ?? zero };
        }

        static LVDShortMathBase Calculate(string mathName, List<List<double>> datas, List<string> units = null, double hResolution = HResolution)
        {
            LVDShortMathBase math = LVDShortMathFactory.Factory.CreateMathByName(mathName);
            // The measurement's result string is used as the failure message, so a failed call
            // shows which text it produced.
            Assert.True(math.Calculate(datas, units ?? Units, hResolution), math.MathResult);
            return math;
        }

        static double Value(LVDShortMathBase math, string unit)
        {
            // With an empty unit this check always passes, and the whole string is parsed.
            Assert.EndsWith(unit, math.MathResult);
            return double.Parse(math.MathResult.Substring(0, math.MathResult.Length - unit.Length));
        }

        static List<List<double>> Burst()
        {
            // 311 V of voltage throughout. The 10 A current runs only from 0.02 s to 0.16 s, which
            // is 0.14 s or 7 cycles, so the burst tests below can be checked by hand.
            return Record(Sine(311), Sine(10, 0, 0.02, 0.16));
        }

        [Fact]
        public void CatalogueListsTheSeventeenMeasurementsInOrder()
        {
            string[] names = { "最大值", "最小值", "峰峰值", "有效值", "平均值", "频率", "面积", "功率因素", "电流有效值", "电流有效值(国标)",
                "电流峰值", "通电时间", "焦耳积分", "燃弧时间", "燃弧能量", "合闸角度", "有功功率" };
            // The order matters: the catalogue is compared element by element against these
            // seventeen names.
            Assert.Equal(names, LVDShortMathFactory.Factory.MathItems.Select(item => item.MathName));
        }

        [Fact]
        public void CreatesNewInstancesByNameAndByType()
        {
            foreach (LVDShortMathBase item in LVDShortMathFactory.Factory.MathItems)
            {
                LVDShortMathBase created = LVDShortMathFactory.Factory.CreateMathByName(item.MathName);
                Assert.Equal(item.GetType(), created.GetType());
                // Each call to the factory must return a fresh object, not the catalogue entry
                // itself.
                Assert.NotSame(item, created);
            }
            Assert.IsType<CalcRMS>(LVDShortMathFactory.Factory.CreateMathByType("CalcRMS"));
            // An unknown name yields null rather than an exception.
            Assert.Null(LVDShortMathFactory.Factory.CreateMathByName("不存在"));
        }

        [Fact]
        public void MaxOfVoltage()
        {
            Assert.Equal("311.0000V", Calculate("最大值", Record(Sine(311))).MathResult);
        }

        [Fact]
        public void MinOfVoltage()
        {
            Assert.Equal("-311.0000V", Calculate("最小值", Record(Sine(311))).MathResult);
        }

        [Fact]
        public void PeakToPeakOfVoltage()
        {
            Assert.Equal("622.0000V", Calculate("峰峰值", Record(Sine(311))).MathResult);
        }

        [Fact]
        public void RmsOfVoltage()
        {
            // 311 / √2 ≈ 219.9102.
            Assert.Equal("219.9102V", Calculate("有效值", Record(Sine(311))).MathResult);
        }

        [Fact]
        public void MeanOfVoltageWithOffset()
        {
            // The sine covers whole cycles and averages to zero, so the mean is only the 5 V
            // offset.
            Assert.Equal("5.0000V", Calculate("平均值", Record(Sine(311).Select(v => v + 5).ToList())).MathResult);
        }

        [Fact]
        public void FrequencyOfVoltage()
        {
            Assert.Equal("50.0000Hz", Calculate("频率", Record(Sine(311))).MathResult);
        }

        [Fact]
        public void AreaIsTrapezoidal()
        {
            List<double> ramp = Enumerable.Range(0, 11).Select(i => (double)i).ToList();
            // The samples 0..10 are spaced 0.1 apart. The trapezoid rule gives 10 × 10 / 2 × 0.1 =
            // 5.
            Assert.Equal("5.0000V", Calculate("面积", new List<List<double>> { ramp }, new List<string> { "V" }, 0.1).MathResult);
        }

        [Fact]
        public void PowerFactorOfCurrentLaggingBySixtyDegrees()
        {
            // The current lags the voltage by 60°, so the expected power factor is cos 60° = 0.5.
            // Here the empty unit makes Value parse the bare number.
            Assert.Equal(0.5, Value(Calculate("功率因素", Record(Sine(311), Sine(10, 60, 0.02, 0.16))), ""), 0.02);
        }

        [Fact]
        public void StableCurrentRmsOfBurst()
        {
            // Only the 7 cycles that carry current count. 10 / √2 ≈ 7.0711, not the lower value
            // the whole 0.2 s window would give.
            Assert.Equal(7.0711, Value(Calculate("电流有效值", Burst()), "A"), 0.001);
        }

        [Fact]
        public void StableCurrentRmsNationalStandardOfBurst()
        {
            // Expects the same 7.0711 A as the plain stable RMS for this burst.
            Assert.Equal(7.0711, Value(Calculate("电流有效值(国标)", Burst()), "A"), 0.001);
        }

        [Fact]
        public void CurrentPeakIsLargestAbsoluteValue()
        {
            // Sine(10) − 2 ranges from −12 to 8. The peak is the largest absolute value, 12, not
            // the largest signed value, 8.
            Assert.Equal("12.0000A", Calculate("电流峰值", Record(Sine(311), Sine(10).Select(i => i - 2).ToList())).MathResult);
        }

        [Fact]
        public void PowerOnTimeOfBurst()
        {
            // 0.16 − 0.02 = 0.14 s, the span in which current flows.
            Assert.Equal(0.14, Value(Calculate("通电时间", Burst()), "s"), 0.0005);
        }

        [Fact]
        public void JouleIntegralOfBurst()
        {
            // I²t = (10 / √2)² × 0.14 = 50 × 0.14 = 7.
            Assert.Equal(7, Value(Calculate("焦耳积分", Burst()), "J"), 0.01);
            // 起点和终点相邻时也要计入最后一个梯形
            List<double> zero = new List<double> { 0, 0, 0, 0 };
            // The squares of the two non-zero samples are 4 and 4. One trapezoid of width 1
            // between them gives (4 + 4) / 2 × 1 = 4.
            Assert.Equal("4.0000J", Calculate("焦耳积分", new List<List<double>> { zero, zero, zero, new List<double> { 0, 2, -2, 0 } }, Units, 1).MathResult);
        }

        [Fact]
        public void ArcingTimeEndsWithTheCurrent()
        {
            // The expected 0.16 s equals the burst's end time counted from the start of the
            // record, not its 0.14 s duration.
            Assert.Equal(0.16, Value(Calculate("燃弧时间", Burst()), "s"), 0.0005);
        }

        [Fact]
        public void ArcingEnergyOfBurst()
        {
            // 311V × 10A / 2 × 0.14s
            Assert.Equal(217.7, Value(Calculate("燃弧能量", Burst()), "J"), 0.1);
        }

        [Fact]
        public void CloseAngleInDegrees()
        {
            // 0.1s 的上升过零点之后 60 度合闸，电压跌到 0
            List<double> volt = Sine(311, 0, 0, 0.1 + 60.0 / 360 / 50);
            // 60 / 360 of a 0.02 s period is about 3.33 ms after the rising zero crossing at 0.1
            // s. A tolerance of 1.5° allows for the 0.1 ms sample step.
            Assert.Equal(60, Value(Calculate("合闸角度", Record(volt)), "度"), 1.5);
        }

        [Fact]
        public void ActivePowerOfCurrentInPhase()
        {
            // With current in phase, the expected value is near 311 × 10 / 2 ≈ 1555 W, shown with
            // the k prefix.
            Assert.Equal("1.5558kW", Calculate("有功功率", Record(Sine(311), Sine(10))).MathResult);
            // 311V × 10A / 2 × cos60°
            Assert.Equal(777.5, Value(Calculate("有功功率", Record(Sine(311), Sine(10, 60))), "W"), 1.0);
        }

        [Fact]
        public void CurveFittingFindsCubicCoefficients()
        {
            double[,] points = new double[10, 2];
            for (int i = 0; i < 10; ++i)
            {
                points[i, 0] = i;
                // Points lie exactly on y = 1 + 2x − 3x² + 0.5x³, so a degree-3 fit should recover
                // these coefficients.
                points[i, 1] = 1 + 2 * i - 3 * i * i + 0.5 * i * i * i;
            }
            CustomArithmetic ca = new CustomArithmetic();
            DenseVector c = ca.CalcCurveFittingCoefficient(points, 3);
            // Coefficients come back in ascending power order, rounded to 6 places to absorb
            // floating-point error.
            Assert.Equal(new[] { 1, 2, -3, 0.5 }, c.Select(x => Math.Round(x, 6)));
            // At x = 10: 1 + 20 − 300 + 500 = 221.
            Assert.Equal(221, ca.CalcMultinomialValue(10, c, 3), 1e-6);
        }

        [Fact]
        public void CopyToCarriesSettingsAndPropertyChangedIsRaised()
        {
            LVDShortMathBase source = LVDShortMathFactory.Factory.CreateMathByName("频率");
            source.VoltCh01Index = 2;
            source.Tolerance = 0.1;
            LVDShortMathBase target = LVDShortMathFactory.Factory.CreateMathByName("最大值");
            source.CopyTo(target);
            // The target was created as the maximum measurement, yet after CopyTo it has the
            // source's name and unit too. ToleranceEnable is expected true although the source
            // never set it.
            Assert.Equal(new object[] { "频率", "Hz", 2, 0.1, true },
                new object[] { target.MathName, target.MathUnit, target.VoltCh01Index, target.Tolerance, target.ToleranceEnable });

            List<string> names = new List<string>();
            target.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            target.OnPropertyChanged("MathResult");
            Assert.Equal(new[] { "MathResult" }, names);
        }

        [Theory]
        [InlineData(2e6, "2.0000MV")]
        [InlineData(2000, "2.0000kV")]
        [InlineData(2, "2.0000V")]
        [InlineData(5e-4, "0.5000mV")]
        [InlineData(5e-7, "0.5000uV")]
        [InlineData(1e-10, "0.0000V")]
        [InlineData(double.NaN, "*** V")]
        public void ResultIsFormattedWithUnitPrefix(double value, string expected)
        {
            // A one-sample, one-channel record makes the maximum equal the input value. The prefix
            // is picked from its size: 5e-4 V becomes 0.5000mV. 1e-10 V gets no prefix and rounds
            // to 0.0000V, and NaN is shown as "*** V".
            Assert.Equal(expected, Calculate("最大值", new List<List<double>> { new List<double> { value } }).MathResult);
        }

        [Fact]
        public void VoltageChannelIsPreferredThenCurrentChannel()
        {
            LVDShortMathBase math = LVDShortMathFactory.Factory.CreateMathByName("最大值");
            math.VoltCh01Index = -1;
            math.VoltCh02Index = 1;
            math.CurrentCh01Index = 3;
            Assert.True(math.Calculate(Record(Sine(311), Sine(10)), Units, HResolution));
            // Voltage channel 1 is disabled with −1. Voltage channel 2 then points at a flat slot,
            // and its 0 V is used even though current is present.
            Assert.Equal("0.0000V", math.MathResult);
            math.VoltCh02Index = -1;
            Assert.True(math.Calculate(Record(Sine(311), Sine(10)), Units, HResolution));
            // With both voltage channels off, the current channel at index 3 is measured and its
            // unit becomes A.
            Assert.Equal("10.0000A", math.MathResult);
        }

        [Fact]
        public void MeasurementsThatCannotBeMadeReturnFalseAndDash()
        {
            LVDShortMathBase frequency = LVDShortMathFactory.Factory.CreateMathByName("频率");
            Assert.False(frequency.Calculate(Record(Sine(0)), Units, HResolution));
            // A flat signal has no period, so the call returns false and the value is shown as a
            // dash with the unit.
            Assert.Equal("- Hz", frequency.MathResult);

            LVDShortMathBase currentMax = LVDShortMathFactory.Factory.CreateMathByName("电流峰值");
            // A one-channel list has no index 3, so there is no current channel.
            Assert.False(currentMax.Calculate(new List<List<double>> { Sine(311) }, Units, HResolution));
            Assert.Equal("- A", currentMax.MathResult);

            LVDShortMathBase powerFactor = LVDShortMathFactory.Factory.CreateMathByName("功率因素");
            // Current present for the whole record, unlike the bursts above, is expected to fail
            // with a dash and an empty unit.
            Assert.False(powerFactor.Calculate(Record(Sine(311), Sine(10, 60)), Units, HResolution));
            Assert.Equal("- ", powerFactor.MathResult);
            // 电流为 0 时不能卡死
            Assert.True(Task.Run(() => Assert.False(powerFactor.Calculate(Record(Sine(311)), Units, HResolution))).Wait(5000));
            // 频率按 Ch01 计算，Ch01 无信号时失败
            List<List<double>> voltOnCh02 = Record(Sine(0), Sine(10, 60, 0.02, 0.16));
            // Voltage is moved to list index 1 and VoltCh01Index points there, while index 0 stays
            // flat. The call is still expected to fail.
            voltOnCh02[1] = Sine(311);
            powerFactor.VoltCh01Index = 1;
            Assert.False(powerFactor.Calculate(voltOnCh02, Units, HResolution));

            foreach (string name in new[] { "最大值", "最小值", "峰峰值", "有效值", "平均值", "面积" })
            {
                LVDShortMathBase math = LVDShortMathFactory.Factory.CreateMathByName(name);
                // Index 4 is past the four channels that Record builds.
                math.VoltCh01Index = 4;
                Assert.False(math.Calculate(Record(Sine(311)), Units, HResolution));
                Assert.Equal("- ", math.MathResult);
            }
        }
    }
}
