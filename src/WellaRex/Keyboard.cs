using System.Windows.Forms;

namespace WellaRex {
	/// <summary>Modifier keys held now.</summary>
	internal static class Keyboard {
		internal static bool Alt => (Control.ModifierKeys & Keys.Alt) != 0;
		internal static bool Shift => (Control.ModifierKeys & Keys.Shift) != 0;
	}
}
