using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZensaLix.Properties;

namespace IRC {
	/// <summary>
	/// The main window. It holds the options, the shared tables and the parts (servers, windows,
	/// tools) and joins them: lines from a server go through ParseInput, typed lines through
	/// ParseOutput, and every line shown goes through Show.
	/// </summary>
	public class MainForm : Form, IMessageFilter {
		public Panel panel2;
		public ToolStripContainer toolStripContainer1;
		public ToolStrip toolStrip1;
		public Button SendButton;
		private MainMenu mainMenu1;
		
		public ServerControl serverControl;
		public WindowControl windowControl;
		public Tools tools;
		public RawLog rawLog = null;
		public Help helpForm = null;
		
		// Channel key -> ChannelControl, window key -> ArrayList of typed lines, window key ->
		// string[ConfMsgs] of shown lines, server key -> own nick on that server.
		public Hashtable Channels = new Hashtable();
		public Hashtable History = new Hashtable();
		public Hashtable Messages = new Hashtable();
		public Hashtable UserNicks = new Hashtable();
		public ArrayList Colors = new ArrayList();
		
		// Options, read from the settings at start.
		public bool UseTabs, ShowTopic, LogMakeFolder, LogUseTime, Logging, OpenLinksDefault;
		public int NickMaxLength, ConfMsgs, SleepTimer;
		public string LogFolder, LogTimeFormat, LinksBrowser, UserNick, RealName, DefaultQuitMsg, MsgFont;
		public bool InterFaceChange = false;
		
		public MainForm() {
			Settings s = Settings.Default;
			UseTabs = s.UseTabs;
			ShowTopic = s.ShowTopic;
			NickMaxLength = s.NickMaxLength;
			ConfMsgs = s.ConfMsgs;
			SleepTimer = s.SleepTimer;
			LogFolder = s.LogFolder;
			LogMakeFolder = s.LogMakeFolder;
			LogUseTime = s.LogUseTime;
			LogTimeFormat = s.LogTimeFormat;
			Logging = s.Logging;
			OpenLinksDefault = s.OpenLinksDefault;
			LinksBrowser = s.LinksBrowser;
			UserNick = s.UserNick;
			RealName = s.RealName;
			DefaultQuitMsg = s.DefaultQuitMsg;
			MsgFont = s.MsgFont;
			
			// 0-15 are the IRC colours; 16-30 the client's own: line kinds (16 replies, 17 plain, 18 own,
			// 19 actions, 20 notices and CTCP, 21 events), the message box (22), captions (23-26),
			// member lists (27-28) and the text boxes (29-30).
			int[] rgb = { 0xFFFFFF, 0x000000, 0x00007F, 0x009300, 0xFF0000, 0x7F0000, 0x9C009C, 0xFC7F00,
				0xFFFF00, 0x00FC00, 0x009393, 0x00FFFF, 0x0000FC, 0xFF00FF, 0x7F7F7F, 0xD2D2D2,
				0x7F7F7F, 0x000000, 0x00007F, 0x9C009C, 0x7F0000, 0x009300, 0xFFFFFF, 0x000000,
				0xC00000, 0x0000FC, 0x009300, 0xFFFFFF, 0x000000, 0xFFFFFF, 0x000000 };
			foreach(int c in rgb) {
				Colors.Add(Color.FromArgb(255, Color.FromArgb(c)));
			}
			
			InitializeComponent();
			serverControl = new ServerControl(this);
			windowControl = new WindowControl(this);
			tools = new Tools(this);
			
			if(!UseTabs) {
				IsMdiContainer = true;
				panel2.Visible = false;
			} else {
				toolStripContainer1.Visible = false;
			}
			windowControl.InitInterface();
			windowControl.AddWindow("server", "server", UseTabs);
			Application.AddMessageFilter(this);
		}
		
		/// <summary>
		/// Enter in any control of a window of its own clicks SendButton, that window's
		/// AcceptButton. Mono's forms first make their AcceptButton the active control, which fails
		/// for a button on another form, so the key is taken here before it gets that far.
		/// </summary>
		public bool PreFilterMessage(ref Message m) {
			Control control = Control.FromHandle(m.HWnd);
			if(m.Msg == 0x100 && (Keys) m.WParam.ToInt32() == Keys.Return && Control.ModifierKeys == Keys.None && control != null) {
				Form form = control.FindForm();
				if(form != null && form != this && form.AcceptButton == SendButton) {
					// Without a window manager Mono does not activate a window of its own when it
					// is clicked, so the window Enter was pressed in is selected first.
					windowControl.ChangeFocus(form, EventArgs.Empty);
					SendButton.PerformClick();
					return true;
				}
			}
			return false;
		}
		
		protected override void Dispose(bool disposing) {
			Application.RemoveMessageFilter(this);
			// The windows go with the main form: their close events must not close it again.
			InterFaceChange = true;
			base.Dispose(disposing);
		}
		
