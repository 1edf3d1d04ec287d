using System;
using System.Windows.Forms;

namespace IRC {
	/// <summary>
	/// Shows every line sent to and received from the servers.
	/// </summary>
	public class RawLog : Form {
		private TextBox textBox1;
		private MainForm mainForm;
		
		public RawLog(MainForm _mainForm) {
			this.mainForm = _mainForm;
			this.textBox1 = new TextBox();
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = ScrollBars.Both;
			this.textBox1.WordWrap = false;
			this.textBox1.Dock = DockStyle.Fill;
			this.Controls.Add(this.textBox1);
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.Name = "RawLog";
			this.Text = "Raw Log";
			// As with Help, the main form's reference goes with the handle.
			this.HandleDestroyed += new EventHandler(this.RawLog_HandleDestroyed);
		}
		
		public void AddLine(string _Line, bool _Sent) {
			this.textBox1.AppendText((_Sent ? "-> " : "<- ") + _Line + Environment.NewLine);
		}
		
		private void RawLog_HandleDestroyed(object Sender, EventArgs e) {
			this.mainForm.rawLog = null;
		}
	}
}
