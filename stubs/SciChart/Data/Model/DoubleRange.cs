// Stand-in for SciChart.Data.Model.DoubleRange (not served): a range of doubles (axis visible ranges,
// GrowBy margins); SetMinMax changes it in place.
namespace SciChart.Data.Model
{
    public class DoubleRange : Range<double>
    {
        public DoubleRange(double min, double max)
            : base(min, max)
        {
        }

        public DoubleRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }

        public override DoubleRange AsDoubleRange()
        {
            return this;
        }

        protected override double GetDiff()
        {
            return Max - Min;
        }
    }
}
