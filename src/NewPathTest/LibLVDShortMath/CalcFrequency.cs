/*
 * Measures the average frequency of one channel by counting how many samples each high half-cycle
 * lasts, doubling that into a period and inverting it against the sample interval. Calculate first
 * scans the channel both ways for crossings of a band around its mean. When each scan has recorded
 * more than two crossing positions, it re-centres the band on the mean of the span between the
 * first and last full crossings. A second scan collects per-half-cycle counts and discards the
 * first and last as partial. The raw frequency is left in calcResult, which
 * CalcPowerFactorDiffPhase reads directly, alongside the formatted text in MathResult.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using MathNet.Numerics.Statistics;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    /// <summary>
    /// 功能函数，计算物理量值的类定义，原始类定义
    /// </summary>
    public class CalcFrequency : LVDShortMathBase
    {
        public CalcFrequency()
        {
            Title = "频率";
            MathName = "频率";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的平均频率，并给出读数结果。";

            // 这里说明一下其他参数的使用事项：
            // VoltCh01Index～VoltCh03Index是三个电压的索引；CurrentCh01Index～CurrentCh03Index是电流索引
            // 所有的索引都是从0开始的，如果为负数，表示不设置该参数；
            // 但是如果xxxYyyIndex=-1表示不设置，但是Zzz设置为Enable的时候，要么程序代码出错，要么界面设置出错
            // 比如电压通道1，电压通道2，电流通道1都要设置，则索引分别====> VoltCh01Index=n，VoltCh02Index=m，CurrentCh01Index=m+1；
            // 如果加上其他参数，则再顺延
            MathUnit = "Hz";
            AllData = false;
            VoltCh01Index = 0;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = -1;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;

            VoltCh01IndexEnable = false;  // VoltCh01Index的索引控制，是否能在界面上设定数值
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = false;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = true;

            // 如果是增加的参数， 加在以上的后面。

            calcResult = 0;
        }

        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool bCaled = false;

            int ChIndex = GetMathCh();

            // Reset on every call so a failed run leaves 0 rather than the previous frequency.
            // Callers reading calcResult must check the returned flag.
            calcResult = 0; //    平均每秒频率（系统自动选择单位换算，0.000 Hz		40.000 Hz			1.000kHz）

            // An index outside datas skips all work and leaves bCaled false.
            if (ChIndex >= 0 && ChIndex < datas.Count)
            {

                try
                {

                    List<double> chData = datas[ChIndex];

                    //  注意，这里取的是上升和下降沿各自的时间
                    double average  = MathNet.Numerics.Statistics.Statistics.Mean(chData);
                    double max      = MathNet.Numerics.Statistics.Statistics.Maximum(chData);
                    double min      = MathNet.Numerics.Statistics.Statistics.Minimum(chData);

                    double upEdge   = average + (max - min) * Tolerance;
                    double downEdge = average - (max - min) * Tolerance;

                    int i = 0;


                    // 找到关键时间索引值
                    List<int> IdxDownForward    = new List<int>();
                    List<int> IdxUpForward      = new List<int>();
                    List<int> IdxUpBackward     = new List<int>();
                    List<int> IdxDownBackward   = new List<int>();

                    // On each forward pass, IdxDownForward gets the first sample above upEdge and
                    // IdxUpForward the next sample at or below downEdge. When the data runs out
                    // the pending entry becomes chData.Count, so the last IdxUpForward entry is
                    // always chData.Count.
                    while (i < chData.Count)
                    {
                        while (i < chData.Count && chData[i] <= upEdge)
                        {
                            i++;
                        }
                        IdxDownForward.Add(i);
                        while (i < chData.Count && chData[i] > downEdge)
                        {
                            i++;
                        }
                        IdxUpForward.Add(i);
                    }

                    // The backward pass mirrors this from the last sample. IdxDownBackward gets
                    // the last sample at or below downEdge, and IdxUpBackward the last sample
                    // above upEdge before it. Reaching the start records -1.
                    i = chData.Count - 1;
                    while (i >= 0)
                    {
                        while (i >= 0 && chData[i] > downEdge)
                        {
                            i--;
                        }
                        IdxDownBackward.Add(i);
                        while (i >= 0 && chData[i] <= upEdge)
                        {
                            i--;
                        }
                        IdxUpBackward.Add(i);
                    }

                    // IdxUpForward[0] is the first fall below the band after the first rise, and
                    // IdxUpBackward[0] is the last sample above the band before the final fall.
                    // Requiring the first to precede the second gives a span of at least two
                    // samples, so the division below is never by zero.
                    if (IdxDownForward.Count > 2 && IdxDownBackward.Count > 2 && IdxUpForward[0] < IdxUpBackward[0]) // 潜在的
                    {
                        // 有一组数据，就重新计算平均值，以及沿阈值
                        average  = 0;
                        for (i = IdxUpForward[0]; i < IdxUpBackward[0] + 1; i++)
                        {
                            average += chData[i];
                        }
                        // Example: IdxUpForward[0] = 40 and IdxUpBackward[0] = 939 average the 900
                        // samples 40 through 939 inclusive.
                        average = average / (IdxUpBackward[0] + 1 - IdxUpForward[0]);

                        // The band keeps the width from the whole-channel max − min; only its
                        // centre moves to the new mean.
                        upEdge = average + (max - min) * Tolerance;
                        downEdge = average - (max - min) * Tolerance;

                        // 找到更精确的上升沿索引
                        i = 0;
                        int count = 0;
                        List<int> halfPeriodCounts = new List<int>();

                        bool bFoundIdx = false;


                        // Each pass skips to the first sample above upEdge, then counts samples
                        // until one falls strictly below downEdge, adding one count per pass. A
                        // pass that finds no further high sample adds 0.
                        while (i < chData.Count)
                        {
                            // 找到高于阈值的点时间值
                            bFoundIdx = false;
                            while (i < chData.Count && !bFoundIdx)
                            {
                                if (chData[i] > upEdge)
                                {
                                    bFoundIdx = true;
                                }
                                else
                                    i++;
                            }

                            count = 0;
                            // 找到低于阈值的点时间值
                            bFoundIdx = false;
                            while (i < chData.Count && !bFoundIdx)
                            {
                                if (chData[i] < downEdge)
                                {
                                    bFoundIdx = true;
                                }
                                else
                                {
                                    i++;
                                    count++;
                                }
                            }
                            halfPeriodCounts.Add(count);
                        }



                        // 获取频率计算
                        double fResolution = HResolution; // 横向分辨率如果采样率是1MHz，则时间间隔是1us
                        double fTemp = 0;
                        // The first count may begin mid-cycle, and the last is either a tail cut
                        // off by the end of data or 0. Only entries 1 through Count − 2 are
                        // summed.
                        for (int k = 1; k < halfPeriodCounts.Count() - 1; k++)
                        {
                            fTemp += halfPeriodCounts[k];
                        }

                        fTemp *= 2; // 上升沿下降沿叫是一样的

                        // Example: counts [3, 10, 10, 10, 0] sum to 30 in the middle, are doubled
                        // to 60 and averaged over 3 to 20 samples per period. With HResolution =
                        // 1e-6 s the period is 20 µs and calcResult is 50 000. Fewer than three
                        // counts leave nothing between the discarded ends.
                        if (halfPeriodCounts.Count > 2)
                        {
                            // 计算频率
                            calcResult = 1 / (fTemp / (halfPeriodCounts.Count - 2) * fResolution);
                            bCaled = true;
                        }
                        else
                        {
                            bCaled = false;
                        }
                    }
                    else
                    { bCaled = false; }
                }
                catch (Exception ex)
                {
                    // Exceptions from the statistics calls or list indexing are logged and counted
                    // as a failed measurement.
                    bCaled = false;
                    System.Console.WriteLine(ex.Message); // 输出异常
                    // 数据计算异常
                }

            }


            if (bCaled)
            {
                // MathUnit is Hz from the constructor, so the channel's own entry in units is used
                // only if MathUnit is emptied.
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(calcResult, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(calcResult, units[ChIndex]);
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
