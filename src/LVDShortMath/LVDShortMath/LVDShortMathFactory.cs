/*
 * Keeps one shared factory, created on first use, that holds a default instance of each
 * calculation type in MathItems and builds fresh instances by reflection. CreateMathByName finds
 * the display name in MathItems and passes that item's full type name to CreateMathByType.
 * CreateMathByType then scans the executing assembly for a direct subclass of LVDShortMathBase
 * whose name ends with that string.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace MelviRix.LVDShortMath
{
    public class LVDShortMathFactory
    {
        /// <summary>
        /// On first access this creates the instance and calls LoadMathItems, so MathItems is
        /// filled before Factory returns. An instance made with the public constructor does not run
        /// LoadMathItems.
        /// </summary>
        public static LVDShortMathFactory Factory
        {
            get
            {
                if (factory == null)
                {
                    factory = new LVDShortMathFactory();
                    factory.LoadMathItems();
                }
                return factory;
            }
        }

        #region Static Attribute
        static LVDShortMathFactory factory = null;
        private ObservableCollection<LVDShortMathBase> mathItems;
        #endregion

        #region Property
        public ObservableCollection<LVDShortMathBase> MathItems
        {
            get
            {
                return this.mathItems;
            }
            private set
            {
                this.mathItems = value;
            }
        }
        #endregion

        #region Method of Cons
        public LVDShortMathFactory()
        {

        }
        #endregion

        #region generate item
        /// <summary>
        /// Only direct subclasses qualify, and the full type name must end with mathType. The first
        /// match in GetTypes order wins; for example, "CalcMean" matches
        /// MelviRix.LVDShortMath.CalcMean. Returns null when nothing matches.
        /// </summary>
        public LVDShortMathBase CreateMathByType(string mathType)
        {
            LVDShortMathBase item = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetTypes();
            for (int index = 0; index < types.Length; ++index)
            {
                if (types[index].BaseType == typeof(LVDShortMathBase) && types[index].ToString().EndsWith(mathType))
                {
                    item = Activator.CreateInstance(types[index]) as LVDShortMathBase;
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Returns null when no item has that MathName; if several items share a name, the first
        /// one wins.
        /// </summary>
        public LVDShortMathBase CreateMathByName(string mathName)
        {
            LVDShortMathBase item = null;
            string mathType = "";
            for (int index = 0; index < MathItems.Count; ++index)
            {
                if (MathItems[index].MathName == mathName)
                {
                    mathType = MathItems[index].GetType().ToString();
                    break;
                }
            }
            if (mathType != "")
                item = CreateMathByType(mathType);
            return item;
        }
        #endregion

        #region Method of Support Cons
        /// <summary>
        /// Consumers of MathItems see the items in the order they are added here.
        /// </summary>
        private void LoadMathItems()
        {
            MathItems = new ObservableCollection<LVDShortMathBase>();
            MathItems.Add(new CalcMax());//电压峰值/DC电压峰值/动作电压峰值
            MathItems.Add(new CalcMin());//电压谷值/DC电压谷值
            MathItems.Add(new CalcPeakToPeak());//电压波动范围/DC电压波动范围/动作电压波动范围
            MathItems.Add(new CalcRMS());
            MathItems.Add(new CalcMean());
            MathItems.Add(new CalcFrequency());
            MathItems.Add(new CalcAreaUnderCurve());
            MathItems.Add(new CalcPowerFactorDiffPhase());
            MathItems.Add(new CalcStableCurrentRMS());//稳定性电流
            MathItems.Add(new CalcStableCurrentRMS_NationalStandard());
            MathItems.Add(new CalcCurrentMax());
            MathItems.Add(new CalcPowerOnTime());//通电时间
            MathItems.Add(new CalcJouleIntegration());//焦耳积分值
            MathItems.Add(new CalcArchingTime());//燃弧时间
            MathItems.Add(new CalcArchingPower());
            MathItems.Add(new CalcCloseAngle());//合闸角度
            MathItems.Add(new CalcActivePower());//交流功率
        }
        #endregion
    }
}
