/*
 * Builds a SQL count query from three text parts that must be set first: the counted expression,
 * the source table and an optional filter. The parts are joined exactly as given.
 */
using System.Text;

namespace NQueryManager
{
    internal class NQueryMaker
    {
        private string _selectPart = string.Empty;
        public string selectPart
        {
            get
            {
                return _selectPart;
            }
            set
            {
                _selectPart = value;
            }
        }

        private string _fromTable = string.Empty;
        public string fromTable
        {
            get
            {
                return _fromTable;
            }
            set
            {
                _fromTable = value;
            }
        }

        private string _wherePart = string.Empty;
        public string wherePart
        {
            get
            {
                return _wherePart;
            }
            set
            {
                _wherePart = value;
            }
        }

        /// <summary>
        /// For example, selectPart "id" and fromTable "Orders" with no filter give SELECT
        /// ISNULL(COUNT(id),0) FROM Orders.
        /// </summary>
        public string GetCountQuery()
        {
            StringBuilder strQuery = new StringBuilder();
            // ISNULL turns a null count into 0.
            strQuery.Append("SELECT ISNULL(COUNT(");
            strQuery.Append(selectPart);
            strQuery.Append("),0) FROM ");
            strQuery.Append(fromTable);

            // A null or empty filter drops the WHERE clause entirely.
            if (!string.IsNullOrEmpty(wherePart))
            {
                strQuery.Append(" WHERE ");
                strQuery.Append(wherePart);
            }

            return strQuery.ToString();
        }



    }


}
