/*
 * Holds text and file helpers for the IRC client. It turns IRC bold (\x02) and color (\x03) codes
 * into rich-text control words, or strips them. It appends optionally timestamped lines to log
 * files named by server and channel, using the main form's log settings, which are read on every
 * call. It also makes random bracketed numbers and converts Unix times.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace IRC {
	public class Tools {
		private MainForm mainForm;
		// One generator for every cookie: two made in the same clock tick would share a seed.
		private static Random xRand = new Random();
		
		public Tools(MainForm _mainForm) {
			this.mainForm = _mainForm;
		}
		
		
		/* Random cookies */
		public string GetRand() {
			// Random.Next gives a non-negative int, so the result looks like "[12345]".
			int Number = xRand.Next();
			return "[" + Number.ToString() + "]";
		}
		
		/* Fix all bold chars */
		public string FixBold(string _Str, bool _Strip) {
			// Each \x02 alternately opens "\b " and closes "\b0 ". Example: "a\x02b\x02c" gives
			// "a\b b\b0 c", or "abc" when _Strip is set. A string with no \x02 is returned
			// unchanged.
			bool Closed = false;
			string Res = null;
			string[] _Parts = _Str.Split('\x2');
			
			if(_Parts.Length > 1) {
				Res += _Parts[0];
				for(int i = 1; i < _Parts.Length; i++) {
					
					if(!_Strip) {
						if(!Closed) {
							Res += "\\b " + _Parts[i];
							Closed = true;
						}
						else {
							Res += "\\b0 " + _Parts[i];
							Closed = false;
						}
					}
					else {
						Res += _Parts[i];
					}
				}
				
				// An odd number of codes leaves bold open, so it is closed here. Example: "x\x02y"
				// gives "x\b y\b0 ".
				if(Closed) {
					Res += "\\b0 ";
				}
			}
			else {
				Res = _Str;
			}
			
			_Parts = null;
			return Res; 
		}
		
		/* Fix all Colors */
		public string FixColors(string _Str, bool _Strip) {
			// Each \x03 may be followed by a one- or two-digit foreground and an optional
			// ",background", and each number is emitted plus one. Example: "\x034,1hi" gives
			// "\cf5\highlight2 hi\highlight0 ". A \x03 with no digits emits no color word, and its
			// following text passes through unchanged.
			string[] _Parts = _Str.Split('\x3');
			string[] _ColorInfo;
			string _ColorInfo_;
			string Res = null;
			Match xMatch;
			bool HighLight = false;
			
			if(_Parts.Length > 1) {
				Res += _Parts[0];
				for(int i = 1; i < _Parts.Length; i++) {
					// The alternation tries "digits,digits" first, so "4,1" is not cut to "4". For
					// "12,abc" only "12" matches, and ",abc" stays in the text.
					xMatch = new Regex(@"^(\d{1,2}\,\d{1,2}|\d{1,2})").Match(_Parts[i]);
					if(xMatch.Success && xMatch.Captures.Count > 0) {
						_ColorInfo_ = xMatch.Captures[0].ToString();
						
						if(_ColorInfo_.IndexOf(",") > -1) {
							if(!_Strip) {
								_ColorInfo = _ColorInfo_.Split(',');
								// Any earlier background is reset before a new pair is applied.
								if(HighLight) {
									Res += "\\highlight0 ";	
								}

								Res += "\\cf" + (Convert.ToInt32(_ColorInfo[0]) + 1) + "\\highlight" + (Convert.ToInt32(_ColorInfo[1]) + 1) + " " + _Parts[i].Substring(_ColorInfo_.Length,_Parts[i].Length - _ColorInfo_.Length); 
								HighLight = true;
							}
							else {
								Res += _Parts[i].Substring(_ColorInfo_.Length, _Parts[i].Length - _ColorInfo_.Length);
							}
						}
						else {
							if(!_Strip) {
								Res += "\\cf" + (Convert.ToInt32(_ColorInfo_) + 1) + " " + _Parts[i].Substring(_ColorInfo_.Length,_Parts[i].Length - _ColorInfo_.Length);
							}
							else {
								Res += _Parts[i].Substring(_ColorInfo_.Length, _Parts[i].Length - _ColorInfo_.Length);
							}
						}
					}
					else {
						Res += _Parts[i];
					}
				}

				if(HighLight) {
					Res += "\\highlight0 ";
					HighLight = false;
				}
			}
			else {
				Res = _Str;
			}
			_Parts = null;
			_ColorInfo = null;
			xMatch = null;
			_ColorInfo_ = null;
			
			return Res;
		}
		
		/* Write debug stuff to file */
		public void Debug(string _Str) {
			// Writes only when the file already exists; the file is never created here.
			if(File.Exists(@"c:\debug.txt")) {
				using(StreamWriter sw = File.AppendText(@"c:\debug.txt")) {
					sw.WriteLine(DateTime.Now + " " + _Str);
				}
			}
		}
		
		public void LogLine(string _Str, string _Server, string _Channel) {
			string _Server_;
			// Text from the last "[" onward is cut off the server name. Example: "irc.net[12345]"
			// gives "irc.net".
			int pos = _Server.LastIndexOf("[");
			
			if(pos > -1) {
				_Server_ = _Server.Substring(0, pos).ToLower();
			} else {
				_Server_ = _Server.ToLower();
			}
			string _Logfile = "";
			
			// Invalid file-name characters become '_', so a channel such as "#a/b" becomes a
			// single name part.
			_Server_ = ToFileNamePart(_Server_);
			_Channel = ToFileNamePart(_Channel);
			
			string _fld = "";
			bool _Permission = true;
			
			// With LogMakeFolder the path is LogFolder\irc.net\#chan.txt. Without it the path is
			// LogFolder\irc.net - #chan.txt (with "/" where the system separates folders so).
			if(mainForm.LogMakeFolder) {
				_fld = mainForm.LogFolder + Path.DirectorySeparatorChar + _Server_;
				_Logfile = _fld + Path.DirectorySeparatorChar + _Channel + ".txt";
			} else {
				_fld = mainForm.LogFolder;
				_Logfile = _fld + Path.DirectorySeparatorChar + _Server_ + " - " + _Channel + ".txt";
			}

			// If the folder cannot be created, the line is silently not written.
			DirectoryInfo di = new DirectoryInfo(_fld);
			if(!di.Exists) {
				try {
					di.Create();
				}
				catch {
					_Permission = false;	
				}
			}
			di = null;
			
			if(_Permission) {
				if(_Str != null && _Str != "") {
					if(mainForm.LogUseTime) {
						string _TimeStr = mainForm.LogTimeFormat;
						// Every field comes from the same moment.
						DateTime _Now = DateTime.Now;
						string _Year = _Now.Year.ToString();
						string _Month = _Now.Month.ToString();
						string _Day = _Now.Day.ToString();
						string _Hour = _Now.Hour.ToString();
						string _Minute = _Now.Minute.ToString();
						string _Second = _Now.Second.ToString();
						
						// Each time field is padded to two digits, while the year is not. Example:
						// the format "[%h:%m]" at 9:05 gives "[09:05]". Replace is case-sensitive,
						// so "%M" (month) and "%m" (minute) stay distinct.
						if(_Hour.Length == 1) {
							_Hour = "0" + _Hour;
						}
						if(_Minute.Length == 1) {
							_Minute = "0" + _Minute;
						}
						if(_Second.Length == 1) {
							_Second = "0" + _Second;
						}
						if(_Day.Length == 1) {
							_Day = "0" + _Day;
						}
						if(_Month.Length == 1) {
							_Month = "0" + _Month;
						}
						
						_TimeStr = _TimeStr.Replace("%Y",_Year);
						_TimeStr = _TimeStr.Replace("%M",_Month);
						_TimeStr = _TimeStr.Replace("%D",_Day);
						_TimeStr = _TimeStr.Replace("%h",_Hour);
						_TimeStr = _TimeStr.Replace("%m",_Minute);
						_TimeStr = _TimeStr.Replace("%s",_Second);
						
						_Str = _TimeStr + " " + _Str;
						_TimeStr = null;
						_Year = null;
						_Month = null;
						_Day = null;
						_Hour = null;
						_Minute = null;
						_Second = null;
					}
					
					// Write errors are swallowed and the line is lost; the file is closed either way.
					try {
						using(StreamWriter sw = File.AppendText(_Logfile)) {
							sw.WriteLine(_Str);
						}
					}
					catch {
					}
				}
			}
			
			pos = -1;
			_Server_ = null;
			_Logfile = null;
			_fld = null;
		}
		
		/* Turn a server or channel name into a single file or folder name */
		private static string ToFileNamePart(string _Name) {
			// Null is returned as is. A name made only of dots and spaces, such as "..", has its
			// dots turned into '_', so it gives "__".
			if(_Name == null) {
				return _Name;
			}
			foreach(char c in Path.GetInvalidFileNameChars()) {
				_Name = _Name.Replace(c, '_');
			}
			if(_Name.Length > 0 && _Name.Trim('.', ' ').Length == 0) {
				_Name = _Name.Replace('.', '_');
			}
			return _Name;
		}
		
		/// <summary>
		/// Counts seconds from 1970-01-01 without any time-zone conversion and formats the result
		/// in the current culture. Example: 86400 gives 2 January 1970, 00:00.
		/// </summary>
		public string UnixTimeToDate(double _Time) {
			System.DateTime  dtm = new System.DateTime(1970,1,1,0,0,0, 0);
			dtm = dtm.AddSeconds( _Time );
			return dtm.ToShortDateString() + " " + dtm.ToShortTimeString();
		}		
		
		public int DateToUnixTime() {
			// Uses UTC, and the cast to int drops the fractional seconds.
			TimeSpan ts = DateTime.UtcNow - new DateTime(1970,1,1,0,0,0,0);
			int sec = (int)ts.TotalSeconds;
			return sec;
		}
	}
}