		private void InitializeComponent() {
			this.panel2 = new Panel();
			this.toolStripContainer1 = new ToolStripContainer();
			this.toolStrip1 = new ToolStrip();
			this.SendButton = new Button();
			this.mainMenu1 = new MainMenu();
			this.SuspendLayout();
			
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.CanOverflow = false;
			// Mono does not size a label hosted on a tool strip; give it room for its text and the
			// sunken border that marks the active window. A label made while the strip is shown
			// sits centred in its item at no size, and when it grows Mono moves the label but leaves
			// its window there, under the next button: it starts at its item's corner instead.
			this.toolStrip1.ItemAdded += new ToolStripItemEventHandler(delegate(object sender, ToolStripItemEventArgs e) {
				if(e.Item is ToolStripControlHost) {
					Control label = ((ToolStripControlHost) e.Item).Control;
					label.Location = e.Item.Bounds.Location;
					label.MinimumSize = label.PreferredSize + new Size(4, 4);
				}
			});
			this.toolStrip1.Stretch = true;
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Dock = DockStyle.Top;
			this.toolStripContainer1.Height = 27;
			
			this.panel2.Name = "panel2";
			this.panel2.Dock = DockStyle.Fill;
			
			// Enter in any input box clicks this button, the AcceptButton of every window.
			this.SendButton.Name = "SendButton";
			this.SendButton.Text = "Send";
			this.SendButton.Dock = DockStyle.Bottom;
			this.SendButton.Height = 23;
			this.SendButton.Click += new EventHandler(this.SendButton_Click);
			
			MenuItem commands = new MenuItem("Commands", new EventHandler(delegate(object sender, EventArgs e) { ShowHelp(false); }));
			MenuItem changes = new MenuItem("Changes", new EventHandler(delegate(object sender, EventArgs e) { ShowHelp(true); }));
			this.mainMenu1.MenuItems.Add(new MenuItem("Help", new MenuItem[] { commands, changes }));
			
			this.ClientSize = new Size(760, 520);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.toolStripContainer1);
			this.Controls.Add(this.SendButton);
			this.Menu = this.mainMenu1;
			this.AcceptButton = this.SendButton;
			this.Name = "MainForm";
			this.Text = Application.ProductName;
			this.ResumeLayout(false);
		}
		
		private void ShowHelp(bool _Changes) {
			if(helpForm != null) {
				helpForm.Close();
			}
			helpForm = new Help(this, _Changes);
			helpForm.Show();
		}
		
		public ChannelControl Channel(string _Name) {
			return (ChannelControl) Channels[_Name];
		}
		
		/// <summary>
		/// Adds one line to a window and redraws it. A key with no window shows in its server's
		/// window; a server with no window drops the line.
		/// </summary>
		public void Show(string _Nick, string _Message, string _Window, int _Color) {
			if(!Messages.ContainsKey(_Window)) {
				_Window = ServerOf(_Window);
				if(!Messages.ContainsKey(_Window)) {
					return;
				}
			}
			string line = (_Nick == null ? "" : "<" + _Nick + "> ") + _Message;
			string[] buffer = (string[]) Messages[_Window];
			// The oldest line drops out at the front. The colour rides in the line as a two-digit
			// colour code, which FixColors maps to the colour table: code n is Colors[n].
			Array.Copy(buffer, 1, buffer, 0, buffer.Length - 1);
			buffer[buffer.Length - 1] = "\x03" + (_Color == 0 ? 17 : _Color).ToString("00") + line;
			RefreshMessages(_Window);
			
			if(_Window != windowControl.GetSelectedWindow()) {
				Color caption = windowControl.GetWindowForeColor(_Window);
				if(_Message.IndexOf(OwnNick(ServerOf(_Window)), StringComparison.OrdinalIgnoreCase) > -1) {
					caption = (Color) Colors[25];
				} else if(_Color == 21) {
					if(caption == (Color) Colors[23]) {
						caption = (Color) Colors[26];
					}
				} else if(caption != (Color) Colors[25]) {
					caption = (Color) Colors[24];
				}
				windowControl.SetWindowForeColor(caption, _Window);
				windowControl.WindowRefresh();
			}
			
			if(Logging && _Window.IndexOf('¦') > -1) {
				string[] parts = _Window.Split('¦');
				tools.LogLine(tools.FixBold(tools.FixColors(line, true), true), parts[1], parts[0]);
			}
		}
		
