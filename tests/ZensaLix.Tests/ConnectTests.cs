/*
 * Checks connecting through FakeServer, how incoming lines are parsed, how typed commands fail,
 * and how many lines a window keeps. Server lines go in through ParseInput and typed text through
 * ParseOutput. Ui.Text gives each window's stored lines joined by "\n".
 */
using System.Net;
using System.Net.Sockets;
using IRC;
using Xunit;

namespace ZensaLix.Tests {
	public class ConnectTests {
		[Fact]
		public void ConnectRegistersAnswersPingAndShowsTheWelcome() {
			using(FakeServer server = new FakeServer()) {
				// The FakeServer constructor has already connected and sent 001, so the nick is
				// stored under the server's address key.
				Assert.Equal("Me", server.Form.UserNicks[FakeServer.Key]);
				Assert.Equal(FakeServer.Key, server.Form.windowControl.GetWindowFromInt(0));
				Assert.Contains("Welcome Me", Ui.Text(server.Form, FakeServer.Key));
				server.Send("PING :irc.test");
				// Expect passes over any earlier lines from the client until one starts with PONG.
				Assert.Equal("PONG :irc.test", server.Expect("PONG"));
				server.Form.ParseOutput("/raw WHO x", FakeServer.Key);
				Assert.Equal("WHO x", server.Expect("WHO"));
				server.Hangup();
				// The client sees the closed socket on its own, so the test pumps messages until
				// the last line shows it.
				Ui.Until(() => Ui.Text(server.Form, FakeServer.Key).EndsWith("Disconnected..."));
				Assert.False(server.Form.serverControl.IsConnected(FakeServer.Key));
				// Nothing listens on a port that a stopped listener had.
				TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
				closed.Start();
				closed.Stop();
				// A stopped listener's port refuses the connection, so "Connection failed." comes
				// before "Disconnected...".
				server.Form.ParseOutput("/connect 127.0.0.1:" + ((IPEndPoint) closed.LocalEndpoint).Port, FakeServer.Key);
				Ui.Until(() => Ui.Text(server.Form, FakeServer.Key).EndsWith("Connection failed.\nDisconnected..."));
				Assert.False(server.Form.serverControl.IsConnected(FakeServer.Key));
			}
		}
		
		[Fact]
		public void ParseInputSplitsPrefixCommandParamsAndTrailing() {
			using(MainForm form = Ui.Start(true)) {
				form.ParseInput(":irc.test 001 Me :Welcome to IRC, Me", "server");
				form.ParseInput("ERROR :Closing Link: me (Quit: x)", "server");
				form.ParseInput(":irc.test 421 Me FOO :Unknown command", "server");
				// 004 has no trailing part, so the parameters after the nick are shown joined by
				// spaces.
				form.ParseInput(":irc.test 004 Me irc.test v1 iw", "server");
				Assert.Equal("Me", form.UserNicks["server"]);
				// 001 stores its first parameter as the nick, and the prefix and nick are left out
				// of every shown line.
				Assert.Equal("Welcome to IRC, Me\nClosing Link: me (Quit: x)\nFOO Unknown command\nirc.test v1 iw", Ui.Text(form, "server"));
			}
		}
		
		[Fact]
		public void CommandsShowUsageUnknownAndNotConnected() {
			using(MainForm form = Ui.Start(true)) {
				form.ParseOutput("/connect", "server");
				form.ParseOutput("/FOO bar", "server");
				form.ParseOutput("/nick Other", "server");
				form.ParseOutput("hello", "server");
				// The unknown command is echoed in lower case. Plain text typed in the server
				// window has no channel to go to.
				Assert.Equal("Usage: /connect [-new] server[:port]\nUnknown command: /foo\nNot connected to a server.\nYou are not in a channel.", Ui.Text(form, "server"));
			}
		}
		
		[Fact]
		public void ShowKeepsTheNewestConfMsgsLinesAndDrawsTheirCodes() {
			using(MainForm form = Ui.Start(true)) {
				form.ConfMsgs = 3;
				form.ParseOutput("/clear", "server");
				for(int i = 1; i <= 5; i++) {
					form.Show(i == 5 ? "bob" : null, "line " + i + (i == 5 ? " \u0002bold\u0002 \u000304red" : ""), "server", 0);
				}
				Assert.Equal("line 3\nline 4\n<bob> line 5 \u0002bold\u0002 \u000304red", Ui.Text(form, "server"));
				string shown = form.windowControl.GetRichTextBox("server").Text;
				Assert.DoesNotContain("line 2", shown);
				// The stored line keeps its bold and colour codes, but the text box shows the text
				// without them.
				Assert.Contains("<bob> line 5 bold red", shown);
			}
		}
	}
}
