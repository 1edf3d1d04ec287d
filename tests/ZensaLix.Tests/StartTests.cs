/*
 * Starts the main form in tab mode and in MDI mode, and checks that each starts with a single
 * server window with the same key and title.
 */
using System.Windows.Forms;
using IRC;
using Xunit;
using ZensaLix.Properties;

namespace ZensaLix.Tests {
	public class StartTests {
		[Fact]
		public void StartsWithOneServerWindowAsTabOrMdiChild() {
			Settings.Default.UseTabs = true;
			using(MainForm tabs = new MainForm()) {
				Assert.Equal(1, tabs.windowControl.GetWindowCount());
				Assert.Equal("server", tabs.windowControl.GetWindowFromInt(0));
				Assert.Equal(" Server", tabs.windowControl.GetWindowText(0));
				Assert.False(tabs.IsMdiContainer);
			}
			Settings.Default.UseTabs = false;
			using(MainForm windows = new MainForm()) {
				windows.Show();
				// In MDI mode the server window is a child form, and its tool strip button carries
				// the same name and text.
				Assert.True(windows.IsMdiContainer);
				Assert.Single(windows.MdiChildren);
				Assert.Equal("server", windows.MdiChildren[0].Name);
				Assert.Single(windows.toolStrip1.Items); Assert.Equal("server", windows.toolStrip1.Items[0].Name); Assert.Equal(" Server", windows.toolStrip1.Items[0].Text);
				// Enter in the child window clicks the main form's SendButton.
				Assert.Same(windows.SendButton, windows.MdiChildren[0].AcceptButton);
			}
			// Puts tab mode back so later tests start in it.
			Settings.Default.UseTabs = true;
		}
	}
}
