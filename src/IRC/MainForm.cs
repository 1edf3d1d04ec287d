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
	public class MainForm : Form {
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
			
			// 0-15 are the IRC colours; 16-30 the client's own, see DESIGN of Show.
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
			this.toolStrip1.Dock = DockStyle.Fill;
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
		
		public void Show(string _Nick, string _Message, string _Window, int _Color) {
		}
		
		public void ParseInput(string _Line, string _Server) {
		}
		
		public void ParseOutput(string _Text, string _Window) {
		}
		
		public void InputChanged(object Sender, KeyEventArgs e) {
		}
		
		private void SendButton_Click(object Sender, EventArgs e) {
		}
	}
}
