/*
 * Models a rectangular block of grid cells picked between two corner cells. CellReference holds a
 * row and column pair, and CellSelectionRange keeps both cells in the order given while also
 * normalizing them into top-left and bottom-right corners, from which the row, column and cell
 * counts are derived.
 */
namespace Obtanix.ToolKit.Tool
{
    public struct CellReference
    {
        public int Row;
        public int Column;
        public CellReference(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    public class CellSelectionRange
    {
        private CellReference _start;
        private CellReference _end;

        private CellReference _leftUpper;
        private CellReference _rightLower;

        public CellSelectionRange(CellReference cell)
        {
            _start = cell;
            _end = cell;

            _leftUpper = cell;
            _rightLower = cell;
        }

        /// <summary>
        /// Rows and columns are swapped independently, so start (5,1) and end (2,4) give LeftUpper
        /// (2,1) and RightLower (5,4).
        /// </summary>
        public CellSelectionRange(CellReference cell1, CellReference cell2)
        {
            _start = cell1;
            _end = cell2;

            _leftUpper = cell1;
            _rightLower = cell2;

            if (_leftUpper.Row > _rightLower.Row)
            {
                _leftUpper.Row = cell2.Row;
                _rightLower.Row = cell1.Row;
            }

            if (_leftUpper.Column > _rightLower.Column)
            {
                _leftUpper.Column = cell2.Column;
                _rightLower.Column = cell1.Column;
            }
        }

        public CellReference SelectionStart
        {
            get { return _start; }
        }

        public CellReference SelectionEnd
        {
            get { return _end; }
        }

        public CellReference LeftUpper
        {
            get { return _leftUpper; }
        }

        public CellReference RightLower
        {
            get { return _rightLower; }
        }

        public int Rows
        {
            // Inclusive count: rows 2 through 5 give 4, and a single-cell range gives 1.
            get { return _rightLower.Row - _leftUpper.Row + 1; }
        }

        public int Columns
        {
            get { return _rightLower.Column - _leftUpper.Column + 1; }
        }

        public int CellCount
        {
            // Product of the inclusive spans, so the 4-by-4 example above yields 16 cells.
            get { return Rows * Columns; }
        }
    }
}
