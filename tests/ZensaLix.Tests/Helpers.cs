using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IRC;
using ZensaLix.Properties;

namespace ZensaLix.Tests {
	/* Starts the main form as the program does and runs its message loop while a test waits. */
	static class Ui {
		public static MainForm Start(bool useTabs) {
			Settings.Default.UseTabs = useTabs;
			MainForm form = new MainForm();
			form.Show();
			return form;
		}
		
		public static void Until(Func<bool> done) {
			DateTime end = DateTime.Now.AddSeconds(10);
			while(!done()) {
				if(DateTime.Now > end) {
					throw new TimeoutException();
				}
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}
		
		/* The lines a window shows, without their colour codes. */
		public static string Text(MainForm form, string window) {
			string[] lines = (string[]) form.Messages[window];
			return lines == null ? "" : string.Join("\n", lines.Where(l => l != null).Select(l => l.Substring(3)));
		}
	}
	
	/* An IRC server on 127.0.0.1 that the test drives line by line. */
	sealed class FakeServer : IDisposable {
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly BlockingCollection<string> received = new BlockingCollection<string>();
		private TcpClient client;
		private StreamWriter writer;
		public MainForm Form;
		public const string Key = "127.0.0.1";
		
		/* A main form connected and registered as "Me". */
		public FakeServer(bool useTabs = true) {
			listener.Start();
			Form = Ui.Start(useTabs);
			Form.UserNick = "Me";
			Form.ParseOutput("/connect 127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port, "server");
			Task<TcpClient> accept = listener.AcceptTcpClientAsync();
			Ui.Until(() => accept.IsCompleted);
			client = accept.Result;
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
			StreamReader reader = new StreamReader(client.GetStream());
			new Thread(() => {
				string line;
				try {
					while((line = reader.ReadLine()) != null) {
						received.Add(line);
					}
				} catch(IOException) {
				}
			}) { IsBackground = true }.Start();
			Send(":irc.test 001 Me :Welcome Me");
			Ui.Until(() => Form.UserNicks.ContainsKey(Key));
		}
		
		public void Send(string line) {
			writer.WriteLine(line);
		}
		
		/* The next line from the client that starts with _Start; the ones before it are passed. */
		public string Expect(string start) {
			string line = null;
			Ui.Until(() => received.TryTake(out line) && line.StartsWith(start));
			return line;
		}
		
		/* The server closes the connection. */
		public void Hangup() {
			client.Close();
		}
		
		/* Disconnects and waits for the client's reading thread to end before the form goes. */
		public void Dispose() {
			if(Form.serverControl.IsConnected(Key)) {
				Form.serverControl.Disconnect(Key, "bye");
				Ui.Until(() => Ui.Text(Form, Key).EndsWith("Disconnected..."));
			}
			client.Close();
			listener.Stop();
			Form.Dispose();
		}
	}
}
