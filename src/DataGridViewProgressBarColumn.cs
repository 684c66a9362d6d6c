using System;
using System.Drawing;
using System.Windows.Forms;

namespace niconicoSeigaGetter
{
    //進捗をプログレスバーで表示する列
    public class DataGridViewProgressBarColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewProgressBarColumn()
        {
            CellTemplate = new DataGridViewProgressBarCell();
        }
    }

    //進捗(0～100)をバーと割合で描画するセル
    public class DataGridViewProgressBarCell : DataGridViewTextBoxCell
    {
        public override Type ValueType
        {
            get { return typeof(int); }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The background and border are painted as usual; the text part is replaced by the bar.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText,
                cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            int progress = (value is int) ? Math.Max(0, Math.Min(100, (int)value)) : 0;

            //バーを描画
            Rectangle barBounds = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, cellBounds.Width - 5, cellBounds.Height - 5);
            graphics.DrawRectangle(Pens.Gray, barBounds);
            Rectangle filledBounds = new Rectangle(barBounds.X + 1, barBounds.Y + 1, (barBounds.Width - 1) * progress / 100, barBounds.Height - 1);
            graphics.FillRectangle(Brushes.LimeGreen, filledBounds);

            //割合を描画
            TextRenderer.DrawText(graphics, string.Format("{0:d}%", progress), cellStyle.Font, barBounds, cellStyle.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
