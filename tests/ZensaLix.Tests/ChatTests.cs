/*
 * Checks private chat, CTCP, typed commands, input history, nick completion and logging through
 * MainForm. Tests that need outgoing lines use a FakeServer, and the history and logging tests
 * feed lines in directly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IRC;
using Xunit;

namespace ZensaLix.Tests {
	public class ChatTests {
		private const string Bob = "!bob¦127.0.0.1";
		
		[Fact]
		public void PrivateMessageOpensItsWindowAndATypedLineGoesBack() {
			using(FakeServer server = new FakeServer()) {
				MainForm form = server.Form;
				server.Send(":bob!bident@bhost PRIVMSG Me :hello you");
				Ui.Until(() => Ui.Text(form, Bob) == "<bob> hello you");
				// The topic box of a query window shows the sender's ident@host, and the new
				// window is selected.
				Assert.Equal("bident@bhost", form.windowControl.GetTopicTextBox(Bob).Text);
				Assert.Equal(Bob, form.windowControl.GetSelectedWindow());
				form.windowControl.GetInputTextBox(Bob).Text = "hi bob";
				form.SendButton.PerformClick();
				Assert.Equal("PRIVMSG bob :hi bob", server.Expect("PRIVMSG"));
				Assert.Equal("<bob> hello you\n<Me> hi bob", Ui.Text(form, Bob));
				// Sending echoes the line as "<Me>" and empties the input box.
				Assert.Equal("", form.windowControl.GetInputTextBox(Bob).Text);
			}
		}
		
		[Fact]
		public void CtcpRequestsAreAnsweredAndRepliesShown() {
			using(FakeServer server = new FakeServer()) {
				MainForm form = server.Form;
				server.Send(":bob!b@h PRIVMSG Me :\u0001VERSION\u0001");
				// Each CTCP request is answered with a NOTICE carrying the same CTCP word.
				Assert.StartsWith("NOTICE bob :\u0001VERSION ZensaLix ", server.Expect("NOTICE"));
				server.Send(":bob!b@h PRIVMSG Me :\u0001PING 12345\u0001");
				Assert.Equal("NOTICE bob :\u0001PING 12345\u0001", server.Expect("NOTICE"));
				server.Send(":bob!b@h PRIVMSG Me :\u0001TIME\u0001");
				Assert.StartsWith("NOTICE bob :\u0001TIME ", server.Expect("NOTICE"));
				// The answered requests must not open a window for bob.
				Assert.False(form.windowControl.CheckWindow(Bob));
				// The PING reply stamp is five seconds old, so crossing a second boundary can show
				// 5 or 6.
				server.Send(":bob!b@h NOTICE Me :\u0001PING " + (form.tools.DateToUnixTime() - 5) + "\u0001");
				server.Send(":bob!b@h PRIVMSG Me :\u0001ACTION waves\u0001");
				Ui.Until(() => Ui.Text(form, Bob) == "* bob waves");
				// The PING reply is shown in the server window, while the ACTION goes to bob's
				// window.
				Assert.Matches(@"\[bob PING reply\]: [56] seconds", Ui.Text(form, FakeServer.Key));
			}
		}
		
		[Fact]
		public void ChatCommandsSendTheirLines() {
			using(FakeServer server = new FakeServer()) {
				MainForm form = server.Form;
				server.Send(":Me!me@host JOIN :#test");
				Ui.Until(() => form.Channel("#test¦127.0.0.1") != null);
				string[,] sent = {
					{ "/me waves", "PRIVMSG #test :\u0001ACTION waves\u0001" },
					{ "/msg bob hi there", "PRIVMSG bob :hi there" },
					{ "/say #other hello", "PRIVMSG #other :hello" },
					{ "/notice bob psst", "NOTICE bob :psst" },
					{ "/ame grins", "PRIVMSG #test :\u0001ACTION grins\u0001" },
					{ "/slap bob", "PRIVMSG #test :\u0001ACTION slaps bob around a bit with a large trout\u0001" },
					{ "/ctcp bob finger x", "PRIVMSG bob :\u0001FINGER x\u0001" },
					{ "/version bob", "PRIVMSG bob :\u0001VERSION\u0001" },
					{ "/time", "TIME" },
					{ "/whois bob", "WHOIS bob" },
					{ "/whowas bob", "WHOWAS bob" },
					{ "/who bob", "WHO bob" },
					{ "/list", "LIST" },
					{ "/away lunch", "AWAY :lunch" },
					{ "/back", "AWAY" },
					{ "/nick Other", "NICK Other" },
					{ "/anick Third", "NICK Third" },
					{ "/oper admin secret", "OPER admin secret" },
					{ "/kill bob spam", "KILL bob :spam" },
				};
				for(int i = 0; i < sent.GetLength(0); i++) {
					form.ParseOutput(sent[i, 0], "#test¦127.0.0.1");
					Assert.Equal(sent[i, 1], server.Expect(sent[i, 1].Split(' ')[0]));
				}
				// /msg without any text prints its usage line instead of sending.
				form.ParseOutput("/msg bob", "#test¦127.0.0.1");
				Assert.EndsWith("Usage: /msg [user] [msg]", Ui.Text(form, "#test¦127.0.0.1"));
			}
		}
		
		[Fact]
		public void NowPlayingSaysWinampsTitleOrThatItIsNotRunning() {
			using(FakeServer server = new FakeServer()) {
				server.Form.ParseOutput("/np", FakeServer.Key);
				Assert.EndsWith("Winamp is not running.", Ui.Text(server.Form, FakeServer.Key));
				// The title "123. Artist - Song - Winamp" loses its number and the trailing " -
				// Winamp".
				Environment.SetEnvironmentVariable("WINAMP_TITLE", "123. Artist - Song - Winamp");
				try {
					server.Form.ParseOutput("/np bob", FakeServer.Key);
					Assert.Equal("PRIVMSG bob :\u0001ACTION np: Artist - Song\u0001", server.Expect("PRIVMSG"));
				} finally {
					// Clears the variable so that later tests see Winamp as not running.
					Environment.SetEnvironmentVariable("WINAMP_TITLE", null);
				}
			}
		}
		
		[Fact]
		public void UpAndDownWalkTheHistoryAndTabCompletesANick() {
			using(MainForm form = Ui.Start(true)) {
				form.ParseInput(":irc.test 001 Me :Welcome", "server");
				form.ParseInput(":Me!me@host JOIN :#test", "server");
				form.ParseInput(":irc.test 353 Me = #test :@op plainly Me", "server");
				TextBox input = form.windowControl.GetInputTextBox("#test¦server");
				foreach(string line in new[] { "first", "second" }) {
					input.Text = line;
					form.SendButton.PerformClick();
				}
				string walked = "";
				foreach(Keys key in new[] { Keys.Up, Keys.Up, Keys.Up, Keys.Down, Keys.Down }) {
					form.InputChanged(input, new KeyEventArgs(key));
					walked += input.Text + ",";
				}
				// Up stops at the oldest line, and Down goes past the newest line to an empty box.
				Assert.Equal("second,first,first,second,,", walked);
				input.Text = "hi PLA there";
				// The cursor sits right after "PLA". Tab completes it to "plainly" from the member
				// list, regardless of case.
				input.SelectionStart = 6;
				form.InputChanged(input, new KeyEventArgs(Keys.Tab));
				Assert.Equal("hi plainly there", input.Text);
			}
		}
		
		[Fact]
		public void LoggingWritesChannelLinesWithoutCodesAndWithTheTime() {
			// A new folder for each run, so old logs cannot affect the line count.
			string folder = Path.Combine(Path.GetTempPath(), "irclogs" + Guid.NewGuid().ToString("N"));
			using(MainForm form = Ui.Start(true)) {
				form.Logging = true;
				form.LogFolder = folder;
				form.LogMakeFolder = true;
				form.LogUseTime = true;
				// "<%Y>" puts the year inside angle brackets in front of each line.
				form.LogTimeFormat = "<%Y>";
				form.ParseInput(":irc.test 001 Me :Welcome", "server");
				form.ParseInput(":Me!me@host JOIN :#test", "server");
				form.ParseInput(":bob!b@h PRIVMSG #test :\u0002bold\u0002 \u000304red", "server");
				form.ParseInput(":irc.test 372 Me :- motd", "server");
			}
			// The log is read only after the form is disposed. It sits under a folder named for
			// the server.
			string[] lines = File.ReadAllLines(Path.Combine(Path.Combine(folder, "server"), "#test.txt"));
			Directory.Delete(folder, true);
			Assert.Equal("<" + DateTime.Now.Year + "> <bob> bold red", lines[lines.Length - 1]);
			// The 372 MOTD line is not written to the channel's file.
			Assert.Equal(2, lines.Length);
		}
	}
}
