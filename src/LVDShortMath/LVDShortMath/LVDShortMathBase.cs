/*
 * Holds the settings for one waveform calculation (channel indices with enable flags, tolerance,
 * unit and display strings) and defines subclasses that each override Calculate to derive one
 * reading from sampled channel data. A caller passes datas as one sample list per channel, a units
 * list that parallels it, and the time between samples as HResolution. Calculate picks a channel
 * through the GetMath*Ch helpers and computes a double. It then writes either a formatted string
 * from ConvertValueWithUnit or a "- unit" placeholder into MathResult, and returns whether a value
 * was produced. CalcCloseAngle runs a fresh CalcFrequency inside its own Calculate to get the
 * signal frequency.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    public class LVDShortMathBase : INotifyPropertyChanged
    {
        #region Attribute
        /// <summary>
        /// None of the property setters raise this event; it fires only when OnPropertyChanged is
        /// called explicitly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private string title;
        private string mathName;
        private string mathResult;
        private string mathComment;
        private string mathUnit;
        private bool bAllData;

        /// <summary>
        /// These are indices into the datas list passed to Calculate, and -1 means not selected.
        /// The GetMath*Ch helpers take the first one that is zero or more, checking in Ch01, Ch02,
        /// Ch03 order.
        /// </summary>
        private int voltCh01Index;
        private int voltCh02Index;
        private int voltCh03Index;
        private int currentCh01Index;
        private int currentCh02Index;
        private int currentCh03Index;
        /// <summary>
        /// This is the fraction of the peak-to-peak span that CalcPowerOnTime uses to build a band
        /// around the mean.
        /// </summary>
        private double tolerance;

        /// <summary>
        /// Each subclass sets these flags and CopyTo copies them. The Calculate methods shown
        /// select channels by index alone and do not read them.
        /// </summary>
        private bool voltCh01IndexEnable;
        private bool voltCh02IndexEnable;
        private bool voltCh03IndexEnable;
        private bool currentCh01IndexEnable;
        private bool currentCh02IndexEnable;
        private bool currentCh03IndexEnable;
        private bool toleranceEnable;

        /// <summary>
        /// The Calculate overrides declare a local variable with this same name, so they do not
        /// update this field.
        /// </summary>
        private bool isCalculate = true;

        //run
        private double result;
        #endregion

        #region Property
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public string MathName
        {
            get
            {
                return this.mathName;
            }
            set
            {
                this.mathName = value;
            }
        }

        public string MathResult
        {
            get
            {
                return this.mathResult;
            }
            set
            {
                this.mathResult = value;
            }
        }

        public string MathComment
        {
            get
            {
                return mathComment;
            }
            set
            {
                mathComment = value;
            }
        }

        public string MathUnit
        {
            get
            {
                return mathUnit;
            }
            set
            {
                mathUnit = value;
            }
        }

        public bool AllData
        {
            get
            {
                return this.bAllData;
            }
            set
            {
                this.bAllData = value;
            }
        }

        public int VoltCh01Index
        {
            get
            {
                return this.voltCh01Index;
            }
            set
            {
                this.voltCh01Index = value;
            }
        }

        public int VoltCh02Index
        {
            get
            {
                return this.voltCh02Index;
            }
            set
            {
                this.voltCh02Index = value;
            }
        }

        public int VoltCh03Index
        {
            get
            {
                return this.voltCh03Index;
            }
            set
            {
                this.voltCh03Index = value;
            }
        }

        public int CurrentCh01Index
        {
            get
            {
                return this.currentCh01Index;
            }
            set
            {
                this.currentCh01Index = value;
            }
        }

        public int CurrentCh02Index
        {
            get
            {
                return this.currentCh02Index;
            }
            set
            {
                this.currentCh02Index = value;
            }
        }

        public int CurrentCh03Index
        {
            get
            {
                return this.currentCh03Index;
            }
            set
            {
                this.currentCh03Index = value;
            }
        }

        public double Tolerance
        {
            get
            {
                return this.tolerance;
            }
            set
            {
                tolerance = value;
            }
        }

        public bool VoltCh01IndexEnable
        {
            get
            {
                return this.voltCh01IndexEnable;
            }
            set
            {
                this.voltCh01IndexEnable = value;
            }
        }

        public bool VoltCh02IndexEnable
        {
            get
            {
                return this.voltCh02IndexEnable;
            }
            set
            {
                voltCh02IndexEnable = value;
            }
        }

        public bool VoltCh03IndexEnable
        {
            get
            {
                return this.voltCh03IndexEnable;
            }
            set
            {
                voltCh03IndexEnable = value;
            }
        }

        public bool CurrentCh01IndexEnable
        {
            get
            {
                return this.currentCh01IndexEnable;
            }
            set
            {
                this.currentCh01IndexEnable = value;
            }
        }

        public bool CurrentCh02IndexEnable
        {
            get
            {
                return this.currentCh02IndexEnable;
            }
            set
            {
                this.currentCh02IndexEnable = value;
            }
        }

        public bool CurrentCh03IndexEnable
        {
            get
            {
                return this.currentCh03IndexEnable;
            }
            set
            {
                this.currentCh03IndexEnable = value;
            }
        }

        public bool ToleranceEnable
        {
            get
            {
                return this.toleranceEnable;
            }
            set
            {
                this.toleranceEnable = value;
            }
        }

        /// <summary>
        /// This is a plain accessor for isCalculate, and CopyTo does not copy it.
        /// </summary>
        public bool isCalc
        {
            get
            {
                return this.isCalculate;
            }
            set
            {
                this.isCalculate = value;
            }
        }

        /// <summary>
        /// CalcCloseAngle reads this value from a CalcFrequency instance after that instance's
        /// Calculate reports success.
        /// </summary>
        public double calcResult
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Sets neutral defaults: empty strings, no channel selected (-1), tolerance 0.05, and
        /// every channel enable flag on. Subclasses call this through base() and then overwrite
        /// nearly every field.
        /// </summary>
        public LVDShortMathBase()
        {
            Title = "";
            MathName = "";
            MathResult = "";
            MathComment = "";
            MathUnit = "";
            AllData = false;
            VoltCh01Index = -1;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = -1;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = true;
            VoltCh02IndexEnable = true;
            VoltCh03IndexEnable = true;
            CurrentCh01IndexEnable = true;
            CurrentCh02IndexEnable = true;
            CurrentCh03IndexEnable = true;
            ToleranceEnable = false;
            isCalc = true;
        }
        #endregion

        #region Virtual
        /// <summary>
        /// The base version returns false and leaves MathResult untouched. None of the overrides
        /// shown read TrigerTime or Hoffset.
        /// </summary>
        public virtual bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            return false;
        }
        #endregion

        #region Method of Support Calc
        /// <summary>
        /// Prefers a voltage channel and falls back to a current channel. For example, if all
        /// voltage indices are -1 and CurrentCh02Index is 4, it returns 4. It returns -1 when
        /// nothing is selected.
        /// </summary>
        protected int GetMathCh()
        {
            int index = GetMathVoltCh();
            if (index < 0)
                index = GetMathCurrentCh();
            return index;
        }

        /// <summary>
        /// Returns the first non-negative voltage index, or -1 if there is none. For example, Ch01
        /// = -1 and Ch03 = 2 gives 2. The index is not checked against datas here; each Calculate
        /// checks it against datas.Count.
        /// </summary>
        protected int GetMathVoltCh()
        {
            int index = -1;
            if (VoltCh01Index >= 0)
                index = VoltCh01Index;
            else if (VoltCh02Index >= 0)
                index = VoltCh02Index;
            else if (VoltCh03Index >= 0)
                index = VoltCh03Index;
            return index;
        }

        /// <summary>
        /// Uses the same first-non-negative rule as GetMathVoltCh, applied to the three current
        /// indices.
        /// </summary>
        protected int GetMathCurrentCh()
        {
            int index = -1;
            if (CurrentCh01Index >= 0)
                index = CurrentCh01Index;
            else if (CurrentCh02Index >= 0)
                index = CurrentCh02Index;
            else if (CurrentCh03Index >= 0)
                index = CurrentCh03Index;
            return index;
        }

        /// <summary>
        /// Scales the value by its magnitude, adds an SI-style prefix before the unit, and always
        /// prints four decimals. For example, with unit V: 2500 gives 2.5000kV, 0.0005 gives
        /// 0.5000mV, and 2e-8 gives 0.0200uV. The thresholds are strict comparisons, so exactly
        /// 1000 stays unscaled as 1000.0000V, and exactly 1e6 becomes 1000.0000kV.
        /// </summary>
        protected string ConvertValueWithUnit(double value, string unit)
        {
            string str = "";

            double fAbsValue = Math.Abs(value);

            bool bNaN = double.IsNaN(value);
            if (bNaN == false)
            {

                if (fAbsValue > 1e6)
                {
                    str = string.Format("{0}M{1}", (value / 1e6).ToString("F4"), unit);
                }
                else if (fAbsValue > 1000)
                {
                    str = string.Format("{0}k{1}", (value / 1000).ToString("F4"), unit);
                }
                else if (fAbsValue > 1e-3)
                {
                    str = string.Format("{0}{1}", value.ToString("F4"), unit);
                }
                else if (fAbsValue > 1e-6)
                {
                    str = string.Format("{0}m{1}", (value * 1000).ToString("F4"), unit);
                }
                else if (fAbsValue > 1e-9)
                {
                    str = string.Format("{0}u{1}", (value * 1e6).ToString("F4"), unit);
                }
                else
                {
                    // Magnitudes at or below 1e-9, exact zero included, are printed unscaled, so 0
                    // shows as 0.0000 followed by the unit.
                    str = string.Format("{0}{1}", value.ToString("F4"), unit);
                }
            }
            else
            {
                // NaN is printed as three asterisks, a space and the unit, e.g. "*** V". The
                // numeric forms have no space before the unit.
                str = string.Format("{0} {1}", "***", unit);
            }

            return str;
        }
        #endregion

        #region Method of Events
        /// <summary>
        /// 触发通知事件
        /// </summary>
        /// <param name="name"></param>
        public void OnPropertyChanged(string name)
        {
            // The event is raised only if at least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Copy From
        /// <summary>
        /// Copies settings and display strings onto item through its setters; isCalc and calcResult
        /// are not copied. The item keeps its own runtime type, so after the copy it still runs its
        /// own Calculate.
        /// </summary>
        public void CopyTo(LVDShortMathBase item)
        {
            item.Title = this.Title;
            item.MathName = this.MathName;
            item.MathResult = this.MathResult;
            item.MathComment = this.MathComment;
            item.MathUnit = this.MathUnit;
            item.AllData = this.AllData;
            item.VoltCh01Index = this.VoltCh01Index;
            item.VoltCh02Index = this.VoltCh02Index;
            item.VoltCh03Index = this.VoltCh03Index;
            item.CurrentCh01Index = this.CurrentCh01Index;
            item.CurrentCh02Index = this.CurrentCh02Index;
            item.CurrentCh03Index = this.CurrentCh03Index;
            item.Tolerance = this.Tolerance;
            item.VoltCh01IndexEnable = this.VoltCh01IndexEnable;
            item.VoltCh02IndexEnable = this.VoltCh02IndexEnable;
            item.VoltCh03IndexEnable = this.VoltCh03IndexEnable;
            item.CurrentCh01IndexEnable = this.CurrentCh01IndexEnable;
            item.CurrentCh02IndexEnable = this.CurrentCh02IndexEnable;
            item.CurrentCh03IndexEnable = this.CurrentCh03IndexEnable;
            item.ToleranceEnable = this.ToleranceEnable;
        }
        #endregion
    }

    /// <summary>
    /// 通电时间
    /// </summary>
    class CalcPowerOnTime : LVDShortMathBase
    {
        /// <summary>
        /// The defaults select only current channel 3, expose the tolerance, and fix the unit to
        /// seconds. Because MathUnit is set, units[] is consulted only if MathUnit is later
        /// cleared.
        /// </summary>
        public CalcPowerOnTime()
            : base()
        {
            Title = "通电时间";
            MathName = "通电时间";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的通电时间，并给出读数结果。";
            MathUnit = "s";
            AllData = false;
            VoltCh01Index = -1;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = false;
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = true;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = true;
        }

        /// <summary>
        /// Measures how long the current leaves a band around its mean. It finds the first and last
        /// samples outside the band, widens each edge outward to the nearest point where the trace
        /// meets a quiet-level threshold, and multiplies the span by HResolution. For example,
        /// edges at samples 100 and 600 with HResolution 1e-4 give 500 × 1e-4 = 0.05, shown as
        /// 0.0500s.
        /// </summary>
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool isCalculate = false;
            int chIndex = GetMathCurrentCh();//电流
            double result = 0.0;
            try
            {
                // When the index is outside datas, isCalculate stays false, so the placeholder
                // text is written below.
                if (chIndex >= 0 && chIndex < datas.Count)
                {
                    List<double> list = datas[chIndex];
                    double avg = MathNet.Numerics.Statistics.Statistics.Mean(list);
                    double max_1 = MathNet.Numerics.Statistics.Statistics.Maximum(list);
                    double min_1 = MathNet.Numerics.Statistics.Statistics.Minimum(list);
                    // The band is mean ± (max − min) × Tolerance. For example, mean 0, max 10, min
                    // −10 and Tolerance 0.05 give limits of +1 and −1.
                    double maxLimit = avg + (max_1 - min_1) * Tolerance;
                    double minLimit = avg - (max_1 - min_1) * Tolerance;
                    int n = list.Count;
                    int start_index = 0;
                    bool find = false;
                    //find
                    while (!find && start_index < n)
                    {
                        if (list[start_index] > maxLimit || list[start_index] < minLimit)
                        {
                            find = true;
                            isCalculate = true;
                        }
                        else
                        {
                            find = false;
                            isCalculate = false;
                        }
                        ++start_index;
                    }
                    --start_index;
                    // min is the smallest magnitude among the samples before start_index, i.e. in
                    // the lead-in before the event.
                    double min = MathNet.Numerics.Statistics.Statistics.MinimumAbsolute(list.Skip(0).Take(start_index));
                    // Steps backward from the first out-of-band sample until two neighbours
                    // straddle min or one equals it (their product is ≤ 0). start_index then stays
                    // on the later sample of that pair, or stops at 0.
                    while (start_index > 0)
                    {
                        if ((list[start_index] - min) * (list[start_index - 1] - min) <= 0)
                            break;
                        --start_index;
                    }
                    int end_index = n - 1;
                    find = false;
                    // The backward scan for the last out-of-band sample runs only after a forward
                    // hit. It mirrors the forward scan and leaves end_index on that sample;
                    // otherwise end_index stays at n − 1.
                    if (isCalculate)
                    {
                        while (!find && end_index >= 0)
                        {
                            if (list[end_index] > maxLimit || list[end_index] < minLimit)
                            {
                                find = true;
                                isCalculate = true;
                            }
                            else
                            {
                                find = false;
                                isCalculate = false;
                            }
                            --end_index;
                        }
                        ++end_index;
                    }
                    // Applies the same threshold search after the event. min is the smallest
                    // magnitude from end_index to the end, and end_index advances until the next
                    // pair straddles or touches it.
                    min = MathNet.Numerics.Statistics.Statistics.MinimumAbsolute(list.Skip(end_index).Take(n - end_index));
                    while (end_index < n - 1)
                    {
                        if ((list[end_index] - min) * (list[end_index + 1] - min) <= 0)
                            break;
                        ++end_index;
                    }
                    // A reading needs a hit and a strictly positive span; start_index equal to
                    // end_index counts as failure. The span in samples times HResolution gives the
                    // duration in seconds.
                    if (isCalculate && start_index < end_index)
                    {
                        result = Math.Abs(end_index - start_index) * HResolution;
                    }
                    else isCalculate = false;
                }
            }
            catch (Exception ex)
            {
                isCalculate = false;
                Console.WriteLine(ex.Message);

            }
            // Formats the result with MathUnit when it is set, otherwise with the channel's own
            // unit string. A failed reading shows "- " followed by that unit. Every subclass below
            // writes its output the same way.
            if (isCalculate)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[chIndex]);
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
                    MathResult = "- " + units[chIndex];
                }
            }
            return isCalculate;
        }
    }

    /// <summary>
    /// 合闸角度
    /// </summary>
    class CalcCloseAngle : LVDShortMathBase
    {
        /// <summary>
        /// The defaults select voltage channel 0, turn every enable flag off, and set the unit to
        /// degrees.
        /// </summary>
        public CalcCloseAngle()
            : base()
        {
            Title = "合闸角度";
            MathName = "合闸角度";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的合闸角度，并给出读数结果。";
            MathUnit = "度";
            AllData = false;
            VoltCh01Index = 0;//默认突变峰值从Ch01开始，突变指针从是Ch01开始
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = -1;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = false;
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = false;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = false;
        }

        /// <summary>
        /// Estimates the closing angle in degrees. It finds where the voltage's second difference
        /// peaks, searches backward from there for the preceding sign change, and converts that
        /// sample gap into a fraction of one period using a separately measured frequency.
        /// </summary>
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool isCalculate = false;
            int chIndex = GetMathVoltCh();//电压
            double result = 0.0;
            try
            {
                if (chIndex >= 0 && chIndex < datas.Count)
                {
                    List<double> list = datas[chIndex];
                    List<double> lstDerivative = new List<double>();
                    //偏导数计算
                    for (int i = 1; i < list.Count - 1; ++i)
                    {
                        // This is the second central difference (x[i+1] + x[i−1] − 2x[i]) /
                        // HResolution². Entry k belongs to sample k+1, so n samples give n − 2
                        // entries.
                        lstDerivative.Add((list[i + 1] + list[i - 1] - 2 * list[i]) / (HResolution * HResolution));
                    }
                    int index = 0;
                    double max = MathNet.Numerics.Statistics.Statistics.Maximum(lstDerivative);
                    bool find = false;
                    //找偏导数中第一个最大值索引
                    while (!find && index < lstDerivative.Count)
                    {
                        if (lstDerivative[index] == max)
                        {
                            find = true;
                        }
                        ++index;
                    }
                    int crossIndex = index - 1;
                    find = false;
                    //从偏导最大值往前找，找第一个过零点
                    while (!find && crossIndex > 0)
                    {
                        if (list[crossIndex] * list[crossIndex - 1] < 0)
                        {
                            find = true;
                            isCalculate = true;
                        }
                        else
                        {
                            find = false;
                            isCalculate = false;
                        }
                        --crossIndex;
                    }
                    ++crossIndex;
                    //频率计算
                    CalcFrequency freq = new CalcFrequency();
                    // The CalcFrequency instance is constructed fresh, so it uses its own default
                    // channel selection rather than this instance's settings.
                    bool f = freq.Calculate(datas, units, HResolution);
                    if (isCalculate && f)
                    {
                        double frequency = freq.calcResult;
                        //角度计算
                        result = 360 * frequency * Math.Abs(crossIndex - index) * HResolution;
                    }
                }
            }
            catch (Exception ex)
            {
                isCalculate = false;
                Console.WriteLine(ex.Message);

            }
            if (isCalculate)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[chIndex]);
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
                    MathResult = "- " + units[chIndex];
                }
            }
            return isCalculate;
        }
    }

    /// <summary>
    /// 面积
    /// </summary>
    public class CalcAreaUnderCurve : LVDShortMathBase
    {
        /// <summary>
        /// The defaults select voltage channel 0 and leave MathUnit empty, so the output uses the
        /// channel's own unit string from units.
        /// </summary>
        public CalcAreaUnderCurve()
            : base()
        {
            Title = "面积";
            MathName = "面积";
            MathResult = "";
            MathComment = "查找指定波形指定数据段中的面积，并给出读数结果。";
            MathUnit = "";
            AllData = false;
            VoltCh01Index = 0;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = -1;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = false;
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = false;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = false;
        }

        /// <summary>
        /// Computes the area by trapezoidal integration: each adjacent pair of samples adds their
        /// mean × HResolution. For example, samples 1, 3, 5 at 0.1 give (2 + 4) × 0.1 = 0.6. There
        /// is no try block here, and a list with fewer than two samples yields 0 but still counts
        /// as a success.
        /// </summary>
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool isCalculate = false;
            int chIndex = GetMathCh();//电压/电流
            double result = 0.0;
            if (chIndex >= 0 && chIndex < datas.Count)
            {
                List<double> list = datas[chIndex];
                for (int i = 0; i < list.Count - 1; ++i)
                {
                    result += (list[i] + list[i + 1]) / 2 * HResolution;
                }
                isCalculate = true;
            }

            if (isCalculate)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[chIndex]);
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
                    // ElementAtOrDefault returns null for an out-of-range index such as -1, so the
                    // text becomes just "- " instead of throwing.
                    MathResult = "- " + units.ElementAtOrDefault(chIndex);
                }
            }
            return isCalculate;
        }
    }

    /// <summary>
    /// 平均值
    /// </summary>
    public class CalcMean : LVDShortMathBase
    {
        /// <summary>
        /// Uses the same defaults as CalcAreaUnderCurve: voltage channel 0 and the channel's own
        /// unit.
        /// </summary>
        public CalcMean()
            : base()
        {
            Title = "平均值";
            MathName = "平均值";
            MathResult = "";
            MathComment = "查找指定波形指定数据段中的平均值，并给出读数结果。";
            MathUnit = "";
            AllData = false;
            VoltCh01Index = 0;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = -1;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = false;
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = false;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = false;
        }

        /// <summary>
        /// Averages the whole selected channel. For example, samples 1, 2, 6 give 3, shown as
        /// 3.0000 followed by the channel's unit.
        /// </summary>
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool isCalculate = false;
            int chIndex = GetMathCh();//电压/电流
            double result = 0.0;
            try
            {
                if (chIndex >= 0 && chIndex < datas.Count)
                {
                    List<double> list = datas[chIndex];
                    result = MathNet.Numerics.Statistics.Statistics.Mean(list);
                    isCalculate = true;
                }
            }
            catch (Exception ex)
            {
                isCalculate = false;
                Console.WriteLine(ex.Message);

            }
            if (isCalculate)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[chIndex]);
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
                    MathResult = "- " + units.ElementAtOrDefault(chIndex);
                }
            }
            return isCalculate;
        }
    }

    /// <summary>
    /// 电流峰值
    /// </summary>
    class CalcCurrentMax : LVDShortMathBase
    {
        /// <summary>
        /// The defaults select only current channel 3 and fix the unit to A.
        /// </summary>
        public CalcCurrentMax()
            : base()
        {
            Title = "电流峰值";
            MathName = "电流峰值";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的电流峰值，并给出读数结果。";
            MathUnit = "A";
            AllData = false;
            VoltCh01Index = -1;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;
            VoltCh01IndexEnable = false;
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = true;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = false;
        }

        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool isCalculate = false;
            int chIndex = GetMathCurrentCh();//电流
            double result = 0.0;
            try
            {
                if (chIndex >= 0 && chIndex < datas.Count)
                {
                    List<double> list = datas[chIndex];
                    // MaximumAbsolute gives the largest magnitude and MinimumAbsolute the
                    // smallest, so the outer Math.Max returns the largest magnitude without its
                    // sign. For example, samples −8, 2, 5 give 8, shown as 8.0000A.
                    result = Math.Max(MathNet.Numerics.Statistics.Statistics.MaximumAbsolute(list), MathNet.Numerics.Statistics.Statistics.MinimumAbsolute(list));
                    isCalculate = true;
                }
            }
            catch (Exception ex)
            {
                isCalculate = false;
                Console.WriteLine(ex.Message);

            }
            if (isCalculate)
            {
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(result, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(result, units[chIndex]);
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
                    MathResult = "- " + units[chIndex];
                }
            }
            return isCalculate;
        }
    }
}
