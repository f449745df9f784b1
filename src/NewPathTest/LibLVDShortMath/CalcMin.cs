/*
 * Reports the smallest sample of one channel and formats it with that channel's own unit, since
 * MathUnit is left empty. No channel index or tolerance is flagged as user-settable. Calculate
 * takes the channel from GetMathCh, checks it against the size of datas, and uses the
 * MathNet.Numerics Minimum extension over the whole list.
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
    public class CalcMin : LVDShortMathBase
    {
        public CalcMin()
        {
            Title = "最小值";
            MathName = "最小值";
            MathResult = "";
            MathComment = "查找指定波形指定数据段中的最小值点，并给出读数结果。";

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
            ToleranceEnable = false;

            // 如果是增加的参数， 加在以上的后面。
        }

        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool bCaled = false;

            int ChIndex = GetMathCh();

            double result = 0;

            // An index outside datas skips the calculation, so bCaled stays false and the failure
            // text is written.
            if (ChIndex >= 0 && ChIndex < datas.Count)
            {
                try
                {
                    List<double> chData = datas[ChIndex];

                    // 计算数据
                    result = chData.Minimum();

                    // Success does not depend on how many samples the channel holds; the only
                    // failure paths are a bad index or an exception.
                    bCaled = true;
                }
                catch (Exception ex)
                {
                    bCaled = false;
                    System.Console.WriteLine(ex.Message); // 输出异常
                    // 数据计算异常
                }
            }


            if (bCaled)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    // With MathUnit empty this is the branch taken, so the reading carries
                    // units[ChIndex].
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
                    // ElementAtOrDefault gives null for an index outside units, and concatenating
                    // null adds nothing. An invalid channel therefore shows just "- " here instead
                    // of throwing.
                    MathResult = "- " + units.ElementAtOrDefault(ChIndex);
                }
            }

            return bCaled;
        }
    }
}
