/*
 * Drives MainForm with raw IRC lines through ParseInput, and with typed commands through
 * ParseOutput, then checks the windows, member lists, menus and outgoing lines that follow. Most
 * tests use Ui.Start and feed server lines straight in under the window key "server". Others use a
 * FakeServer, whose Send and Expect carry real lines both ways, so that what the client writes can
 * be checked. Some tests run twice, once with tabs and once with separate child windows, because
 * closing, docking and restoring take different paths in each layout.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IRC;
using Xunit;

namespace ZensaLix.Tests {
	public class ChannelTests {
		/// <summary>
		/// The window key of channel #test on the window "server": the channel name in lower case,
		/// then ¦, then the server key.
		/// </summary>
		private const string Chan = "#test¦server";
		
		/// <summary>
		/// Feeds, in order, the 001 welcome that names the client Me, Me's own JOIN, a 353 names
		/// reply with an op, a voiced user, a plain user and Me, and the 366 end of names.
		/// </summary>
		private static void Join(MainForm form, string channel) {
			form.ParseInput(":irc.test 001 Me :Welcome", "server");
			form.ParseInput(":Me!me@host JOIN :" + channel, "server");
			form.ParseInput(":irc.test 353 Me = " + channel + " :@op +voice plain Me", "server");
			form.ParseInput(":irc.test 366 Me " + channel + " :End of NAMES list", "server");
		}
		
		private static string Members(MainForm form) {
			return string.Join(" ", form.windowControl.GetListBox(Chan).Items.Cast<object>().Select(o => o.ToString()).OrderBy(s => s, StringComparer.Ordinal));
		}
		
		[Fact]
		public void JoinNamesModeAndPartFollowTheMemberList() {
			using(MainForm form = Ui.Start(true)) {
				Join(form, "#Test");
				// Joining "#Test" still gives the lower-case key Chan, while the window text keeps
				// the case the server sent.
				Assert.Equal(" #Test", form.windowControl.GetWindowText(Chan));
				Assert.Equal("+voice @op Me plain", Members(form));
				// Each mode letter takes the next argument, so +o goes to plain and -v goes to
				// voice, giving "@plain" and a bare "voice".
				form.ParseInput(":op!o@h MODE #Test +o-v plain voice", "server");
				Assert.Equal("@op @plain Me voice", Members(form));
				form.ParseInput(":plain!p@h PART #Test :bye", "server");
				Assert.Equal("@op Me voice", Members(form));
			}
		}
		
		[Fact]
		public void OthersJoinChangeNickQuitAndLaterNamesOnlyShow() {
			using(MainForm form = Ui.Start(true)) {
				Join(form, "#test");
				form.ParseInput(":new!ident@some.host JOIN :#test", "server");
				// The same User object is checked after the NICK and the 352, so both must update
				// it in place rather than replace it.
				ChannelControl.User user = (ChannelControl.User) form.Channel(Chan).Users["new"];
				Assert.Equal("some.host", user.Host);
				form.ParseInput(":new!ident@some.host NICK :Newer", "server");
				Assert.Equal("+voice @op Me Newer plain", Members(form));
				// A 352 WHO reply sets the host and the real name, which is the text after the hop
				// count "0".
				form.ParseInput(":irc.test 352 Me #test ~id real.host irc.test Newer H :0 Real Name", "server");
				Assert.Equal("real.host Real Name", user.Host + " " + user.RealName);
				form.ParseInput(":Newer!ident@some.host QUIT :gone", "server");
				form.ParseInput(":op!o@h KICK #test voice :out", "server");
				// This 353 comes after the 366, so the test expects it only to be printed. The
				// list keeps plain and does not gain extra.
				form.ParseInput(":irc.test 353 Me = #test :@op extra", "server");
				Assert.Equal("@op Me plain", Members(form));
				Assert.Contains("Names #test: @op extra", Ui.Text(form, Chan));
			}
		}
		
		[Fact]
		public void TopicAndModeFlagsReachTheTopicBoxAndModerateMenu() {
			using(MainForm form = Ui.Start(true)) {
				Join(form, "#test");
				form.ParseInput(":irc.test 332 Me #test :Old topic", "server");
				form.ParseInput(":irc.test 333 Me #test op 0", "server");
				Assert.Equal("op", form.Channel(Chan).TopicSetBy);
				form.ParseInput(":op!o@h TOPIC #test :New topic", "server");
				Assert.Equal("New topic", form.windowControl.GetTopicTextBox(Chan).Text);
				form.ParseInput(":irc.test 324 Me #test +stl 10", "server");
				form.ParseInput(":op!o@h MODE #test +mk-s key", "server");
				// The 324 sets s, t and l, and the MODE then adds m and k and clears s. Only the
				// Moderated and topic items are expected to be checked.
				Menu.MenuItemCollection moderate = form.windowControl.GetRichTextBox(Chan).ContextMenu.MenuItems["Moderate"].MenuItems;
				Assert.Equal("Moderated Only ops set Topic", string.Join(" ", moderate.Cast<MenuItem>().Where(m => m.Checked).Select(m => m.Text)));
			}
		}
		
		[Fact]
		public void OwnPartOrKickClosesOnlyThatWindowInBothLayouts() {
			// true runs the tabbed layout and false runs the child-window layout.
			foreach(bool useTabs in new[] { true, false }) {
				using(MainForm form = Ui.Start(useTabs)) {
					Join(form, "#a");
					Join(form, "#b");
					Join(form, "#c");
					// A private message opens a query window keyed "!bob¦server".
					form.ParseInput(":bob!b@h PRIVMSG Me :hi", "server");
					form.ParseInput(":Me!me@host PART #a", "server");
					form.ParseInput(":op!o@h KICK #b Me :out", "server");
					form.ParseOutput("/close", "#c¦server");
					// Of the five windows (server, #a, #b, #c and bob's), the PART, the KICK and
					// /close each remove exactly one channel.
					Assert.Equal(2, form.windowControl.GetWindowCount());
					Assert.Equal("server !bob¦server", form.windowControl.GetWindowFromInt(0) + " " + form.windowControl.GetWindowFromInt(1));
					Assert.Null(form.Channel("#a¦server"));
					Assert.Contains("You were kicked from #b by op (out)", Ui.Text(form, "server"));
				}
			}
		}
		
		[Fact]
		public void MessageMenuCloseThenTheBoxMouseUpClosesOnlyThatWindowInBothLayouts() {
			foreach(bool useTabs in new[] { true, false }) {
				using(FakeServer server = new FakeServer(useTabs)) {
					MainForm form = server.Form;
					server.Send(":Me!me@host JOIN :#a");
					server.Send(":Me!me@host JOIN :#b");
					// Waits until the parsed JOIN for #b has made its channel.
					Ui.Until(() => form.Channel("#b¦127.0.0.1") != null);
					RichTextBox box = form.windowControl.GetRichTextBox("#b¦127.0.0.1");
					box.ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "Close").PerformClick();
					// Mono raises the box's MouseUp after the Click of its context menu.
					typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
					// Only one PART may go out. The raw PING is a marker, and the next line
					// starting with P must be that PING rather than a second PART.
					Assert.Equal("PART #b :Closing window", server.Expect("PART"));
					form.ParseOutput("/raw PING once", FakeServer.Key);
					Assert.Equal("PING once", server.Expect("P"));
					Assert.Equal("127.0.0.1 #a¦127.0.0.1", form.windowControl.GetWindowFromInt(0) + " " + form.windowControl.GetWindowFromInt(1));
				}
			}
		}
		
		[Fact]
		public void DockUndockTwiceFromTheButtonMenuKeepsTheChannelUsable() {
			using(FakeServer server = new FakeServer(false)) {
				MainForm form = server.Form;
				string chan = "#d¦127.0.0.1";
				server.Send(":Me!me@host JOIN :#d");
				Ui.Until(() => form.Channel(chan) != null);
				Form window = form.windowControl.GetRichTextBox(chan).FindForm();
				TextBox input = form.windowControl.GetInputTextBox(chan);
				// The Dock/Undock item on the window's toolbar button.
				MenuItem dock = ((ToolStripControlHost) form.toolStrip1.Items[chan]).Control.ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "Dock/Undock");
				// The first pass undocks the window from MDI and the second docks it back.
				foreach(bool docked in new[] { false, true }) {
					input.Focus();
					dock.PerformClick();
					Application.DoEvents();
					Assert.Equal(docked, window.IsMdiChild);
					// After each move the window's RTF must still hold this colour table entry.
					Assert.Contains("\\red0\\green147\\blue0", form.windowControl.GetRichTextBox(chan).Rtf);
					// Its input box gives up and takes the focus again, so keys reach it.
					form.windowControl.GetInputTextBox(FakeServer.Key).Focus();
					Assert.False(input.Focused);
					Assert.True(input.Focus());
				}
				// Enter in the window sends its line, though another window was selected.
				form.windowControl.SetSelectedWindow(FakeServer.Key);
				input.Text = "from its window";
				// A key-down message for Return, passed straight to the form's message filter.
				Message enter = Message.Create(input.Handle, 0x100, (IntPtr) Keys.Return, IntPtr.Zero);
				Assert.True(form.PreFilterMessage(ref enter));
				Assert.Equal("PRIVMSG #d :from its window", server.Expect("PRIVMSG"));
				// So does Enter in another of its controls.
				input.Text = "from its member list";
				enter = Message.Create(form.windowControl.GetListBox(chan).Handle, 0x100, (IntPtr) Keys.Return, IntPtr.Zero);
				Assert.True(form.PreFilterMessage(ref enter));
				Assert.Equal("PRIVMSG #d :from its member list", server.Expect("PRIVMSG"));
			}
		}
		
		[Fact]
		public void WindowMinimizedFromItsTitleBarComesBackAsItWasFromItsButtonAndRestore() {
			using(MainForm form = Ui.Start(false)) {
				Join(form, "#a");
				form.ParseInput(":bob!b@h PRIVMSG Me :hi", "server");
				Form window = form.windowControl.GetRichTextBox("!bob¦server").FindForm();
				Label button = (Label) ((ToolStripControlHost) form.toolStrip1.Items["!bob¦server"]).Control;
				MenuItem restore = button.ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "Restore");
				// Four cases: Normal and Maximized, each brought back by a click on the button or
				// by the Restore item.
				foreach(FormWindowState state in new[] { FormWindowState.Normal, FormWindowState.Maximized }) {
					foreach(bool fromButton in new[] { true, false }) {
						window.WindowState = state;
						Application.DoEvents();
						System.Drawing.Size size = window.Size;
						window.WindowState = FormWindowState.Minimized;
						Application.DoEvents();
						// Minimizing from the title bar hides the window.
						Assert.False(window.Visible);
						if(fromButton) {
							typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
						} else {
							restore.PerformClick();
						}
						Application.DoEvents();
						Assert.True(window.Visible && form.windowControl.GetInputTextBox("!bob¦server").Focused);
						// The window must come back with the same state and size it had before it
						// was minimized.
						Assert.Equal(state + " " + size, window.WindowState + " " + window.Size);
					}
				}
			}
		}
		
		[Fact]
		public void OperatorCommandsSendTheirLines() {
			using(FakeServer server = new FakeServer()) {
				MainForm form = server.Form;
				server.Send(":Me!me@host JOIN :#test");
				server.Expect("MODE #test");
				server.Expect("WHO #test");
				server.Send(":irc.test 353 Me = #test :@op +voice plain Me");
				server.Send(":bad!b@bad.host JOIN :#test");
				// Waits for five users: op, voice, plain, Me and bad.
				Ui.Until(() => form.Channel("#test¦127.0.0.1") != null && form.Channel("#test¦127.0.0.1").Users.Count == 5);
				string chan = "#test¦127.0.0.1";
				// /ban uses the host that came with bad's JOIN, while /kickban falls back to
				// plain!*@* because plain has no known host. The row with an empty command only
				// reads the KICK that /kickban sends after its ban.
				string[,] sent = {
					{ "/join other", "JOIN #other" },
					{ "/op plain", "MODE #test +o plain" },
					{ "/devoice voice", "MODE #test -v voice" },
					{ "/kick plain go", "KICK #test plain :go" },
					{ "/ban bad", "MODE #test +b *!*@bad.host" },
					{ "/kickban plain", "MODE #test +b plain!*@*" },
					{ "", "KICK #test plain :" },
					{ "/banlist", "MODE #test +b" },
					{ "/unban *!*@bad.host", "MODE #test -b *!*@bad.host" },
					{ "/mode #test plain +h", "MODE #test +h plain" },
					{ "/topic A topic", "TOPIC #test :A topic" },
					{ "/invite friend", "INVITE friend #test" },
					{ "/names", "NAMES #test" },
				};
				for(int i = 0; i < sent.GetLength(0); i++) {
					if(sent[i, 0] != "") {
						form.ParseOutput(sent[i, 0], chan);
					}
					// Each expected line is read using its first word as the prefix.
					Assert.Equal(sent[i, 1], server.Expect(sent[i, 1].Split(' ')[0]));
				}
				form.ParseOutput("/fuckup", chan);
				// Only other users lose op and voice.
				Assert.Equal("MODE #test -o op", server.Expect("MODE"));
				Assert.Equal("MODE #test -v voice", server.Expect("MODE"));
				form.ParseOutput("/fuckem", chan);
				// Four KICKs go out, one each for op, voice, plain and bad, and none of them names
				// Me.
				Assert.Equal(4, Enumerable.Range(0, 4).Select(n => server.Expect("KICK")).Count(l => !l.Contains(" Me ")));
			}
		}
	}
}
