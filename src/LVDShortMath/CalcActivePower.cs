/*
 * Computes the mean active power of one voltage channel and one current channel. Calculate
 * multiplies the two waveforms sample by sample, integrates the product with the trapezoidal rule
 * and divides by the elapsed time. It writes the formatted reading, or a dash placeholder, to
 * MathResult and returns whether it succeeded. The constructor presets voltage channel 0, current
 * channel 3, unit W, and a 0.05 tolerance that is left disabled. Calculate obtains the active
 * channels through the inherited GetMathVoltCh and GetMathCurrentCh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

namespace MelviRix.LVDShortMath
{
    class CalcActivePower : LVDShortMathBase
    {
        /// <summary>
        /// Only the first voltage selector and the first current selector are enabled; the second
        /// and third selectors are set to -1.
        /// </summary>
        public CalcActivePower()
        {
            this.Title = "有功功率";
            this.MathName = "有功功率";
            this.MathResult = "";
            this.MathComment = "运算指定波形指定数据段的有功功率，并给出读数结果。";
            this.MathUnit = "W";
            this.AllData = false;
            this.VoltCh01Index = 0;
            this.VoltCh02Index = -1;
            this.VoltCh03Index = -1;
            this.CurrentCh01Index = 3;
            this.CurrentCh02Index = -1;
            this.CurrentCh03Index = -1;
            this.Tolerance = 0.05;
            this.VoltCh01IndexEnable = true;
            this.VoltCh02IndexEnable = false;
            this.VoltCh03IndexEnable = false;
            this.CurrentCh01IndexEnable = true;
            this.CurrentCh02IndexEnable = false;
            this.CurrentCh03IndexEnable = false;
            this.ToleranceEnable = false;
        }
        /// <summary>
        /// HResolution is taken as the time between samples. An exception raised during the
        /// calculation is printed to the console and reported as a failed reading.
        /// </summary>
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool result = false;
            int ch_volt = GetMathVoltCh();
            int ch_current = GetMathCurrentCh();
            double resultValue = 0;
            try
            {
                // The current index must be above zero, and both indices must be below
                // datas.Count; otherwise result stays false and the placeholder is written.
                if ((ch_volt >= 0 && ch_current > 0 && ch_volt < datas.Count) && (ch_current < datas.Count))
                {
                    List<double> data_volt = datas[ch_volt];
                    List<double> data_current = datas[ch_current];
                    double power_left = 0;
                    double power_right = 0;
                    // Example: volts 1, 2, 3 and amps 1, 1, 1 at HResolution 0.001 give trapezoids
                    // of 0.0015 and 0.0025, a total of 0.004 J. Dividing by 2 × 0.001 s gives 2 W.
                    // The current list must be at least as long as the voltage list, or the
                    // indexer throws into the catch.
                    for (int i = 0; i < data_volt.Count - 1; i++)
                    {
                        power_left = data_volt[i] * data_current[i]; 
                        power_right = data_volt[i + 1] * data_current[i + 1];
                        resultValue = resultValue + (power_left + power_right) * HResolution / 2;
                    }
                    resultValue = resultValue / ((data_volt.Count-1) * HResolution);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Console.WriteLine(ex.Message);
            }

            if (result)
            {
                // MathUnit is W by default, so the channel's own unit from units is used only when
                // MathUnit has been cleared.
                if (this.MathUnit!="")
                {
                    this.MathResult = ConvertValueWithUnit(resultValue, this.MathUnit);
                }
                else
                {
                    this.MathResult = ConvertValueWithUnit(resultValue, units[ch_volt]);
                }
            }
            else
            {
                if (this.MathUnit != "")
                {
                    this.MathResult = "- " + this.MathUnit;
                }
                else
                {
                    this.MathResult = "- " + units[ch_volt];
                }
            }
            return result;
        }
    }
}
