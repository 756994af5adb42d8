using System.Windows.Forms;

namespace Library
{
	// CellMouseDown を外部で処理（取消し）できる DataGridView
	internal class DataGridViewA : DataGridView
	{
		internal delegate void DlgOnCellMouseDown(DataGridViewCellMouseEventArgs e, out bool cancel);
		internal DlgOnCellMouseDown DelegateOnCellMouseDown;

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			bool cancel = false;
			DelegateOnCellMouseDown?.Invoke(e, out cancel);
			if (!cancel) base.OnCellMouseDown(e);
		}
	}
}
