/*
 * Estimates a power factor as the cosine of the phase shift between a voltage channel and a
 * current channel, measuring the shift in samples between their peaks. Calculate finds peak
 * positions in both channels with GetPeakTimeIndex and picks the middle current peak. It takes
 * that peak's distance to the nearest voltage peak and converts it to a phase using calcResult
 * from a fresh CalcFrequency instance. GetPeakTimeIndex repeats CalcFrequency's band-and-recentre
 * scan, then finds one peak per high stretch by scanning from the end. The unitless result goes to
 * MathResult, or "- " on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    class CalcPowerFactorDiffPhase : LVDShortMathBase
    {
        public CalcPowerFactorDiffPhase()
        {
            Title = "功率因素";
            MathName = "功率因素";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的功率因素，并给出读数结果。";

            // 这里说明一下其他参数的使用事项：
            // VoltCh01Index～VoltCh03Index是三个电压的索引；CurrentCh01Index～CurrentCh03Index是电流索引
            // 所有的索引都是从0开始的，如果为负数，表示不设置该参数；
            // 但是如果xxxYyyIndex=-1表示不设置，但是Zzz设置为Enable的时候，要么程序代码出错，要么界面设置出错
            // 比如电压通道1，电压通道2，电流通道1都要设置，则索引分别====> VoltCh01Index=n，VoltCh02Index=m，CurrentCh01Index=m+1；
            // 如果加上其他参数，则再顺延
            MathUnit = "";
            AllData = false;
            VoltCh01Index = 0;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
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
            int ChIndex = GetMathCurrentCh();
            int VChIndex = GetMathVoltCh();

            double result = 0;

            try
            {
                // 参数防护，不能为非法值，检查是否计算范围在0～总数。
                if (ChIndex >= 0 && ChIndex < datas.Count)
                {
                    // 1. 调用每秒频率计算函数，获取平局每秒频率 
                    CalcFrequency calcFrequency = new CalcFrequency();


                    // 获取数据
                    List<double> VData = datas[VChIndex];
                    List<double> IData = datas[ChIndex];

                    int IVInterval = 0;
                    List<int> peakVIndex = new List<int>();
                    List<int> peakIIndex = new List<int>();

                    // The current channel is searched only if the voltage search succeeded. Both
                    // lists come back in descending index order, latest peak first.
                    bCaled = GetPeakTimeIndex(VData, peakVIndex);
                    if (bCaled)
                        bCaled = GetPeakTimeIndex(IData, peakIIndex);

                    if (bCaled)
                    {
                        int countV = peakVIndex.Count();
                        int countI = peakIIndex.Count();
                        // middleI is the middle current peak, e.g. entry 2 of 5, which keeps it
                        // away from both ends of the record. GetPeakTimeIndex succeeds only with
                        // at least two peaks, so this entry exists.
                        int middleI = peakIIndex[countI / 2];
                        

                        // A phase is taken only when the current shows at least two peaks and no
                        // more peaks than the voltage.
                        if (countI > countV || countI < 2)
                        { bCaled = false; }
                        else
                        {
                            // 电压和电流的上升沿或者下降沿的时间间隔
                            IVInterval = Math.Abs(peakVIndex[0] - middleI);

                            // IVInterval ends as the smallest absolute sample distance from
                            // middleI to any voltage peak, so the nearest voltage peak on either
                            // side sets the shift.
                            for (int i = 1; i < peakVIndex.Count(); i++)
                            {
                                int nTemp = Math.Abs(peakVIndex[i] - middleI);
                                if (nTemp < IVInterval)
                                    IVInterval = nTemp;
                            }

                            // 计算频率
                            bool bFreqCaled = calcFrequency.Calculate(datas, units, HResolution, 0, 0);
                            // The frequency object keeps its own defaults, tolerance 0.05 and its
                            // own GetMathCh channel, not this object's settings. Only its
                            // calcResult is read, and only after it reports success.
                            if (bFreqCaled)
                            {
                                double freqResult = calcFrequency.calcResult;

                                // Example: freqResult = 50, IVInterval = 100 samples and
                                // HResolution = 1e-5 s give a 1 ms shift. That is a phase of 2π ×
                                // 50 × 0.001 ≈ 0.314 rad and a result of about 0.951. Math.Abs
                                // drops the direction, so leading and lagging give the same value.
                                result = Math.Cos((2 * Math.PI) * freqResult * IVInterval * HResolution);
                                bCaled = true;
                            }
                            else
                                bCaled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bCaled = false;
                System.Console.WriteLine(ex.Message); // 输出异常
            }


            if (bCaled)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    // MathUnit is empty for this class, so the reading is formatted without a unit
                    // and units is never consulted.
                    MathResult = ConvertValueWithUnit(result, "");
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
                    MathResult = "- " + "";
                }
            }

            return bCaled;
        }

        /// <summary>
        /// Fills peakValueIndex with one position per complete high stretch of chData and returns
        /// true when the backward scan found more than two stretches. Otherwise it returns false
        /// and adds nothing. Exceptions are left to the caller's catch.
        /// </summary>
        bool GetPeakTimeIndex(List<double> chData, List<int> peakValueIndex)
        {
            bool bCaled = false;
            

            // 注意，这里取的是上升和下降沿各自的时间
            double average  = MathNet.Numerics.Statistics.Statistics.Mean(chData);
            double max      = MathNet.Numerics.Statistics.Statistics.Maximum(chData);
            double min      = MathNet.Numerics.Statistics.Statistics.Minimum(chData);

            // this.Tolerance is the power-factor object's own setting, so the user's tolerance
            // shapes peak finding while the frequency step uses its default.
            double upEdgeV      = average + (max - min) * this.Tolerance;
            double downEdgeV    = average - (max - min) * this.Tolerance;
           

            int i = 0;
            // 找到关键时间索引值
            List<int> IdxDownForward    = new List<int>();
            List<int> IdxUpForward      = new List<int>();
            List<int> IdxUpBackward     = new List<int>();
            List<int> IdxDownBackward   = new List<int>();

            // These are the same forward and backward crossing scans as in
            // CalcFrequency.Calculate. Here their lists only gate the work and bound the span that
            // re-centres the band.
            while (i < chData.Count)
            {
                while (i < chData.Count && chData[i] <= upEdgeV)
                {
                    i++;
                }
                IdxDownForward.Add(i);
                while (i < chData.Count && chData[i] > downEdgeV)
                {
                    i++;
                }
                IdxUpForward.Add(i);
            }

            i = chData.Count - 1;
            while (i >= 0)
            {
                while (i >= 0 && chData[i] > downEdgeV)
                {
                    i--;
                }
                IdxDownBackward.Add(i);
                while (i >= 0 && chData[i] <= upEdgeV)
                {
                    i--;
                }
                IdxUpBackward.Add(i);
            }

            if (IdxDownForward.Count > 2 && IdxDownBackward.Count > 2 && IdxUpForward[0] < IdxUpBackward[0]) // 潜在的
            {
                // 有一组数据，就重新计算平均值，以及沿阈值
                average  = 0;
                for (i = IdxUpForward[0]; i < IdxUpBackward[0] + 1; i++)
                {
                    average += chData[i];
                }
                average /= IdxUpBackward[0] + 1 - IdxUpForward[0];

                upEdgeV = average + (max - min) * this.Tolerance;
                downEdgeV = average - (max - min) * this.Tolerance;

                // 找到更精确的上升沿索引
                i = 0;
                List<int> peakValue = new List<int>();
                List<int> idxUpEndtime = new List<int>();
                List<int> idxDownward = new List<int>();


                int count = chData.Count();
                i = count - 1;
                // Walks back from the last sample. It skips samples at or below upEdge to reach
                // the end of a high stretch (idxUpEndtime), then steps back while above downEdge
                // to the first sample at or below it, or 0 (idxDownward). The condition i > 0
                // means index 0 itself is never tested.
                while (i > 0)
                {
                    while (i > 0 && chData[i] <= upEdgeV)
                    {
                        i--;
                    }
                    idxUpEndtime.Add(i); // 大的在前面

                    int idxDown = 0;
                    while (i > 0 && chData[i] > downEdgeV)
                    {
                        i--;
                        idxDown++;
                    }
                    idxDownward.Add(i);  // 小的在前面
                    peakValue.Add(idxDown);
                }

                // The final pair is left out below because its stretch may be cut off at the start
                // of the record. That is why more than two pairs are required.
                if (idxDownward.Count > 2)
                {
                    // 计算
                    List<double> maxList = new List<double>();

                    for (int n = 0; n < idxUpEndtime.Count - 1; n++)
                    {
                        int chUpIdx = idxUpEndtime[n];  // 大的在前面
                        // The span idxDownward[n] through idxUpEndtime[n] inclusive covers the
                        // whole high stretch plus the low sample before it. Example: 120 and 180
                        // give 61 samples.
                        double max2 = chData.Skip(idxDownward[n]).Take(idxUpEndtime[n] - idxDownward[n] + 1).Max();
                        maxList.Add(max2);

                        // Walking down from the stretch end stops at the latest sample exactly
                        // equal to that maximum, or at 0.
                        while (chUpIdx > 0)
                        {
                            if (chData[chUpIdx] == maxList[n])
                                break;
                            chUpIdx--;
                        }

                        // Each stored position is one past the peak sample. Voltage and current
                        // peaks carry the same offset, so it cancels in IVInterval.
                        peakValueIndex.Add(chUpIdx + 1);
                    }

                    bCaled = true;
                }
            }

            return bCaled;
        }
    }
}
