/*
 * Builds the options dialog as a two-column table of label and control pairs, each seeded from the
 * main form's current fields. OK copies the edited values back into the main form, stores them in
 * the application settings and saves them. It then compares the layout and topic boxes with the
 * main form's still-unchanged flags to pick a layout or topic switch, and redraws every window.
 * Cancel closes without changing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Properties;

namespace IRC {
	/// <summary>
	/// The options window. OK applies the options to the main form, saves them and switches the
	/// layout or the topic display when those changed.
	/// </summary>
	public class Config : Form {
		/// <summary>
		/// Read once in the constructor to fill the controls, and written back only in
		/// OkButton_Click.
		/// </summary>
		private MainForm mainForm;
		private TableLayoutPanel table;
		public TextBox UserNick, RealName, DefaultQuitMsg, LogFolder, LogTimeFormat, LinksBrowser, MsgFont;
		public CheckBox UseTabs, ShowTopic, Logging, LogMakeFolder, LogUseTime, OpenLinksDefault;
		public NumericUpDown ConfMsgs, NickMaxLength;
		public Button OkButton;
		
		public Config(MainForm _mainForm) {
			this.mainForm = _mainForm;
			this.table = new TableLayoutPanel();
			this.table.Dock = DockStyle.Fill;
			// Each Add* call adds a label and then its control, so every option fills one row; OK
			// and Cancel share the last row.
			this.table.ColumnCount = 2;
			this.table.Padding = new Padding(6);
			
			UserNick = AddText("Nick", mainForm.UserNick);
			RealName = AddText("Real name", mainForm.RealName);
			DefaultQuitMsg = AddText("Quit message", mainForm.DefaultQuitMsg);
			UseTabs = AddCheck("Tabs (else windows)", mainForm.UseTabs);
			ShowTopic = AddCheck("Show the topic in a box", mainForm.ShowTopic);
			Logging = AddCheck("Log channels and private windows", mainForm.Logging);
			LogFolder = AddText("Log folder", mainForm.LogFolder);
			LogMakeFolder = AddCheck("A log folder per server", mainForm.LogMakeFolder);
			LogUseTime = AddCheck("Time on each logged line", mainForm.LogUseTime);
			LogTimeFormat = AddText("Time format (%Y %M %D %h %m %s)", mainForm.LogTimeFormat);
			OpenLinksDefault = AddCheck("Open links in the default browser", mainForm.OpenLinksDefault);
			LinksBrowser = AddText("Else this browser", mainForm.LinksBrowser);
			ConfMsgs = AddNumber("Lines kept per window", mainForm.ConfMsgs, 1, 10000);
			NickMaxLength = AddNumber("Caption length", mainForm.NickMaxLength, 1, 50);
			MsgFont = AddText("Message font", mainForm.MsgFont);
			
			this.OkButton = new Button();
			this.OkButton.Text = "OK";
			this.OkButton.Click += new EventHandler(this.OkButton_Click);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			// Also set as CancelButton below, so Escape closes the dialog the same way, leaving
			// the main form and the settings untouched.
			cancel.Click += new EventHandler(delegate(object sender, EventArgs e) { Close(); });
			this.table.Controls.Add(this.OkButton);
			this.table.Controls.Add(cancel);
			
			this.Controls.Add(this.table);
			// The main form's key filter only takes Enter in forms whose AcceptButton is its
			// SendButton, so Enter here reaches OkButton.
			this.AcceptButton = this.OkButton;
			this.CancelButton = cancel;
			this.ClientSize = new Size(460, 470);
			this.Name = "Config";
			this.Text = "Options";
		}
		
		private void AddLabel(string _Text) {
			Label label = new Label();
			label.Text = _Text;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			this.table.Controls.Add(label);
		}
		
		private TextBox AddText(string _Label, string _Value) {
			AddLabel(_Label);
			TextBox box = new TextBox();
			box.Text = _Value;
			box.Width = 200;
			this.table.Controls.Add(box);
			return box;
		}
		
		private CheckBox AddCheck(string _Label, bool _Value) {
			AddLabel(_Label);
			CheckBox box = new CheckBox();
			box.Checked = _Value;
			this.table.Controls.Add(box);
			return box;
		}
		
		private NumericUpDown AddNumber(string _Label, int _Value, int _Min, int _Max) {
			AddLabel(_Label);
			NumericUpDown box = new NumericUpDown();
			box.Minimum = _Min;
			box.Maximum = _Max;
			// NumericUpDown throws when Value falls outside Minimum..Maximum, so the stored value
			// is clamped first: a saved 0 lines shows as 1, and a caption length of 60 shows as
			// 50.
			box.Value = Math.Max(_Min, Math.Min(_Max, _Value));
			this.table.Controls.Add(box);
			return box;
		}
		
		private void OkButton_Click(object Sender, EventArgs e) {
			mainForm.UserNick = UserNick.Text;
			mainForm.RealName = RealName.Text;
			mainForm.DefaultQuitMsg = DefaultQuitMsg.Text;
			mainForm.Logging = Logging.Checked;
			mainForm.LogFolder = LogFolder.Text;
			mainForm.LogMakeFolder = LogMakeFolder.Checked;
			mainForm.LogUseTime = LogUseTime.Checked;
			mainForm.LogTimeFormat = LogTimeFormat.Text;
			mainForm.OpenLinksDefault = OpenLinksDefault.Checked;
			mainForm.LinksBrowser = LinksBrowser.Text;
			mainForm.ConfMsgs = (int) ConfMsgs.Value;
			mainForm.NickMaxLength = (int) NickMaxLength.Value;
			mainForm.MsgFont = MsgFont.Text;
			
			Settings s = Settings.Default;
			s.UserNick = mainForm.UserNick;
			s.RealName = mainForm.RealName;
			s.DefaultQuitMsg = mainForm.DefaultQuitMsg;
			// UseTabs and ShowTopic are saved straight from the boxes, because the main form's
			// flags must keep their old values until the switch below has compared against them.
			s.UseTabs = UseTabs.Checked;
			s.ShowTopic = ShowTopic.Checked;
			s.Logging = mainForm.Logging;
			s.LogFolder = mainForm.LogFolder;
			s.LogMakeFolder = mainForm.LogMakeFolder;
			s.LogUseTime = mainForm.LogUseTime;
			s.LogTimeFormat = mainForm.LogTimeFormat;
			s.OpenLinksDefault = mainForm.OpenLinksDefault;
			s.LinksBrowser = mainForm.LinksBrowser;
			s.ConfMsgs = mainForm.ConfMsgs;
			s.NickMaxLength = mainForm.NickMaxLength;
			s.MsgFont = mainForm.MsgFont;
			s.Save();
			
			// ChangeInterface reads the layout flag as the target when going to tabs and as the
			// source when going to windows, and the topic flag of the layout it leaves.
			bool topicChanged = ShowTopic.Checked != mainForm.ShowTopic;
			// Only when the layout actually changes does this branch or the next run; an unchanged
			// layout falls to the last branch.
			if(UseTabs.Checked && !mainForm.UseTabs) {
				mainForm.UseTabs = true;
				mainForm.windowControl.ChangeInterface(true);
				mainForm.toolStripContainer1.Visible = false;
				mainForm.ShowTopic = ShowTopic.Checked;
			} else if(!UseTabs.Checked && mainForm.UseTabs) {
				mainForm.ShowTopic = ShowTopic.Checked;
				mainForm.windowControl.ChangeInterface(false);
				mainForm.UseTabs = false;
				// Set just above, this flag is false only when the topic box was unchecked.
				if(!mainForm.ShowTopic) {
					mainForm.windowControl.ConvertTopic(false);
				}
			} else {
				mainForm.ShowTopic = ShowTopic.Checked;
				// ConvertTopic runs only in the window layout and only when the box differs from
				// the old flag; in the tab layout only the flag is stored.
				if(!mainForm.UseTabs && topicChanged) {
					mainForm.windowControl.ConvertTopic(mainForm.ShowTopic);
				}
			}
			// Redraws every window that has a buffer, so the new message font takes effect at
			// once.
			foreach(string window in new System.Collections.ArrayList(mainForm.Messages.Keys)) {
				mainForm.RefreshMessages(window);
			}
			Close();
		}
	}
}
