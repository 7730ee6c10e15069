using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.ThirdParty.Utils
{
    internal static class ListViewExtensions
    {
        private const string AscendingArrow = " \u25B2";
        private const string DescendingArrow = " \u25BC";

        /// <summary>
        /// Shows the sort direction as an arrow after the sorted column's header text and removes
        /// it from the other headers.
        /// </summary>
        public static void SetSortIcon(this ListView listView, int columnIndex, SortOrder order)
        {
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                ColumnHeader column = listView.Columns[i];
                string text = column.Text;
                if (text.EndsWith(AscendingArrow) || text.EndsWith(DescendingArrow))
                    text = text.Substring(0, text.Length - AscendingArrow.Length);

                if (i == columnIndex && order == SortOrder.Ascending)
                    text += AscendingArrow;
                else if (i == columnIndex && order == SortOrder.Descending)
                    text += DescendingArrow;

                column.Text = text;
            }
        }
    }
}
