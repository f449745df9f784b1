/*
 * Computes arc energy as the trapezoidal time integral of |v|·|i|. The integral runs from the
 * first sample to the last current sample that lies outside a band around the current's mean, and
 * the formatted reading goes to MathResult. The constructor sets the defaults the base class works
 * from: unit J, voltage channel 0 and current channel 3 both user-settable, and tolerance 0.05.
 * Calculate returns whether a value was produced, and on failure writes "- " plus the unit instead
 * of a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    class CalcArchingPower : LVDShortMathBase
    {
        public CalcArchingPower()
        {
            Title = "燃弧能量";
            MathName = "燃弧能量";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的燃弧能量，并给出读数结果。";

            // 这里说明一下其他参数的使用事项：
            // VoltCh01Index～VoltCh03Index是三个电压的索引；CurrentCh01Index～CurrentCh03Index是电流索引
            // 所有的索引都是从0开始的，如果为负数，表示不设置该参数；
            // 但是如果xxxYyyIndex=-1表示不设置，但是Zzz设置为Enable的时候，要么程序代码出错，要么界面设置出错
            // 比如电压通道1，电压通道2，电流通道1都要设置，则索引分别====> VoltCh01Index=n，VoltCh02Index=m，CurrentCh01Index=m+1；
            // 如果加上其他参数，则再顺延
            MathUnit = "J";
            AllData = false;
            VoltCh01Index = 0;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            // Tolerance scales the channel's full range into the half-width of the band around the
            // mean. Only max − min sets the width; the mean only places the band. With max 10, min
            // -10 and 0.05, the band is mean ± 1.
            Tolerance = 0.05;

            VoltCh01IndexEnable = true;  // VoltCh01Index的索引控制，是否能在界面上设定数值
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = true;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = true;

            // 如果是增加的参数， 加在以上的后面。
        }

        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool bCaled = false;

            // 统一获取索引变量值
            int VChIndex = GetMathVoltCh();
            int ChIndex = GetMathCurrentCh();

            double result = 0;

            try
            {
                // 参数防护，不能为非法值，检查是否计算范围在0～总数。
                if (ChIndex >= 0 && ChIndex < datas.Count)
                {
                    // 获取数据
                    List<double> chI = datas[ChIndex];
                    List<double> chV = datas[VChIndex];

                    double average  = MathNet.Numerics.Statistics.Statistics.Mean(chI);
                    double max      = MathNet.Numerics.Statistics.Statistics.Maximum(chI);
                    double min      = MathNet.Numerics.Statistics.Statistics.Minimum(chI);

                    double upEdgeV   = average + (max - min) * Tolerance;
                    double downEdgeV = average - (max - min) * Tolerance;

                    bool bFoundForward = false;

                    // Scans backward from the end for the last current sample outside the band.
                    // Because i runs one ahead of the tested index, nValidCount becomes that
                    // sample's index plus one. Example: 1000 samples whose last out-of-band sample
                    // is index 799 stop the scan with nValidCount = 800.
                    int i = chI.Count;
                    int nValidCount = 0;
                    while (!bFoundForward && i > 0)
                    {

                        // 从后往前检索，找到的最后一个开始位置
                        if (chI[i-1] > upEdgeV || chI[i-1] < downEdgeV)
                        {
                            nValidCount = i;
                            bFoundForward = true;
                        }
                        else
                        {
                            // Resetting here keeps nValidCount at 0 once the scan reaches the
                            // start, so a channel that never leaves the band, or an empty one, is
                            // reported as not calculated.
                            nValidCount = 0;
                            bFoundForward = false;
                        }

                        i--;
                    }

                    // 时间差分单位
                    double deltaT = HResolution;

                    if (nValidCount > 0)
                    {
                        double leftValue = 0, rightValue = 0;

                        // Sums intervals 0 through nValidCount − 2, so the window always starts at
                        // sample 0 and ends at the last out-of-band sample. nValidCount = 1 runs
                        // no interval but still succeeds with 0.
                        for (i = 0; i < nValidCount - 1; i++)
                        {
                            // Absolute values make every step add non-negative energy whatever the
                            // signs. Example: v = 10, i = 2 then v = 12, i = 3 with deltaT = 1e-6
                            // add (20 + 36) × 1e-6 / 2 = 2.8e-5.
                            leftValue = Math.Abs(chV[i]) * Math.Abs(chI[i]);
                            rightValue = Math.Abs(chV[i + 1]) * Math.Abs(chI[i + 1]);

                            // 梯形积分得到的结果，也就是公因数1/2
                            result += (leftValue + rightValue) * deltaT / 2.0;
                        }

                        bCaled = true;
                    }
                    else
                        bCaled = false;
                }
            }
            catch (Exception ex)
            {
                bCaled = false;
                System.Console.WriteLine(ex.Message); // 输出异常
            }


            if (bCaled)
            {
                // MathUnit is J from the constructor, so the voltage channel's entry in units is
                // used only if MathUnit is emptied.
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[VChIndex]);
                }
            }
            else
            {
                if (MathUnit != "")
                {
                    MathResult = "- " + MathUnit;
                }
                else
                {
                    MathResult = "- " + units[VChIndex];
                }
            }

            return bCaled;
        }
    }
}
