using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DS400;
using Xunit;

namespace DS400.Tests
{
    public class WindowTests
    {
        [Fact]
        public void MainWindowOpens()
        {
            OpenAndClose();
            // The window's own TS400Config closes the shared port when it is finalized: let that
            // happen here rather than during another test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void OpenAndClose()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
            }
        }
    }
}
