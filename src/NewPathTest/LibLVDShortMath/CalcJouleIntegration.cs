/*
 * Computes the Joule integral of one current channel, the trapezoidal time integral of i². The
 * span runs from the first sample outside a band around the current's mean to the last such
 * sample. Calculate builds the band from the channel's mean and range scaled by Tolerance, finds
 * both ends with a forward and a backward scan, and integrates only when the start lies strictly
 * before the end. The constructor makes current channel 3 and the tolerance user-settable. The
 * outcome goes to MathResult with unit J, or as "- J" on failure.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using MathNet.Numerics.Statistics;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    class CalcJouleIntegration : LVDShortMathBase
    {
        public CalcJouleIntegration()
        {
            Title = "焦耳积分";
            MathName = "焦耳积分";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的焦耳积分，并给出读数结果。";

            // 这里说明一下其他参数的使用事项：
            // VoltCh01Index～VoltCh03Index是三个电压的索引；CurrentCh01Index～CurrentCh03Index是电流索引
            // 所有的索引都是从0开始的，如果为负数，表示不设置该参数；
            // 但是如果xxxYyyIndex=-1表示不设置，但是Zzz设置为Enable的时候，要么程序代码出错，要么界面设置出错
            // 比如电压通道1，电压通道2，电流通道1都要设置，则索引分别====> VoltCh01Index=n，VoltCh02Index=m，CurrentCh01Index=m+1；
            // 如果加上其他参数，则再顺延
            MathUnit = "J";
            AllData = false;
            VoltCh01Index = -1;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            // With a channel range of 200 and this tolerance, the band edges sit 10 either side of
            // the mean.
            Tolerance = 0.05;

            VoltCh01IndexEnable = false;  // VoltCh01Index的索引控制，是否能在界面上设定数值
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
            int ChIndex = GetMathCurrentCh();

            double result = 0;

            try
            {
                if (ChIndex >= 0 && ChIndex < datas.Count)
                {
                    //时间差分，注意单位如果是实际单位data xxHz(1ns) / data xxxHz(1us)
                    double deltaT =  HResolution;



                    // 获取数据
                    List<double> chI = datas[ChIndex];

                    // The statistics cover the whole channel, so a single large spike widens the
                    // band for every sample.
                    double average = MathNet.Numerics.Statistics.Statistics.Mean(chI);
                    double max = MathNet.Numerics.Statistics.Statistics.Maximum(chI);
                    double min = MathNet.Numerics.Statistics.Statistics.Minimum(chI);

                    double upEdgeV   = average + (max - min) * Tolerance;
                    double downEdgeV = average - (max - min) * Tolerance;

                    // 下面的代码通过找到满足条件的数据段，让后用梯形积分的方法，计算得到结果，
                    // 其中梯形积分方程，包括了公因数1/2

                    // 1.1 正向从前向后，找到起始有效值
                    int stableStart = 0;
                    int i = 0;
                    bool bValidEdge = false;
                    // Stops at the first sample outside the band. If there is none, bCaled ends
                    // false, stableStart stays 0 and the backward scan is skipped.
                    while (i < chI.Count)
                    {
                        if (chI[i] > upEdgeV || chI[i] < downEdgeV)
                        {
                            stableStart = i;
                            bValidEdge = true;
                            bCaled = true;
                            break;
                        }
                        else
                        {
                            bValidEdge = false;
                            bCaled = false;
                        }

                        i++;
                    }

                    // 1.2 反向查找结束点
                    int stableEnd = chI.Count - 1;
                    bValidEdge = false;
                    // Once the forward scan has found a sample, the backward scan must find one
                    // too, at worst the same sample. So bCaled stays true here and stableEnd lands
                    // on the last out-of-band index.
                    if (bCaled)
                    {
                        while (stableEnd >= 0)
                        {

                            if (chI[stableEnd] > upEdgeV || chI[stableEnd] < downEdgeV)
                            {
                                bValidEdge = true;
                                bCaled = true;
                                break;
                            }
                            else
                            {
                                bValidEdge = false;
                                bCaled = false;
                            }

                            stableEnd--;
                        }
                    }


                    // 2.计算结果，先进行判断，起始点是否小于终值
                    if (bCaled && stableStart < stableEnd)
                    {
                        // The window is at least two samples wide here. A lone out-of-band sample
                        // gives stableStart == stableEnd and falls into the else branch as a
                        // failure.
                        double leftValue = 0, rightValue = 0;

                        // Each pass covers the interval i..i+1, so the last pass reaches stableEnd
                        // itself. Example: samples 2 then 4 with deltaT = 1e-6 add (4 + 16) × 1e-6
                        // / 2 = 1e-5.
                        for (i = stableStart; i < stableEnd; i++)
                        {
                            leftValue = Math.Abs(chI[i]) * Math.Abs(chI[i]);
                            rightValue = Math.Abs(chI[i + 1]) * Math.Abs(chI[i + 1]);

                            // 梯形积分得到的结果，也就是公因数1/2
                            result += (leftValue + rightValue) * deltaT / 2.0;
                        }
                    }
                    else
                        bCaled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try is logged to the console and turned into a failed
                // result instead of propagating.
                bCaled = false;
                System.Console.WriteLine(ex.Message); // 输出异常
            }


            if (bCaled)
            {
                // MathUnit is J here, so the channel's entry in units is consulted only if
                // MathUnit is emptied.
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[ChIndex]);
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
                    MathResult = "- " + units[ChIndex];
                }
            }

            return bCaled;
        }
    }
}
