using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

namespace MelviRix.LVDShortMath
{
    /// <summary>
    /// Peak-to-peak value of the selected channel.
    /// </summary>
    public class CalcPeakToPeak : LVDShortMathBase
    {
        public CalcPeakToPeak()
        {
            this.Title = "峰峰值";
            this.MathName = "峰峰值";
            this.MathResult = "";
            this.MathComment = "查找指定波形指定数据段中的峰峰值，并给出读数结果。";
            // An empty MathUnit makes the result take the channel's own unit from units.
            this.MathUnit = "";
            this.AllData = false;
            this.VoltCh01Index = 0;
            this.VoltCh02Index = -1;
            this.VoltCh03Index = -1;
            this.CurrentCh01Index = -1;
            this.CurrentCh02Index = -1;
            this.CurrentCh03Index = -1;
            this.Tolerance = 0.05;
            this.VoltCh01IndexEnable = false;
            this.VoltCh02IndexEnable = false;
            this.VoltCh03IndexEnable = false;
            this.CurrentCh01IndexEnable = false;
            this.CurrentCh02IndexEnable = false;
            this.CurrentCh03IndexEnable = false;
            this.ToleranceEnable = false;
        }
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool result = false;
            int ch = GetMathCh();
            double resultValue = 0;
            try
            {
                if (ch >= 0 && ch < datas.Count)
                {
                    List<double> data = datas[ch];
                    double max = data.Maximum();
                    double min = data.Minimum();
                    // For max 5 and min -3, the result is 8.
                    resultValue = Math.Abs(max - min);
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
                if (this.MathUnit != "")
                {
                    this.MathResult = ConvertValueWithUnit(resultValue, this.MathUnit);
                }
                else
                {
                    // units must have an entry for ch. This lookup is outside the try block, so a
                    // short list throws to the caller.
                    this.MathResult = ConvertValueWithUnit(resultValue, units[ch]);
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
                    // ElementAtOrDefault returns null for an out-of-range ch. Concatenating null
                    // gives just "- " instead of throwing.
                    this.MathResult = "- " + units.ElementAtOrDefault(ch);
                }
            }
            return result;
        }
    }
}
