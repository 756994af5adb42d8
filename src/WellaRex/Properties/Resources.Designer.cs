using System.Drawing;
using System.Resources;

namespace WellaRex.Properties {
    /// <summary>Strongly typed access to Resources.resx.</summary>
    internal static class Resources {
        static ResourceManager resourceMan;
        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("WellaRex.Properties.Resources", typeof(Resources).Assembly);
        internal static Icon IB => (Icon)ResourceManager.GetObject("IB");
        internal static Icon IS => (Icon)ResourceManager.GetObject("IS");
        internal static Icon IY => (Icon)ResourceManager.GetObject("IY");
        internal static Icon IG => (Icon)ResourceManager.GetObject("IG");
        internal static Icon IV => (Icon)ResourceManager.GetObject("IV");
        internal static Icon IO => (Icon)ResourceManager.GetObject("IO");
        internal static Icon IO48 => (Icon)ResourceManager.GetObject("IO48");
        internal static Bitmap v => (Bitmap)ResourceManager.GetObject("v");
        /// <summary>Help text (RTF).</summary>
        internal static string Help => ResourceManager.GetString("Help");
    }
}
