using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>
    /// 数值为 double 的数值框
    /// </summary>
    public class CNumericUpDown : NumericUpDown
    {
        public CNumericUpDown()
        {
            DecimalPlaces = 2;
            Increment = 0.1M;
        }

        public new double Value
        {
            get { return (double)base.Value; }
            set { base.Value = (decimal)value; }
        }
    }
}
