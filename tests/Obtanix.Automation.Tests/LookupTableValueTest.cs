/*
 * Checks that LookupTableValue's typed getters convert each stored IConvertible element with
 * Convert.ChangeType, keeping order and length. The constructor builds shared input of boxed ints:
 * two index rows, so the horizontal getter returns an array rather than null, and one output row.
 * Each test builds a fresh LookupTableValue from that input and compares the getter result against
 * expected arrays of every numeric type. The output test also covers string, bool and DateTime
 * elements.
 */
using System;
using NUnit.Framework;

namespace Obtanix.Automation
{
    [TestFixture]
    public class LookupTableValueTest
    {
        #region Vars

        /// <summary>
        /// In this jagged array, row 0 is read as the vertical index and row 1 as the horizontal
        /// index.
        /// </summary>
        private IConvertible[][] _indexArray;
        private IConvertible[] _outputArray;

        #endregion Vars

        #region Construction
        /// <summary>
        /// The fields are built once per fixture instance. The tests only read them and never
        /// modify them.
        /// </summary>
        public LookupTableValueTest()
        {
            _indexArray = new IConvertible[2][];
            // Every value from 1 to 5 fits all the target types, including byte and sbyte, so no
            // conversion overflows. A value such as 300 would make ChangeType to byte throw
            // OverflowException.
            _indexArray[0] = new IConvertible[5] {1 , 2, 3, 4, 5};
            // This row uses a different order from row 0, so a getter that read the wrong row
            // would fail the comparison.
            _indexArray[1] = new IConvertible[5] {1 , 4, 3, 2, 5};
            // The output row is descending, so it cannot be mistaken for either index row.
            _outputArray = new IConvertible[5] {5, 4, 3, 2, 1};
        }
        #endregion Construction

        #region Tests

        [Test]
        public void TestGetVerticalIndexArray()
        {
            // The timestamp and error message are not checked by these tests; only the converted
            // arrays are.
            LookupTableValue value = new LookupTableValue(DateTime.Now, "", _indexArray, _outputArray);

            // CollectionAssert.AreEqual compares count and elements in order, so a reordering or a
            // length change fails the test.
            CollectionAssert.AreEqual(new int[]{ 1 , 2, 3, 4, 5}, value.GetVerticalIndexArray<int>());
            CollectionAssert.AreEqual(new uint[] {1, 2, 3, 4, 5}, value.GetVerticalIndexArray<uint>());
            CollectionAssert.AreEqual(new short[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<short>());
            CollectionAssert.AreEqual(new ushort[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<ushort>());
            CollectionAssert.AreEqual(new long[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<long>());
            CollectionAssert.AreEqual(new ulong[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<ulong>());
            // Small integers are exactly representable as float, double and decimal, so an exact
            // comparison holds.
            CollectionAssert.AreEqual(new float[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<float>());
            CollectionAssert.AreEqual(new double[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<double>());
            CollectionAssert.AreEqual(new decimal[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<decimal>());
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<byte>());
            CollectionAssert.AreEqual(new sbyte[] { 1, 2, 3, 4, 5 }, value.GetVerticalIndexArray<sbyte>());
        }

        [Test]
        public void TestGetHorizontalIndexArray()
        {
            // Because the input has two rows, the getter's early null return for a single-row
            // index is not reached here.
            LookupTableValue value = new LookupTableValue(DateTime.Now, "", _indexArray, _outputArray);

            CollectionAssert.AreEqual(new int[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<int>());
            CollectionAssert.AreEqual(new uint[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<uint>());
            CollectionAssert.AreEqual(new short[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<short>());
            CollectionAssert.AreEqual(new ushort[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<ushort>());
            CollectionAssert.AreEqual(new long[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<long>());
            CollectionAssert.AreEqual(new ulong[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<ulong>());
            CollectionAssert.AreEqual(new float[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<float>());
            CollectionAssert.AreEqual(new double[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<double>());
            CollectionAssert.AreEqual(new decimal[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<decimal>());
            CollectionAssert.AreEqual(new byte[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<byte>());
            CollectionAssert.AreEqual(new sbyte[] { 1, 4, 3, 2, 5 }, value.GetHorizontalIndexArray<sbyte>());
        }

        [Test]
        public void TestGetOutputArray()
        {
            LookupTableValue value = new LookupTableValue(DateTime.Now, "", _indexArray, _outputArray);

            CollectionAssert.AreEqual(new int[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<int>());
            CollectionAssert.AreEqual(new uint[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<uint>());
            CollectionAssert.AreEqual(new short[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<short>());
            CollectionAssert.AreEqual(new ushort[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<ushort>());
            CollectionAssert.AreEqual(new long[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<long>());
            CollectionAssert.AreEqual(new ulong[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<ulong>());
            CollectionAssert.AreEqual(new float[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<float>());
            CollectionAssert.AreEqual(new double[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<double>());
            CollectionAssert.AreEqual(new decimal[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<decimal>());
            CollectionAssert.AreEqual(new byte[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<byte>());
            CollectionAssert.AreEqual(new sbyte[] { 5, 4, 3, 2, 1 }, value.GetOutputArray<sbyte>());
            // For the string target, ChangeType turns each int into its decimal text, such as 5
            // becoming "5".
            CollectionAssert.AreEqual(new string[] { "5", "4", "3", "2", "1" }, value.GetOutputArray<string>());

            // This output has 3 elements while the index rows have 5. The getter converts whatever
            // length is stored and does not check it against the index rows.
            IConvertible[] boolOutputArray = new IConvertible[3] { true, false, true };
            LookupTableValue boolValue = new LookupTableValue(DateTime.Now, "", _indexArray, boolOutputArray);
            CollectionAssert.AreEqual(new bool[] { true, false, true }, boolValue.GetOutputArray<bool>());

            // DateTime implements IConvertible, so ChangeType to DateTime returns each value
            // unchanged.
            IConvertible[] dateTimeOutputArray = new IConvertible[3] { new DateTime(1970, 1, 1), new DateTime(1980, 1, 1), new DateTime(1990, 1, 1) };
            LookupTableValue dateTimeValue = new LookupTableValue(DateTime.Now, "", _indexArray, dateTimeOutputArray);
            CollectionAssert.AreEqual(new DateTime[] { new DateTime(1970, 1, 1), new DateTime(1980, 1, 1), new DateTime(1990, 1, 1)}, dateTimeValue.GetOutputArray<DateTime>());
        }
        #endregion Tests
    }
}
