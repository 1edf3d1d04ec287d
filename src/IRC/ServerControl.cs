/*
 * Runs IRC server connections, each keyed by a server window name. Connect starts a background
 * thread that resolves the host, opens a TCP socket and sends the login lines. That thread then
 * reads server lines and hands each one to the main form's ParseInput on the UI thread. Each
 * connection's socket and writer are kept under the window name in two synchronized tables.
 * SendRaw writes through those entries and IsConnected checks them. Disconnect and DisconnectAll
 * send QUIT and remove the socket entry, and the read loop ends once that entry is gone or a read
 * fails.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Media;

namespace IRC {
	public class ServerControl {
		/// <summary>
		/// Window name to Socket. An entry exists from just before the connect attempt until
		/// teardown, so it also covers the connecting phase.
		/// </summary>
		public Hashtable Sockets;
		/// <summary>
		/// Window name to the connection's line writer. An entry is added only after the TCP
		/// connect has succeeded.
		/// </summary>
		private Hashtable StreamWriters;
		private MainForm mainForm;
		
		public ServerControl(MainForm _mainForm) {
			this.mainForm = _mainForm;
			// The network threads and the UI thread both add and remove entries.
			this.Sockets = Hashtable.Synchronized(new Hashtable());
			this.StreamWriters = Hashtable.Synchronized(new Hashtable());
		}
		
		/// <summary>
		/// Returns at once, because all network work happens on the new thread. _Window is both the
		/// table key and the window that receives status messages.
		/// </summary>
		public void Connect(string _Host, int _Port, string _Window) {
			// Create new thread as to not lock up the gui
			Thread tListen = new Thread(new ThreadStart(delegate () {
				IPAddress ipAddress = null;
				IPEndPoint xIPEnd;
				Socket xSocket;
				NetworkStream xStream;
				StreamReader Reader;
				StreamWriter Writer;
				string InputLine = null, _Nick, _RealName;
				bool DoConnect = true, Connected = true;
				// Get nick/realname

				
				_Nick = mainForm.UserNick;
				// Nick and real name are read once, when the thread starts; they are what the
				// login lines below send.
				_RealName = mainForm.RealName;
				
				/// Resolve the _Host..
				
				mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Looking up " + _Host + "...", _Window, 0); });
				// A blank or whitespace-only host skips lookup and connection entirely, and
				// control falls through to the final "Disconnected..." message.
				if(_Host.Trim() == "") {
						DoConnect = false;
						mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Unknown host...", _Window, 0); });
				} else {
					try {
						// The first IPv4 address is used, else the first address of any kind.
						IPAddress[] addresses = Dns.GetHostEntry(_Host).AddressList;
						ipAddress = Array.Find(addresses, delegate (IPAddress address) { return address.AddressFamily == AddressFamily.InterNetwork; }) ?? addresses[0];
					}
					catch(SocketException) {
						DoConnect = false;
						mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Unknown host...", _Window, 0); });
					}
				}
				
				/// Connect
				if(DoConnect) {
					xIPEnd = new IPEndPoint(ipAddress, _Port);
					// The socket's address family follows the chosen address, so an IPv6 fallback
					// gets an IPv6 socket.
					xSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					
					// The socket is registered before connecting, so IsConnected already reports
					// true during the attempt.
					this.Sockets.Add(_Window, xSocket);
					
					mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Connecting to " + _Host + " (" + ipAddress.ToString() + ") port " + _Port + "..", _Window, 0); });
					
					
					
					try { 
						xSocket.Connect(xIPEnd);
					}
					catch(SocketException) {
						Connected = false;
						// A failed attempt no longer counts as connected.
						this.Sockets.Remove(_Window);
						xSocket.Close();
						mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Connection failed.", _Window, 0); });
					}
					
					if(Connected) {
						mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Connected. Now logging in...", _Window, 0); });
						
						xStream = new NetworkStream(xSocket);
						// Incoming text is decoded with the system default encoding, while
						// outgoing text is written as UTF-8, so the two directions can use
						// different encodings.
						Reader = new StreamReader(xStream, Encoding.Default);
						// No byte order mark: where the default encoding is UTF-8 (Mono) it would spoil the first line.
						Writer = new StreamWriter(xStream, new UTF8Encoding(false));
						// With AutoFlush on, each WriteLine is sent at once; SendRaw never flushes
						// on its own.
						Writer.AutoFlush = true;
						
						// SendRaw needs both table entries, so it does nothing for this window
						// until this line runs.
						StreamWriters.Add(_Window, Writer);
						
						// The registration lines go out right after connecting, before any server
						// input is read.
						Writer.WriteLine("USER " + _Nick + " 2 3 :" + _RealName);
						Writer.WriteLine("NICK " + _Nick);
						
						// The loop ends when the window key is removed, the socket reports
						// disconnected, or a read returns null or fails. ReadLine blocks, so a
						// removed key is only noticed after the next line arrives or the socket is
						// closed.
						while(this.Sockets.ContainsKey(_Window) && xSocket.Connected == true) { 
							if(!this.Sockets.ContainsKey(_Window) || xSocket.Connected == false) {
								break;
							}
							try {
								InputLine = Reader.ReadLine();
							}
							catch {
								// A read error counts as the end of the connection.
								InputLine = null;
							}
							// ReadLine gives null once the server has closed the connection.
							if(InputLine == null) {
								break;
							}
							
							// Blank lines are skipped. Invoke waits until ParseInput finishes on
							// the UI thread, so lines are parsed one at a time and in order.
							if(InputLine != null && InputLine.Length > 0 && InputLine.Trim() != "") {
								if(mainForm != null) {
									mainForm.Invoke((MethodInvoker) delegate { mainForm.ParseInput(InputLine, _Window); });
								}
								InputLine = "";
							}
							Thread.Sleep(this.mainForm.SleepTimer);
						}
						
						// Teardown errors are ignored, for example when Disconnect already closed
						// the socket, so the table cleanup below still runs.
						try {
							xStream.Close();
							xStream = null;
							Reader.Close();
							Reader = null;
							Writer.Close();
							Writer = null;
							xSocket.Shutdown(SocketShutdown.Both);
							xSocket.Close();
							xSocket = null;
						}
						catch {
							
						}
						
						// Disconnect may already have removed these entries, hence the checks
						// before removing.
						if(StreamWriters.ContainsKey(_Window)) {
							StreamWriters.Remove(_Window);
						}
						
						if(Sockets.ContainsKey(_Window)) {
							Sockets.Remove(_Window);
						}
					}
				}
				// Every path ends here, including a blank host, a failed lookup and a failed
				// connect.
				if(mainForm != null)
					mainForm.Invoke((MethodInvoker) delegate { mainForm.Show(null, "Disconnected...", _Window, 0); });
				ipAddress = null;
				xIPEnd = null;
				xSocket = null;
				xStream = null;
				Reader = null;
				InputLine = null;
				_Nick = null;
				_RealName = null; 
			}));
			
			// A background thread does not keep the process alive when the application exits.
			tListen.IsBackground = true;
			tListen.Start();
			tListen = null;
		}
		
		
		/// <summary>
		/// Treats every window whose name starts with neither "#" nor "!" as a server window. For
		/// each one it sends QUIT, removes the socket entry and shuts the socket down if it is
		/// still connected. Writer entries are left for each read thread to remove.
		/// </summary>
		public void DisconnectAll(string _Message) {
			Socket xSocket = null;
			
			for(int i = 0; i < this.mainForm.windowControl.GetWindowCount(); i++) {
				if(this.mainForm.windowControl != null && this.mainForm.windowControl.GetWindowFromInt(i) != null) {
					if(!this.mainForm.windowControl.GetWindowFromInt(i).StartsWith("#") && !this.mainForm.windowControl.GetWindowFromInt(i).StartsWith("!")) {
						// QUIT must be sent before the socket entry is removed, because SendRaw
						// requires that entry.
						SendRaw("QUIT :" + _Message, this.mainForm.windowControl.GetWindowFromInt(i));
						xSocket = (Socket) Sockets[this.mainForm.windowControl.GetWindowFromInt(i)];
						Sockets.Remove(this.mainForm.windowControl.GetWindowFromInt(i));
						
						if(xSocket != null) {
							if(xSocket.Connected) {
								xSocket.Shutdown(SocketShutdown.Both);
								xSocket.Close();
								xSocket = null;
							}
						}
					}
				}
			}
			xSocket = null;
		}
		
		/// <summary>
		/// Sends QUIT first, for the same reason as in DisconnectAll. It then drops both table
		/// entries and closes every window tied to _Server.
		/// </summary>
		public void Disconnect(string _Server, string _Message) {
			SendRaw("QUIT :" + _Message, _Server);
			
			Socket xSocket = null;
			
			if(Sockets.ContainsKey(_Server)) {
				xSocket = (Socket) Sockets[_Server];
				Sockets.Remove(_Server);
				if(xSocket != null) {
					if(xSocket.Connected) {
						xSocket.Shutdown(SocketShutdown.Both);
						xSocket.Close();
						xSocket = null;
					}
				}
				xSocket = null;
			}
			
			if(StreamWriters.ContainsKey(_Server)) {
				StreamWriters.Remove(_Server);
			}
			
			string[] _Parts;
			string _Remove_ = null;
			int xCount = this.mainForm.windowControl.GetWindowCount();
			
			for(int i = 0; i < xCount; i++) {
				if(this.mainForm.windowControl.GetWindowFromInt(i) != null) {
					// Window names have the form "name¦server", and the server part is compared
					// case-insensitively. Example: "#chat¦irc.net" matches _Server "IRC.net".
					_Parts = this.mainForm.windowControl.GetWindowFromInt(i).Split('¦');
					if(_Parts.Length > 1) {
						if(_Parts[1].ToLower() == _Server.ToLower()) {
							// Matches are gathered into one '£'-separated string and removed in a
							// second pass, after the scan over window indexes has finished.
							_Remove_ += _Parts[0] + "¦" + _Parts[1] + "£";
						}
					}
				}
			}
			xCount = 0;
			_Parts = null;
			
			if(_Remove_ != null) {
				if(_Remove_.EndsWith("£")) {
					// Dropping the trailing '£' keeps Split from producing an empty last item.
					// Example: "#a¦s£#b¦s£" becomes ["#a¦s", "#b¦s"].
					_Remove_ = _Remove_.Substring(0, _Remove_.Length - 1);
				}
				_Parts = _Remove_.Split('£');
				for(int i = 0; i < _Parts.Length; i++) {
					if(_Parts[i].Trim() != null && _Parts[i].Trim() != "") {
						this.mainForm.windowControl.RemoveWindow(_Parts[i]);
					}
				}
			}
			
			_Remove_ = null;
			_Parts = null;
		}
		
		/// <summary>
		/// Only checks the socket table, so a connection still being attempted counts as connected.
		/// </summary>
		public bool IsConnected(string _Server) {
			if(Sockets.ContainsKey(_Server)) {
				return true;
			}
			return false;	
		}
		
		/// <summary>
		/// Silently does nothing unless both entries exist and the socket is connected. Each line
		/// it sends is also shown in the raw log window, when that window is open.
		/// </summary>
		public void SendRaw(string _Message, string _Server) {
			if(Sockets.ContainsKey(_Server) && StreamWriters.ContainsKey(_Server)) {
				Socket xSocket = (Socket) Sockets[_Server];
				if(xSocket.Connected) {
					StreamWriter sw = (StreamWriter) StreamWriters[_Server];
					sw.WriteLine(_Message);
					if(this.mainForm.rawLog != null) {
						this.mainForm.rawLog.Invoke((MethodInvoker) delegate { this.mainForm.rawLog.AddLine(_Message, true); });
					}
					sw = null;
				}
				xSocket = null;
			}
		}
	}
}
