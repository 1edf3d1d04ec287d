/*
 * Feeds server lines to a live main form to fill a channel, then uses the options dialog to switch
 * from tabs to MDI windows and back. It checks that windows, members, topic and text survive, and
 * that the nick is kept in the settings.
 */
using System.Linq;
using System.Windows.Forms;
using IRC;
using Xunit;
using ZensaLix.Properties;

namespace ZensaLix.Tests {
	public class ConfigTests {
		/// <summary>
		/// Window key for #test joined from the "server" window, as the MDI child names show.
		/// </summary>
		private const string Chan = "#test¦server";
		
		private static void Apply(MainForm form, bool useTabs, string nick) {
			Config config = new Config(form);
			// PerformClick does nothing on a button that cannot be selected, so the dialog must be
			// visible first.
			config.Show();
			config.UseTabs.Checked = useTabs;
			config.UserNick.Text = nick;
			config.OkButton.PerformClick();
		}
		
		[Fact]
		public void OkSwitchesTabsAndWindowsKeepingMembersTopicAndLines() {
			try {
				using(MainForm form = Ui.Start(true)) {
					form.ParseInput(":irc.test 001 Me :Welcome", "server");
					form.ParseInput(":Me!me@host JOIN :#test", "server");
					form.ParseInput(":irc.test 353 Me = #test :@op Me", "server");
					form.ParseInput(":irc.test 332 Me #test :The topic", "server");
					Apply(form, false, "Saved");
					Assert.True(form.IsMdiContainer);
					Assert.Equal(new[] { "server", Chan }, form.MdiChildren.Select(f => f.Name).ToArray());
					// Lets the tool strip lay out its buttons before their bounds are compared.
					Application.DoEvents();
					Control[] buttons = form.toolStrip1.Items.Cast<ToolStripControlHost>().Select(item => item.Control).ToArray();
					Assert.True(buttons[0].Right <= buttons[1].Left);
					Apply(form, true, "Saved");
					Assert.False(form.IsMdiContainer);
					Assert.Equal(2, form.windowControl.GetWindowCount());
					Assert.Equal(2, form.windowControl.GetListBox(Chan).Items.Count);
					Assert.Equal("The topic", form.windowControl.GetTopicTextBox(Chan).Text);
					Assert.Contains("* Topic is 'The topic'", form.windowControl.GetRichTextBox(Chan).Text);
					Assert.Equal("Saved", form.UserNick);
				}
				Settings.Default.Reload();
				using(MainForm again = new MainForm()) {
					Assert.Equal("Saved", again.UserNick);
				}
			} finally {
				// Resets the settings so the saved nick and tab choice do not carry into later
				// tests.
				Settings.Default.Reset();
			}
		}
		
		[Fact]
		public void HelpCommandsOpensTheHelpWindowUntilItCloses() {
			using(MainForm form = Ui.Start(true)) {
				form.Menu.MenuItems[0].MenuItems[0].PerformClick();
				IRC.Help help = form.helpForm;
				Assert.True(help.Visible);
				help.Close();
				Assert.Null(form.helpForm);
			}
		}
	}
}
