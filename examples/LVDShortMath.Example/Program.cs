/*
 * Builds a synthetic four-channel recording and runs each math item listed by the factory over it,
 * printing the item's name and result. The per-channel sample lists, the unit list and the sample
 * interval go together into each Calculate call.
 */
using System;
using System.Collections.Generic;
using MelviRix.LVDShortMath;

namespace LVDShortMath.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // 0.2s 记录，采样间隔 0.1ms：Ch01 为 311V/50Hz 电压，Ch04 为 0.02s～0.16s 的 10A 电流（滞后 60 度）
            double HResolution = 1e-4;
            List<List<double>> datas = new List<List<double>>();
            for (int ch = 0; ch < 4; ++ch)
                datas.Add(new List<double>());
            // 2000 samples at 0.1 ms each cover 0.2 s, so t runs from 0 to 0.1999.
            for (int i = 0; i < 2000; ++i)
            {
                double t = i * HResolution;
                datas[0].Add(311 * Math.Sin(2 * Math.PI * 50 * t));
                datas[1].Add(0);
                datas[2].Add(0);
                datas[3].Add(t >= 0.02 && t < 0.16 ? 10 * Math.Sin(2 * Math.PI * 50 * t - Math.PI / 3) : 0);
            }
            // Units are matched to channels by index, so channel 3 is in amperes.
            List<string> units = new List<string> { "V", "V", "V", "A" };

            foreach (LVDShortMathBase item in LVDShortMathFactory.Factory.MathItems)
            {
                LVDShortMathBase math = LVDShortMathFactory.Factory.CreateMathByName(item.MathName);
                math.Calculate(datas, units, HResolution);
                Console.WriteLine("{0}: {1}", math.MathName, math.MathResult);
            }
        }
    }
}
