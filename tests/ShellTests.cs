using System;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class ShellTests
    {
        static void Handles(Form f)
        {
            Ui.On(f, () => Console.WriteLine("H btCheck=0x" + ((Control)Ui.Get(f, "btCheck")).Handle.ToString("x") + " cxExtend=0x" + ((Control)Ui.Get(f, "cxExtend")).Handle.ToString("x") + " la=0x" + ((Control)Ui.Get(f, "laIndicator")).Handle.ToString("x")));
            Ui.On(f, () => f.Close());
        }
        [Fact]
        public void Dbg() { var c = new Child().Run("ShellTests.Handles", 30000, "-p"); Console.WriteLine(c.Output); }
    }
}
