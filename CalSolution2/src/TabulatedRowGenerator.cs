/*
 * Builds one row of cells at a time, padding with null cells so that each block starts at a fixed
 * column step, then hands the row out and starts over.
 */
namespace CalSolution2
{
    using System.Collections.Generic;

    public class TabulatedRowGenerator
    {
        private List<object> rowData;

        public int TabWidth { get; set; }

        public int TabOffset { get; set; }

        public TabulatedRowGenerator()
        {
            this.rowData = new List<object>(100);
        }

        public TabulatedRowGenerator(int TabWidth, int TabOffset) : this()
        {
            this.TabWidth = TabWidth;
            this.TabOffset = TabOffset;
        }

        public void AddCell(object data)
        {
            this.rowData.Add(data);
        }

        public void AddCellWithTab(object data)
        {
            this.AddCell(data);
            this.Tab();
        }

        public void Tab()
        {
            if (this.TabWidth > 0)
            {
                var os = this.TabOffset;
                // An offset equal to or larger than TabWidth is reduced, so the padding loop ends.
                if (os >= this.TabWidth)
                {
                    os %= this.TabWidth;
                }

                // Pads until the count modulo TabWidth equals the offset. With width 4 and offset
                // 1, a count of 3 gets two nulls to reach 5, and a count of 5 gets none. A width
                // of 0 or less adds nothing.
                while (this.rowData.Count % this.TabWidth != os)
                {
                    this.AddCell(null);
                }
            }
        }

        public object[] Return()
        {
            var ret = this.rowData.ToArray();
            this.rowData.Clear();
            return ret;
        }
    }
}
