using System;
using System.Windows.Forms;
using IRC;

namespace ZensaLix {
	static class Program {
		/// <summary>
		/// The start: one main form on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
