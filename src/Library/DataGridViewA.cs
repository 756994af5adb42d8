using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// CellMouseDown を外部で処理（取消し）できる DataGridView
	internal class DataGridViewA : DataGridView
	{
		internal delegate void DlgOnCellMouseDown(DataGridViewCellMouseEventArgs e, out bool cancel);
		internal DlgOnCellMouseDown DelegateOnCellMouseDown;

		// 行ヘッダに任意のオブジェクトを保持する（Mono の行ヘッダは文字列しか保持しない）
		internal DataGridViewA() { RowTemplate.HeaderCell = new ObjectHeaderCell(); }

		class ObjectHeaderCell : DataGridViewRowHeaderCell
		{
			object oValue;
			protected override object GetValue(int rowIndex) => oValue;
			protected override bool SetValue(int rowIndex, object value) { oValue = value; return true; }
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			bool cancel = false;
			DelegateOnCellMouseDown?.Invoke(e, out cancel);
			if (!cancel) base.OnCellMouseDown(e);
		}

		// Mono raises CellMouseDown and CellDoubleClick for data cells only: the row and top-left headers get them here.
		HitTestInfo HeaderHit(Point p)
		{
			HitTestInfo h = HitTest(p.X, p.Y);
			return Util.bMono && (h.Type == DataGridViewHitTestType.RowHeader || h.Type == DataGridViewHitTestType.TopLeftHeader) ? h : null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			HitTestInfo h = HeaderHit(e.Location);
			bool cancel = false;
			if (h != null) DelegateOnCellMouseDown?.Invoke(new DataGridViewCellMouseEventArgs(h.ColumnIndex, h.RowIndex, e.X, e.Y, e), out cancel);
			if (!cancel) base.OnMouseDown(e);
		}

		// Mono's OnCellDoubleClick needs a cell, so a row header's double-click comes as one on the row's first shown cell.
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			HitTestInfo h = HeaderHit(PointToClient(MousePosition));
			if (h != null && h.RowIndex >= 0 && FirstDisplayedScrollingColumnIndex >= 0) OnCellDoubleClick(new DataGridViewCellEventArgs(FirstDisplayedScrollingColumnIndex, h.RowIndex));
		}
	}
}
