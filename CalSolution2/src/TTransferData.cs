/*
 * Holds a table as a list of rows of any length and cuts it into rectangular pages that Transfer
 * writes to Excel one at a time.
 */
namespace CalSolution2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TTransferData
    {
        public TTransferData()
        {
            this.Rows = new List<List<object>>();
        }

        public List<object> Row { get; set; }
        public List<List<object>> Rows { get; set; }

        public void AddRow(object[] data)
        {
            this.Rows.Add(new List<object>(data));
        }

        public object this[int row, int col]
        {
            get
            {
                return this.Rows[row][col];
            }
            set
            {
                this.Rows[row][col] = value;
            }
        }

        public object[,] GenerateTableArray(ref int start, int pageSize)
        {
            // The page is as wide as the longest row, so shorter rows leave null cells. start
            // grows by pageSize whatever was returned: with 25 rows and a pageSize of 10, start
            // goes 0, 10, 20, 30 and the pages hold 10, 10, 5 and 0 rows, since 25 - 30 is clamped
            // to 0.
            var cols = this.Rows.Max(x => x.Count);
            var rows = this.Rows.Count - start;

            if (rows < 0)
            {
                rows = 0;
            }
            if (rows > pageSize)
            {
                rows = pageSize;
            }

            var ret = new object[rows, cols];

            for (int i = 0; i < rows; i++)
            {
                var da = this.Rows[i + start].ToArray();
                for (int j = 0; j < da.Length; j++)
                {
                    ret[i, j] = da[j];
                }
            }

            start += pageSize;
            return ret;
        }
    }
}
