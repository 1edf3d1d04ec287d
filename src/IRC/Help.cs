/*
 * Shows a help window whose web browser control fills the form. Depending on a constructor flag,
 * the browser loads a remote changes text file or renders a built-in HTML list of slash commands.
 * When the window's handle is destroyed, the window clears the main form's reference to it.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;

namespace IRC {
	public class Help : Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.WebBrowser webBrowser1;
		private MainForm mainForm;
		
		/// <summary>
		/// Disposes the designer container only when called from Dispose() and only if one was
		/// created, then lets the base Form release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	
		/// <summary>
		/// Builds the layout in two levels: a panel docked to fill the form, and the browser docked
		/// to fill the panel. Layout stays suspended while sizes and docking are set, so the form
		/// is laid out once at the end.
		/// </summary>
		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			
			
			//// WebBrowser
			this.panel1.Controls.Add(webBrowser1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(556, 469);
			this.panel1.TabIndex = 0;
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(556, 469);
			this.webBrowser1.TabIndex = 0;

			
			/// FORM
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(556, 469);
			this.Controls.Add(this.panel1);
			this.Name = "Help";
			this.Text = "Help";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// showchanges picks the content: true navigates to the remote changes file, and false
		/// renders the inline command list through DocumentText. The main form is stored before the
		/// handler is hooked, so the handler can always reach it.
		/// </summary>
		public Help(MainForm _mainForm, bool showchanges) {
			this.mainForm = _mainForm;
			InitializeComponent();
			this.HandleDestroyed += new System.EventHandler(this.HelpForm_HandleDestroyed);
			
			if(showchanges) {
				webBrowser1.Url = new System.Uri("http://updates.example/client/CHANGED.txt");
			} else {
				webBrowser1.DocumentText = "<font face=\"Verdana\" size=\"3\"><b>Commands</b></font><br><br><font color=\"0000ff\" face=\"Verdana\" size=\"2\">/j [chan]<br>/join [chan]<br>/part [chan] [msg]<br>/close current window<br>/connect [-new] server<br>/disconnect [server] or current server<br>/quit<br>/me [msg]<br>/action [msg]<br>/nick [newnick]<br>/version [user] or own version<br>/time [user]<br>/ping [user]<br>/topic [chan] [newtopic] or gets/sets topic in current chan<br>/kick [chan] [user] [msg] or kicks user in current chan<br>/np [user] or shows now playing in chan<br>/raw [rawcode]<br>/ctcp<br>/who [chan] or show current chan<br>/names [chan] or show current chan<br>/whois [user]<br>/rawlog<br>/config<br>/mode [chan] [user] [modes]<br>/op [user]<br>/deop [user]<br>/hop [user]<br>/dehop [user]<br>/voice [user]<br>/devoice [user]<br>/window [server] [chan] or [int]<br>/ban [user/host] [msg]<br>/kickban [user/host]<br>/unban [host]<br>/banlist<br>/fuckem<br>/fuckup<br>/oper [user] [pass]<br>/clear<br>/msg [user] [msg]<br>/i [user] [chan]<br>/invite [user] [chan]<br>/away [msg]<br>/back<br>/kill [user] [msg]<br>/say [chan] [msg] or current chan<br>/notice [user/chan] [msg]<br>/list<br>/ame [msg]<br>/anick [newnick]<br>/slap [user]<br>/osinfo<br>/meminfo<br></font>";
			}
		}
		
		/// <summary>
		/// Drops the main form's pointer to this window once its handle is gone, so that reference
		/// no longer points at a destroyed form.
		/// </summary>
		private void HelpForm_HandleDestroyed(object Sender, System.EventArgs e) {
			this.mainForm.helpForm = null;
		}
	}
}
