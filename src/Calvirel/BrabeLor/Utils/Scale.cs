/*
 * Keeps the zoom level as static shared state. CurrentUnit starts at twice OneUnit and is halved
 * or doubled within OneUnit/2 to OneUnit*128, and each level maps to a scale width.
 * SelfDefineConvert reads this state to convert between durations and widths, so changing
 * CurrentUnit changes every later conversion.
 */
namespace Calvirel.BrabeLor.Utils
{
    public class Scale
    {
        public const double OneUnit = 115740.75;
           
        public static double CurrentUnit = 231481.5;
        
        private const double m_minUnit = OneUnit / 2;
        private const double m_maxUnit = OneUnit * 128;

        /// <summary>
        /// Only four units get special widths: 36 at OneUnit/2, 18 at OneUnit and at OneUnit*128,
        /// and 16 at OneUnit*64. The starting 2*OneUnit and every other unit get 14. Exact ==
        /// comparison works because the unit only moves by factors of two, which doubles represent
        /// exactly.
        /// </summary>
        public static double GetScaleWidth(double currentUnit)
        {
            double scaleWidth = 14;
            if (currentUnit == m_minUnit)
            {
                scaleWidth = 36;
            }
            else if (currentUnit == OneUnit)
            {
                scaleWidth = 18;
            }
            else if (currentUnit == OneUnit * 64)
            {
                scaleWidth = 16;
            }
            else if (currentUnit == m_maxUnit)
            {
                scaleWidth = 18;
            }
            else
            {
                scaleWidth = 14;
            }

            return scaleWidth;
        }

        public static double GetScaleWidth()
        {
            return GetScaleWidth(Scale.CurrentUnit);
        }

        /// <summary>
        /// Returns ten scale widths, for example 140 at the default width of 14.
        /// </summary>
        public static double GetAdditionalWidth(double scaleWidth)
        {
            return scaleWidth * 10;
        }

        public static double GetAdditionalWidth()
        {
            return GetScaleWidth() * 10;
        }

        /// <summary>
        /// From the starting value, two reductions reach the minimum and six increases reach the
        /// maximum. CurrentUnit changes before the test, and false means the new value has just
        /// reached that bound.
        /// </summary>
        public static bool CanChangeUnit(bool isReduce)
        {
            if (isReduce)
            {
                CurrentUnit /= 2;
                if (CurrentUnit == m_minUnit)
                {
                    return false;
                }
            }
            else
            {
                CurrentUnit *= 2;
                if (CurrentUnit == m_maxUnit)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false at the smallest unit, the same point where CanChangeUnit(true) first
        /// returns false. CanZoomOut does the same at the largest unit.
        /// </summary>
        public static bool CanZoomIn
        {
            get
            {
                if (CurrentUnit == m_minUnit)
                {
                    return false;
                }

                return true;
            }
        }

        public static bool CanZoomOut
        {
            get
            {
                if (CurrentUnit == m_maxUnit)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
