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
	}
}
