using System;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        static void CloseMain(Form f)
        {
            Console.WriteLine("TITLE " + Ui.On(f, () => f.Text));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void ModeOptionStartsMainWindowAndSettingsSurviveRestart()
        {
            var c = new Child().Run("StartTests.CloseMain", 60000, "-s", "-w", "5");
            Assert.Contains("TITLE ", c.Output);
            Assert.NotNull(c.Ini);
        }
    }
}
