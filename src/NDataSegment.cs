/*
 * Holds a batch of result rows, each stored as an object array, together with a row count that
 * callers set on their own. CopyRow leaves RowCount unchanged.
 */
using System.Collections.Generic;

namespace NQueryManager
{
    public class NDataSegment
    {
        private int _rowscount = 0;
        private List<object[]> _rowdata;

        public int RowCount
        {
            get
            {
                return _rowscount;
            }
            set
            {
                _rowscount = value;
            }
        }

        public List<object[]> RowData
        {
            get
            {
                return _rowdata;
            }
            set
            {
                _rowdata = value;
            }
        }


        public NDataSegment(int segmentsize)
        {
            // The segment size only sets the list's starting capacity. It does not cap how many
            // rows can be added.
            _rowdata = new List<object[]>(segmentsize);
        }

        public void CopyRow(object[] data)
        {
            // Stores the caller's array reference itself, so later changes to that array show in
            // the segment.
            _rowdata.Add(data);
        }
    }
}