		/// <summary>
		/// Rebuilds a window's text as RTF from its buffer in Messages and scrolls to the end.
		/// </summary>
		public void RefreshMessages(string _Window) {
			RichTextBox rtb = windowControl.GetRichTextBox(_Window);
			string[] buffer = (string[]) Messages[_Window];
			if(rtb == null || buffer == null) {
				return;
			}
			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 " + MsgFont + ";}}{\\colortbl ;");
			foreach(Color c in Colors) {
				rtf.Append("\\red" + c.R + "\\green" + c.G + "\\blue" + c.B + ";");
			}
			rtf.Append("}\\f0\\fs18 ");
			foreach(string line in buffer) {
				if(line != null) {
					rtf.Append(tools.FixColors(tools.FixBold(EscapeRtf(line), false), false) + "\\par ");
				}
			}
			rtf.Append("}");
			// Mono drops the formatting of text set before the box has a handle, as the boxes of
			// windows made by a layout change have not.
			if(!rtb.IsHandleCreated) {
				rtb.Handle.ToString();
			}
			rtb.Rtf = rtf.ToString();
			rtb.SelectionStart = rtb.TextLength;
			rtb.ScrollToCaret();
		}
		
		private static string EscapeRtf(string _Str) {
			StringBuilder sb = new StringBuilder();
			foreach(char c in _Str) {
				if(c == '\\' || c == '{' || c == '}') {
					sb.Append('\\').Append(c);
				} else if(c > 127) {
					sb.Append("\\u" + (short) c + "?");
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
		
		/* "#chan¦irc.example" -> "irc.example"; a server key stays as it is. */
		private static string ServerOf(string _Window) {
			string[] parts = _Window.Split('¦');
			return parts[parts.Length - 1];
		}
		
		/* Replies go to the selected window when it belongs to the server, else to the server's. */
		private string ReplyWindow(string _Server) {
			string selected = windowControl.GetSelectedWindow();
			return (selected != null && ServerOf(selected) == _Server) ? selected : _Server;
		}
		
		private string OwnNick(string _Server) {
			return UserNicks.ContainsKey(_Server) ? (string) UserNicks[_Server] : UserNick;
		}
		
		private bool IsMe(string _Nick, string _Server) {
			return string.Compare(_Nick, OwnNick(_Server), true) == 0;
		}
		
		private string VersionText() {
			return Application.ProductName + " " + Application.ProductVersion + " (" + Environment.OSVersion + ")";
		}
		
		/// <summary>
		/// One line from a server: ":prefix COMMAND params :trailing", the prefix nick!ident@host.
		/// </summary>
		public void ParseInput(string _Line, string _Server) {
			if(rawLog != null) {
				rawLog.AddLine(_Line, false);
			}
			string prefix = "", rest = _Line, trailing = null;
			if(rest.StartsWith(":")) {
				int space = rest.IndexOf(' ');
				if(space < 0) {
					return;
				}
				prefix = rest.Substring(1, space - 1);
				rest = rest.Substring(space + 1);
			}
			int colon = rest.IndexOf(" :");
			if(colon > -1) {
				trailing = rest.Substring(colon + 2);
				rest = rest.Substring(0, colon);
			}
			ArrayList list = new ArrayList(rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			if(list.Count == 0) {
				return;
			}
			string command = ((string) list[0]).ToUpper();
			list.RemoveAt(0);
			if(trailing != null) {
				list.Add(trailing);
			}
			string[] p = (string[]) list.ToArray(typeof(string));
			string text = p.Length > 0 ? p[p.Length - 1] : "";
			
			string nick = prefix, ident = "", host = "";
			int bang = prefix.IndexOf('!'), at = prefix.IndexOf('@');
			if(bang > -1 && at > bang) {
				nick = prefix.Substring(0, bang);
				ident = prefix.Substring(bang + 1, at - bang - 1);
				host = prefix.Substring(at + 1);
			}
			string key = p.Length > 0 ? p[0].ToLower() + "¦" + _Server : null;
			ChannelControl cc = key != null ? Channel(key) : null;
			// Numerics name the channel after the own nick.
			string numericKey = p.Length > 1 ? p[1].ToLower() + "¦" + _Server : "";
			ChannelControl numericChannel = Channel(numericKey);
			
			switch(command) {
				case "PING":
					serverControl.SendRaw("PONG :" + text, _Server);
					break;
				case "PONG":
					Show(null, "Ping reply from " + nick + (Lag(text) != "" ? " (" + Lag(text) + ")" : ""), ReplyWindow(_Server), 16);
					break;
				case "001":
					UserNicks[_Server] = p[0];
					if(!UseTabs) {
						windowControl.SetWindowText(_Server, "Server - " + p[0], false);
					}
					Show(null, text, _Server, 16);
					break;
				case "433":
					Show(null, "Nickname " + p[1] + " is already in use.", ReplyWindow(_Server), 16);
					break;
				case "JOIN":
					key = text.ToLower() + "¦" + _Server;
					if(IsMe(nick, _Server)) {
						if(!windowControl.CheckWindow(key)) {
							windowControl.AddWindow(text, _Server, UseTabs);
						}
						serverControl.SendRaw("MODE " + text, _Server);
						serverControl.SendRaw("WHO " + text, _Server);
						Show(null, "* Now talking in " + text, key, 21);
					} else if(Channel(key) != null) {
						Channel(key).AddUser(nick);
						ChannelControl.User user = (ChannelControl.User) Channel(key).Users[nick.ToLower()];
						user.Ident = ident;
						user.Host = host;
						Show(null, "* " + nick + " (" + ident + "@" + host + ") has joined " + text, key, 21);
					}
					break;
				case "PART":
					if(IsMe(nick, _Server)) {
						RemovePartedWindow(key);
					} else if(cc != null) {
						cc.RemoveUser(nick);
						Show(null, "* " + nick + " (" + ident + "@" + host + ") has left " + p[0] + (p.Length > 1 ? " (" + text + ")" : ""), key, 21);
					}
					break;
				case "KICK":
					if(IsMe(p[1], _Server)) {
						Show(null, "* You were kicked from " + p[0] + " by " + nick + " (" + text + ")", _Server, 21);
						RemovePartedWindow(key);
					} else if(cc != null) {
						cc.RemoveUser(p[1]);
						Show(null, "* " + p[1] + " was kicked by " + nick + " (" + text + ")", key, 21);
					}
					break;
				case "QUIT":
					foreach(ChannelControl channel in new ArrayList(Channels.Values)) {
						if(channel.Server == _Server && channel.RemoveUser(nick)) {
							Show(null, "* " + nick + " (" + ident + "@" + host + ") has quit (" + text + ")", channel.Name + "¦" + _Server, 21);
						}
					}
					if(windowControl.CheckWindow("!" + nick.ToLower() + "¦" + _Server)) {
						Show(null, "* " + nick + " has quit (" + text + ")", "!" + nick.ToLower() + "¦" + _Server, 21);
					}
					break;
				case "NICK":
					if(IsMe(nick, _Server)) {
						UserNicks[_Server] = text;
						if(!UseTabs) {
							windowControl.SetWindowText(_Server, "Server - " + text, false);
						}
						Show(null, "* You are now known as " + text, _Server, 21);
					}
					foreach(ChannelControl channel in new ArrayList(Channels.Values)) {
						if(channel.Server == _Server && channel.ChangeUserNick(nick, text)) {
							Show(null, "* " + nick + " is now known as " + text, channel.Name + "¦" + _Server, 21);
						}
					}
					break;
				case "MODE":
					if(cc != null) {
						ApplyModes(cc, p, 1);
						Show(null, "* " + nick + " sets mode: " + string.Join(" ", p, 1, p.Length - 1), key, 21);
					} else {
						Show(null, "* " + nick + " sets mode: " + string.Join(" ", p), _Server, 21);
					}
					break;
				case "TOPIC":
					if(cc != null) {
						cc.Topic = text;
						Show(null, "* " + nick + " changes topic to '" + text + "'", key, 21);
					}
					break;
				case "332":
					if(numericChannel != null) {
						numericChannel.Topic = text;
						Show(null, "* Topic is '" + text + "'", numericKey, 21);
					}
					break;
				case "333":
					if(numericChannel != null && p.Length > 3) {
						numericChannel.TopicSetBy = p[2];
						numericChannel.TopicSetAt = tools.UnixTimeToDate(Convert.ToDouble(p[3]));
						Show(null, "* Set by " + numericChannel.TopicSetBy + " on " + numericChannel.TopicSetAt, numericKey, 21);
					}
					break;
				case "353":
					ChannelControl names = Channel(p[2].ToLower() + "¦" + _Server);
					if(names != null && names.SyncChannel) {
						foreach(string name in text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
							names.AddUser(name);
						}
					} else {
						Show(null, "Names " + p[2] + ": " + text, ReplyWindow(_Server), 16);
					}
					break;
				case "366":
					if(numericChannel != null && numericChannel.SyncChannel) {
						numericChannel.SyncChannel = false;
					} else {
						Show(null, p[1] + " " + text, ReplyWindow(_Server), 16);
					}
					break;
				case "324":
					if(numericChannel != null) {
						numericChannel.IsModerated = numericChannel.IsInviteOnly = numericChannel.IsPrivate = numericChannel.IsSecret = numericChannel.OnlyOpsSetTopic = false;
						ApplyModes(numericChannel, p, 2);
						Show(null, "* Channel modes: " + string.Join(" ", p, 2, p.Length - 2), numericKey, 21);
					}
					break;
				case "352":
					// A WHO of a channel of ours fills in its members; any other WHO is shown.
					if(numericChannel != null && p.Length > 7 && numericChannel.Users.ContainsKey(p[5].ToLower())) {
						ChannelControl.User user = (ChannelControl.User) numericChannel.Users[p[5].ToLower()];
						user.Ident = p[2];
						user.Host = p[3];
						user.RealName = p[7].IndexOf(' ') > -1 ? p[7].Substring(p[7].IndexOf(' ') + 1) : p[7];
					} else {
						Show(null, string.Join(" ", p, 1, p.Length - 1), ReplyWindow(_Server), 16);
					}
					break;
				case "315":
					if(numericChannel == null) {
						Show(null, string.Join(" ", p, 1, p.Length - 1), ReplyWindow(_Server), 16);
					}
					break;
				case "367":
				case "368":
					Show(null, string.Join(" ", p, 1, p.Length - 1), numericChannel != null ? numericKey : ReplyWindow(_Server), 16);
					break;
				case "301": case "305": case "306": case "311": case "312": case "313": case "314":
				case "317": case "318": case "319": case "369": case "321": case "322": case "323":
					Show(null, string.Join(" ", p, 1, p.Length - 1), ReplyWindow(_Server), 16);
					break;
				case "PRIVMSG":
				case "NOTICE":
					// A CTCP request other than ACTION opens no private window.
					bool isCtcp = text.Length > 1 && text[0] == '\x01';
					string window = bang > -1 ? ReplyWindow(_Server) : _Server;
					if(p[0].StartsWith("#")) {
						window = key;
					} else if(command == "PRIVMSG" && (!isCtcp || text.StartsWith("\u0001ACTION"))) {
						window = PrivateWindow(nick, ident, host, _Server);
					}
					if(isCtcp) {
						Ctcp(command, text.Trim('\x01'), nick, window, _Server);
					} else if(command == "NOTICE") {
						Show(null, "-" + nick + "- " + text, window, 20);
					} else {
						Show(nick, text, window, 0);
					}
					break;
				case "INVITE":
					Show(null, "* " + nick + " invites you to " + text, ReplyWindow(_Server), 21);
					break;
				default:
					// ERROR, the MOTD, other numerics and anything else go to the server window;
					// a numeric's first parameter is the own nick.
					int first = (command.Length == 3 && char.IsDigit(command[0]) && p.Length > 1) ? 1 : 0;
					Show(null, string.Join(" ", p, first, p.Length - first), _Server, 16);
					break;
			}
		}
		
		/// <summary>
		/// The server took the channel away already, so CloseWindow must not send a PART; with
		/// focus events off meanwhile, the server window is selected afterwards.
		/// </summary>
		private void RemovePartedWindow(string _Key) {
			InterFaceChange = true;
			windowControl.RemoveWindow(_Key);
			InterFaceChange = false;
			windowControl.SetSelectedWindow(ServerOf(_Key));
		}
		
		/* "N seconds" since _Stamp, a time from DateToUnixTime; empty when it is none. */
		private string Lag(string _Stamp) {
			int sent;
			return int.TryParse(_Stamp.Trim(), out sent) ? (tools.DateToUnixTime() - sent) + " seconds" : "";
		}
		
		/* CTCP requests are answered by NOTICE; replies come as NOTICE and are shown. */
		private void Ctcp(string _Command, string _Ctcp, string _Nick, string _Window, string _Server) {
			int space = _Ctcp.IndexOf(' ');
			string word = (space > -1 ? _Ctcp.Substring(0, space) : _Ctcp).ToUpper();
			string arg = space > -1 ? _Ctcp.Substring(space + 1) : "";
			
			if(_Command == "NOTICE") {
				Show(null, "[" + _Nick + " " + word + " reply]: " + (word == "PING" ? Lag(arg) : arg), _Window, 20);
				return;
			}
			switch(word) {
				case "ACTION":
					Show(null, "* " + _Nick + " " + arg, _Window, 19);
					return;
				case "VERSION":
					serverControl.SendRaw("NOTICE " + _Nick + " :\x01VERSION " + VersionText() + "\x01", _Server);
					break;
				case "PING":
					serverControl.SendRaw("NOTICE " + _Nick + " :\x01PING " + arg + "\x01", _Server);
					break;
				case "TIME":
					serverControl.SendRaw("NOTICE " + _Nick + " :\x01TIME " + DateTime.Now.ToString() + "\x01", _Server);
					break;
			}
			Show(null, "[" + _Nick + " " + word + "]", ReplyWindow(_Server), 20);
		}
		
		/* The private window "!nick¦server", opened with the user's ident@host when missing. */
		private string PrivateWindow(string _Nick, string _Ident, string _Host, string _Server) {
			string key = "!" + _Nick.ToLower() + "¦" + _Server;
			if(!windowControl.CheckWindow(key)) {
				windowControl.AddWindow("!" + _Nick, _Server, UseTabs);
				if(!UseTabs && !ShowTopic) {
					windowControl.SetWindowText(key, _Nick + " - " + _Ident + "@" + _Host, false);
				} else if(windowControl.GetTopicTextBox(key) != null) {
					windowControl.GetTopicTextBox(key).Text = _Ident + "@" + _Host;
				}
			}
			return key;
		}
		
		/// <summary>
		/// Applies "+o-v nick nick" from _Modes[_Start] on: o/h/v change a member's rank in the
		/// list, m/i/p/s/t the channel flags; b, k, l (when set), e and I take an argument.
		/// </summary>
		private void ApplyModes(ChannelControl _Channel, string[] _Modes, int _Start) {
			if(_Modes.Length <= _Start) {
				return;
			}
			string key = _Channel.Name + "¦" + _Channel.Server;
			int arg = _Start + 1;
			bool plus = true;
			foreach(char mode in _Modes[_Start]) {
				switch(mode) {
					case '+': plus = true; break;
					case '-': plus = false; break;
					case 'm': _Channel.IsModerated = plus; break;
					case 'i': _Channel.IsInviteOnly = plus; break;
					case 'p': _Channel.IsPrivate = plus; break;
					case 's': _Channel.IsSecret = plus; break;
					case 't': _Channel.OnlyOpsSetTopic = plus; break;
					case 'b': case 'k': case 'e': case 'I': arg++; break;
					case 'l': if(plus) arg++; break;
					case 'o': case 'h': case 'v':
						if(arg < _Modes.Length && _Channel.Users.ContainsKey(_Modes[arg].ToLower())) {
							ChannelControl.User user = (ChannelControl.User) _Channel.Users[_Modes[arg].ToLower()];
							ListBox list = windowControl.GetListBox(key);
							if(list != null) {
								list.Items.Remove(user.ChannelNick);
							}
							if(mode == 'o') {
								user.isOperator = plus;
							} else if(mode == 'h') {
								user.isHalfOperator = plus;
							} else {
								user.hasVoice = plus;
							}
							if(list != null) {
								list.Items.Add(user.ChannelNick);
							}
						}
						arg++;
						break;
				}
			}
			windowControl.RefreshChannelMenu(key);
		}
		
		[DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		
		/// <summary>
		/// One typed line or menu command for a window: text goes to the window's channel or nick,
		/// "/command args" runs in the window's server.
		/// </summary>
		public void ParseOutput(string _Text, string _Window) {
			string server = ServerOf(_Window);
			string name = _Window.Split('¦')[0];
			// The channel or nick the window talks to; null in a server window.
			string target = _Window.IndexOf('¦') < 0 ? null : (name.StartsWith("!") ? name.Substring(1) : name);
			string channel = name.StartsWith("#") ? name : null;
			
			if(!_Text.StartsWith("/")) {
				Say(_Text, target, server, _Window);
				return;
			}
			string[] w = _Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string command = w[0].ToLower();
			string arg1 = w.Length > 1 ? w[1] : null;
			// A command's channel argument is optional: the current channel stands in for it.
			int next = (arg1 != null && arg1.StartsWith("#")) ? 2 : 1;
			string chan = next == 2 ? arg1 : channel;
			string user = w.Length > next ? w[next] : null;
			
			switch(command) {
				case "/j":
				case "/join":
					if(arg1 == null) {
						Usage("/join [chan]", _Window);
					} else {
						Send("JOIN " + (arg1.StartsWith("#") ? arg1 : "#" + arg1), server, _Window);
					}
					break;
				case "/part":
					if(chan == null) {
						Usage("/part [chan] [msg]", _Window);
					} else {
						Send("PART " + chan + (After(_Text, next) != "" ? " :" + After(_Text, next) : ""), server, _Window);
					}
					break;
				case "/close":
					// In window mode disposing the form runs CloseWindow, which parts or disconnects.
					if(!UseTabs) {
						windowControl.RemoveWindow(_Window);
						break;
					}
					if(channel != null) {
						serverControl.SendRaw("PART " + channel + " :Closing window", server);
					} else if(target == null) {
						if(serverControl.IsConnected(server)) {
							serverControl.Disconnect(server, DefaultQuitMsg);
						}
						if(windowControl.GetWindowCount() <= 1) {
							Close();
							break;
						}
					}
					windowControl.RemoveWindow(_Window);
					break;
				case "/connect":
					Connect(w, server);
					break;
				case "/disconnect":
					string host = arg1 != null ? arg1.ToLower() : server;
					if(!serverControl.IsConnected(host)) {
						Show(null, "Not connected to a server.", _Window, 16);
					} else {
						serverControl.Disconnect(host, DefaultQuitMsg);
					}
					break;
				case "/quit":
					serverControl.DisconnectAll(After(_Text, 1) != "" ? After(_Text, 1) : DefaultQuitMsg);
					Close();
					break;
				case "/me":
				case "/action":
					if(After(_Text, 1) == "") {
						Usage(command + " [msg]", _Window);
					} else {
						Action(After(_Text, 1), target, server, _Window);
					}
					break;
				case "/nick":
					if(arg1 == null) {
						Usage("/nick [newnick]", _Window);
					} else {
						Send("NICK " + arg1, server, _Window);
					}
					break;
				case "/version":
					if(arg1 == null) {
						Show(null, VersionText(), _Window, 16);
					} else {
						SendCtcp(arg1, "VERSION", server, _Window);
					}
					break;
				case "/time":
					if(arg1 == null) {
						Send("TIME", server, _Window);
					} else {
						SendCtcp(arg1, "TIME", server, _Window);
					}
					break;
				case "/ping":
					if(arg1 == null) {
						Send("PING " + tools.DateToUnixTime(), server, _Window);
					} else {
						SendCtcp(arg1, "PING " + tools.DateToUnixTime(), server, _Window);
					}
					break;
				case "/topic":
					if(chan == null) {
						Usage("/topic [chan] [newtopic]", _Window);
					} else {
						Send("TOPIC " + chan + (After(_Text, next) != "" ? " :" + After(_Text, next) : ""), server, _Window);
					}
					break;
				case "/kick":
					if(chan == null || user == null) {
						Usage("/kick [chan] [user] [msg]", _Window);
					} else {
						Send("KICK " + chan + " " + user + " :" + After(_Text, next + 1), server, _Window);
					}
					break;
				case "/np":
					IntPtr winamp = FindWindow("Winamp v1.x", null);
					if(winamp == IntPtr.Zero) {
						Show(null, "Winamp is not running.", _Window, 16);
						break;
					}
					StringBuilder title = new StringBuilder(512);
					GetWindowText(winamp, title, title.Capacity);
					string song = System.Text.RegularExpressions.Regex.Replace(title.ToString(), @"^\d+\. ", "");
					if(song.IndexOf(" - Winamp") > -1) {
						song = song.Substring(0, song.IndexOf(" - Winamp"));
					}
					Action("np: " + song, arg1 != null ? arg1 : target, server, _Window);
					break;
				case "/raw":
					if(After(_Text, 1) == "") {
						Usage("/raw [rawcode]", _Window);
					} else {
						Send(After(_Text, 1), server, _Window);
					}
					break;
				case "/ctcp":
					if(w.Length < 3) {
						Usage("/ctcp [user] [command] [args]", _Window);
					} else {
						SendCtcp(arg1, w[2].ToUpper() + (After(_Text, 3) != "" ? " " + After(_Text, 3) : ""), server, _Window);
					}
					break;
				case "/who":
				case "/names":
					string whom = command == "/who" && arg1 != null ? arg1 : chan;
					if(whom == null) {
						Usage(command + " [chan]", _Window);
					} else {
						Send(command.Substring(1).ToUpper() + " " + whom, server, _Window);
					}
					break;
				case "/whois":
				case "/whowas":
					if(arg1 == null) {
						Usage(command + " [user]", _Window);
					} else {
						Send(command.Substring(1).ToUpper() + " " + arg1, server, _Window);
					}
					break;
				case "/oper":
					if(w.Length < 3) {
						Usage("/oper [user] [pass]", _Window);
					} else {
						Send("OPER " + arg1 + " " + w[2], server, _Window);
					}
					break;
				case "/list":
					Send("LIST", server, _Window);
					break;
				case "/back":
					Send("AWAY", server, _Window);
					break;
				case "/rawlog":
					if(rawLog == null) {
						rawLog = new RawLog(this);
						rawLog.Show();
					} else {
						rawLog.Activate();
					}
					break;
				case "/config":
					new Config(this).Show();
					break;
				case "/mode":
					if(chan == null) {
						if(arg1 == null) {
							Usage("/mode [chan] [user] [modes]", _Window);
						} else {
							Send("MODE " + After(_Text, 1), server, _Window);
						}
					} else if(w.Length > next + 1) {
						Send("MODE " + chan + " " + w[next + 1] + " " + user, server, _Window);
					} else {
						Send("MODE " + chan + (user != null ? " " + user : ""), server, _Window);
					}
					break;
				case "/op": case "/deop": case "/hop": case "/dehop": case "/voice": case "/devoice":
					if(chan == null || user == null) {
						Usage(command + " [user]", _Window);
					} else {
						string letter = command.EndsWith("voice") ? "v" : (command.EndsWith("hop") ? "h" : "o");
						Send("MODE " + chan + " " + (command.StartsWith("/de") ? "-" : "+") + letter + " " + user, server, _Window);
					}
					break;
				case "/window":
					int number;
					if(arg1 == null) {
						Usage("/window [server] [chan] or [int]", _Window);
					} else if(int.TryParse(arg1, out number)) {
						windowControl.SetSelectedWindow(number);
					} else if(arg1.StartsWith("#")) {
						windowControl.SetSelectedWindow(arg1.ToLower() + "¦" + server);
					} else {
						windowControl.SetSelectedWindow(w.Length > 2 ? w[2].ToLower() + "¦" + arg1.ToLower() : arg1.ToLower());
					}
					break;
				case "/ban":
				case "/kickban":
				case "/unban":
					if(channel == null || arg1 == null) {
						Usage(command + " [user/host]", _Window);
						break;
					}
					string mask = arg1;
					if(command != "/unban" && arg1.IndexOf('!') < 0 && arg1.IndexOf('@') < 0) {
						ChannelControl.User banned = (ChannelControl.User) Channel(_Window).Users[arg1.ToLower()];
						mask = (banned != null && banned.Host != "") ? "*!*@" + banned.Host : arg1 + "!*@*";
					}
					if(Send("MODE " + channel + (command == "/unban" ? " -b " : " +b ") + mask, server, _Window) && command == "/kickban" && mask != arg1) {
						Send("KICK " + channel + " " + arg1 + " :" + After(_Text, 2), server, _Window);
					}
					break;
				case "/banlist":
					if(channel == null) {
						Usage("/banlist", _Window);
					} else {
						Send("MODE " + channel + " +b", server, _Window);
					}
					break;
				case "/fuckem":
				case "/fuckup":
					if(channel == null) {
						Usage(command, _Window);
						break;
					}
					foreach(ChannelControl.User member in new ArrayList(Channel(_Window).Users.Values)) {
						if(IsMe(member.Nick, server)) {
							continue;
						}
						if(command == "/fuckem") {
							Send("KICK " + channel + " " + member.Nick + " :", server, _Window);
						} else {
							string modes = (member.isOperator ? "o" : "") + (member.isHalfOperator ? "h" : "") + (member.hasVoice ? "v" : "");
							string nicks = "";
							foreach(char mode in modes) {
								nicks += " " + member.Nick;
							}
							if(modes != "") {
								Send("MODE " + channel + " -" + modes + nicks, server, _Window);
							}
						}
					}
					break;
				case "/clear":
					Messages[_Window] = new string[ConfMsgs];
					RefreshMessages(_Window);
					break;
				case "/msg":
				case "/notice":
					if(w.Length < 3) {
						Usage(command + " [user] [msg]", _Window);
					} else if(Send((command == "/msg" ? "PRIVMSG " : "NOTICE ") + arg1 + " :" + After(_Text, 2), server, _Window)) {
						Show(null, (command == "/msg" ? "-> *" + arg1 + "* " : "-> -" + arg1 + "- ") + After(_Text, 2), _Window, command == "/msg" ? 18 : 20);
					}
					break;
				case "/i":
				case "/invite":
					string to = w.Length > 2 ? w[2] : channel;
					if(arg1 == null || to == null) {
						Usage("/invite [user] [chan]", _Window);
					} else {
						Send("INVITE " + arg1 + " " + to, server, _Window);
					}
					break;
				case "/away":
					if(arg1 == null) {
						Usage("/away [msg]", _Window);
					} else {
						Send("AWAY :" + After(_Text, 1), server, _Window);
					}
					break;
				case "/kill":
					if(arg1 == null) {
						Usage("/kill [user] [msg]", _Window);
					} else {
						Send("KILL " + arg1 + " :" + After(_Text, 2), server, _Window);
					}
					break;
				case "/say":
					if(After(_Text, next) == "") {
						Usage("/say [chan] [msg]", _Window);
					} else {
						Say(After(_Text, next), next == 2 ? arg1 : target, server, _Window);
					}
					break;
				case "/ame":
				case "/anick":
					if(arg1 == null) {
						Usage(command == "/ame" ? "/ame [msg]" : "/anick [newnick]", _Window);
						break;
					}
					bool sent = false;
					if(command == "/ame") {
						foreach(ChannelControl each in new ArrayList(Channels.Values)) {
							if(serverControl.IsConnected(each.Server)) {
								Action(After(_Text, 1), each.Name, each.Server, each.Name + "¦" + each.Server);
								sent = true;
							}
						}
					} else {
						foreach(string each in new ArrayList(serverControl.Sockets.Keys)) {
							serverControl.SendRaw("NICK " + arg1, each);
							sent = true;
						}
					}
					if(!sent) {
						Show(null, "Not connected to a server.", _Window, 16);
					}
					break;
				case "/slap":
					if(arg1 == null) {
						Usage("/slap [user]", _Window);
					} else {
						Action("slaps " + arg1 + " around a bit with a large trout", target, server, _Window);
					}
					break;
				case "/osinfo":
					Say("OS: " + Environment.OSVersion + ", runtime " + Environment.Version, target, server, _Window);
					break;
				case "/meminfo":
					Say("Memory: working set " + (System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / 1024) + " KB, managed heap " + (GC.GetTotalMemory(false) / 1024) + " KB", target, server, _Window);
					break;
				default:
					Show(null, "Unknown command: " + command, _Window, 16);
					break;
			}
		}
		
		/// <summary>
		/// "/connect [-new] host[:port]": without -new the current server window is used,
		/// disconnected first, and replaced by one keyed by the host when the host differs.
		/// </summary>
		private void Connect(string[] _Words, string _Server) {
			bool isNew = _Words.Length > 1 && _Words[1].ToLower() == "-new";
			if(_Words.Length < (isNew ? 3 : 2)) {
				Usage("/connect [-new] server[:port]", _Server);
				return;
			}
			string[] address = _Words[isNew ? 2 : 1].Split(':');
			int port = 6667;
			if(address.Length > 1 && !int.TryParse(address[1], out port)) {
				Usage("/connect [-new] server[:port]", _Server);
				return;
			}
			string key = address[0].ToLower();
			if(!isNew && serverControl.IsConnected(_Server)) {
				serverControl.Disconnect(_Server, DefaultQuitMsg);
			}
			if(isNew || key != _Server) {
				if(windowControl.CheckWindow(key) || serverControl.IsConnected(key)) {
					key += tools.GetRand();
				}
				// The new window comes first, so the old one is never the last to close.
				windowControl.AddWindow(key, key, UseTabs);
				if(!isNew) {
					windowControl.RemoveWindow(_Server);
					windowControl.SetSelectedWindow(key);
				}
			}
			serverControl.Connect(address[0], port, key);
		}
		
		/* Sends a line to a connected server; otherwise says it is not connected. */
		private bool Send(string _Line, string _Server, string _Window) {
			if(!serverControl.IsConnected(_Server)) {
				Show(null, "Not connected to a server.", _Window, 16);
				return false;
			}
			serverControl.SendRaw(_Line, _Server);
			return true;
		}
		
		private void Usage(string _Usage, string _Window) {
			Show(null, "Usage: " + _Usage, _Window, 16);
		}
		
		/* The text after the first _Words words. */
		private static string After(string _Text, int _Words) {
			string[] parts = _Text.Trim().Split(new char[] { ' ' }, _Words + 1);
			return parts.Length > _Words ? parts[_Words].Trim() : "";
		}
		
		/* Where a line to _Target shows: its own window when open, else the current one. */
		private string TargetWindow(string _Target, string _Server, string _Window) {
			string key = (_Target.StartsWith("#") ? _Target : "!" + _Target).ToLower() + "¦" + _Server;
			return windowControl.CheckWindow(key) ? key : _Window;
		}
		
		private void Say(string _Text, string _Target, string _Server, string _Window) {
			if(_Target == null) {
				Show(null, "You are not in a channel.", _Window, 16);
			} else if(Send("PRIVMSG " + _Target + " :" + _Text, _Server, _Window)) {
				Show(OwnNick(_Server), _Text, TargetWindow(_Target, _Server, _Window), 18);
			}
		}
		
		private void Action(string _Text, string _Target, string _Server, string _Window) {
			if(_Target == null) {
				Show(null, "You are not in a channel.", _Window, 16);
			} else if(Send("PRIVMSG " + _Target + " :\u0001ACTION " + _Text + "\x01", _Server, _Window)) {
				Show(null, "* " + OwnNick(_Server) + " " + _Text, TargetWindow(_Target, _Server, _Window), 19);
			}
		}
		
		private void SendCtcp(string _Nick, string _Ctcp, string _Server, string _Window) {
			if(Send("PRIVMSG " + _Nick + " :\x01" + _Ctcp + "\x01", _Server, _Window)) {
				Show(null, "-> [" + _Nick + "] " + _Ctcp, _Window, 20);
			}
		}
		
		/// <summary>
		/// KeyDown of every input box: Up and Down walk the selected window's History, Tab
		/// completes the word before the caret with a member's nick.
		/// </summary>
		public void InputChanged(object Sender, KeyEventArgs e) {
			TextBox input = (TextBox) Sender;
			string window = windowControl.GetSelectedWindow();
			if(window == null) {
				return;
			}
			if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
				ArrayList history = (ArrayList) History[window];
				if(history == null || history.Count == 0) {
					return;
				}
				// The box's Tag holds its place in the history; past the newest line is an empty box.
				int pos = (input.Tag == null ? history.Count : (int) input.Tag) + (e.KeyCode == Keys.Up ? -1 : 1);
				pos = Math.Max(0, Math.Min(history.Count, pos));
				input.Tag = pos;
				input.Text = pos < history.Count ? (string) history[pos] : "";
				input.SelectionStart = input.Text.Length;
				e.Handled = true;
			} else if(e.KeyCode == Keys.Tab && Channel(window) != null) {
				int caret = input.SelectionStart;
				int start = input.Text.Substring(0, caret).LastIndexOf(' ') + 1;
				string word = input.Text.Substring(start, caret - start);
				foreach(ChannelControl.User member in Channel(window).Users.Values) {
					if(word != "" && member.Nick.StartsWith(word, StringComparison.OrdinalIgnoreCase)) {
						input.Text = input.Text.Substring(0, start) + member.Nick + input.Text.Substring(caret);
						input.SelectionStart = start + member.Nick.Length;
						break;
					}
				}
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Enter in any window: an edited topic is sent as TOPIC, else the input line goes to
		/// History and ParseOutput.
		/// </summary>
		private void SendButton_Click(object Sender, EventArgs e) {
			string window = windowControl.GetSelectedWindow();
			if(window == null) {
				return;
			}
			TextBox topic = windowControl.GetTopicTextBox(window);
			if(topic != null && topic.Modified && window.StartsWith("#")) {
				topic.Modified = false;
				serverControl.SendRaw("TOPIC " + window.Split('¦')[0] + " :" + topic.Text, ServerOf(window));
				return;
			}
			TextBox input = windowControl.GetInputTextBox(window);
			if(input == null || input.Text.Trim() == "") {
				return;
			}
			string line = input.Text;
			input.Clear();
			input.Tag = null;
			// Mono moves the focus to the button that Enter clicked; it belongs in the box.
			input.Focus();
			if(History.ContainsKey(window)) {
				((ArrayList) History[window]).Add(line);
			}
			ParseOutput(line, window);
		}
	}
}
