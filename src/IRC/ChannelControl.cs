/*
 * Keeps the state of one IRC channel on one server (its names, topic, mode flags and a table of
 * members) and mirrors membership changes into that channel's user list box on the main form.
 * AddUser, RemoveUser and ChangeUserNick each update the Hashtable first or alongside the ListBox,
 * which they look up by the key lowercased channel name, "¦" and server name; when no list box is
 * found only the table changes. The nested User class splits a prefixed name such as "@bob" into a
 * nick plus a rank flag, and ChannelNick rebuilds the prefixed text that the list box holds.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Media;

namespace IRC
{
	public class ChannelControl
	{
		private MainForm mainForm;
		private bool _SyncChannel = true;
		private string _Name;
		private string _NiceName;
		private string _Server;
		private string _Topic;
		private string _TopicSetBy;
		private string _TopicSetAt;
		/// <summary>
		/// Keys are lowercased nicks without any rank prefix; values are User objects.
		/// </summary>
		private Hashtable _UserList = new Hashtable();
		private bool _IsModerated;
		private bool _IsInviteOnly;
		private bool _IsPrivate;
		private bool _IsSecret;
		private bool _OnlyOpsSetTopic;
		/// <summary>
		/// The Topic setter invokes this without a null check, so a handler must be attached before
		/// Topic is assigned.
		/// </summary>
		public EventHandler TopicChanged;
		public ChannelControl(MainForm _MainForm, string _ChannelName, string _ServerName, string _NiceChannelName)
		{
			this.mainForm = _MainForm;
			this._Name = _ChannelName;
			this._Server = _ServerName;
			this._NiceName = _NiceChannelName;
		}
		public bool SyncChannel
		{
			get
			{
				return this._SyncChannel;
			}
			set
			{
				this._SyncChannel = value;
			}
		}
		public string Name
		{
			get
			{
				return this._Name;
			}
		}
		public string Server
		{
			get
			{
				return this._Server;
			}
		}
		public string NiceName
		{
			get
			{
				return this._NiceName;
			}
		}
		public string Topic
		{
			get
			{
				return this._Topic;
			}
			set
			{
				this._Topic = value;
				this.TopicChanged(this, new System.EventArgs());
			}
		}
		public string TopicSetBy
		{
			get
			{
				return this._TopicSetBy;
			}
			set
			{
				this._TopicSetBy = value;
			}
		}
		public string TopicSetAt
		{
			get
			{
				return this._TopicSetAt;
			}
			set
			{
				this._TopicSetAt = value;
			}
		}
		public Hashtable Users
		{
			get
			{
				return this._UserList;
			}
		}
		public bool IsModerated
		{
			get
			{
				return this._IsModerated;
			}
			set
			{
				this._IsModerated = value;
			}
		}
		public bool IsInviteOnly
		{
			get
			{
				return this._IsInviteOnly;
			}
			set
			{
				this._IsInviteOnly = value;
			}
		}
		public bool IsPrivate
		{
			get
			{
				return this._IsPrivate;
			}
			set
			{
				this._IsPrivate = value;
			}
		}
		public bool IsSecret
		{
			get
			{
				return this._IsSecret;
			}
			set
			{
				this._IsSecret = value;
			}
		}
		public bool OnlyOpsSetTopic
		{
			get
			{
				return this._OnlyOpsSetTopic;
			}
			set
			{
				this._OnlyOpsSetTopic = value;
			}
		}
		public bool AddUser(string _User)
		{
			bool retVal = false;
			if (!this._UserList.ContainsKey(_User))
			{
				User _UserClass = new User(_User);
				if (!this._UserList.ContainsKey(_UserClass.Nick.ToLower()))
				{
					this._UserList.Add(_UserClass.Nick.ToLower(), _UserClass);
					// Same key format as in RemoveUser and ChangeUserNick; all three must match
					// for the list box to be found.
					ListBox channelUserList = this.mainForm.windowControl.GetListBox(this._Name.ToLower() + "¦" + this._Server);
					if (channelUserList != null)
					{
						if (!channelUserList.Items.Contains(_UserClass.ChannelNick))
						{
							channelUserList.Items.Add(_UserClass.ChannelNick);
						}
					}
					channelUserList = null;
					retVal = true;
				}
			}
			return retVal;
		}
		public bool RemoveUser(string _User)
		{
			bool retVal = false;
			// Expects a bare nick with no rank prefix, compared in lowercase; the list box entry
			// is located through the stored user's ChannelNick, not the argument.
			if (this._UserList.ContainsKey(_User.ToLower()))
			{
				User _UserClass = (User)this._UserList[_User.ToLower()];
				ListBox channelUserList = this.mainForm.windowControl.GetListBox(this._Name.ToLower() + "¦" + this._Server);
				if (channelUserList != null)
				{
					if (channelUserList.Items.Contains(_UserClass.ChannelNick))
					{
						channelUserList.Items.Remove(_UserClass.ChannelNick);
					}
				}
				channelUserList = null;
				this._UserList.Remove(_User.ToLower());
				retVal = true;
			}
			return retVal;
		}
		public bool ChangeUserNick(string _User, string _NewNick)
		{
			bool retVal = false;
			if (this._UserList.ContainsKey(_User.ToLower()))
			{
				User _UserClass = (User)this._UserList[_User.ToLower()];
				ListBox channelUserList = this.mainForm.windowControl.GetListBox(this._Name.ToLower() + "¦" + this._Server);
				if (channelUserList != null)
				{
					if (channelUserList.Items.Contains(_UserClass.ChannelNick))
					{
						channelUserList.Items.Remove(_UserClass.ChannelNick);
					}
				}
				_UserClass.Nick = _NewNick;
				if (channelUserList != null)
				{
					if (!channelUserList.Items.Contains(_UserClass.ChannelNick))
					{
						channelUserList.Items.Add(_UserClass.ChannelNick);
					}
				}
				channelUserList = null;
				this._UserList.Remove(_User.ToLower());
				// The indexer is used rather than Add, so an existing entry under the new nick is
				// overwritten instead of raising an exception.
				this._UserList[_NewNick.ToLower()] = _UserClass;
				retVal = true;
			}
			return retVal;
		}
		#region public class User
		public class User
		{
			private string _Nick;
			private string _Ident = "";
			private string _Host = "";
			private string _RealName = "";
			private bool _isOperator;
			private bool _hasVoice;
			private bool _isHalfOperator;
			public string Nick
			{
				get
				{
					return this._Nick;
				}
				set
				{
					this._Nick = value;
				}
			}
			public string Ident
			{
				get
				{
					return this._Ident;
				}
				set
				{
					this._Ident = value;
				}
			}
			public string Host
			{
				get
				{
					return this._Host;
				}
				set
				{
					this._Host = value;
				}	
			}
			public string RealName
			{
				get
				{
					return this._RealName;
				}
				set
				{
					this._RealName = value;
				}
			}
			public bool isOperator
			{
				get
				{
					return this._isOperator;
				}
				set
				{
					this._isOperator = value;
				}
			}
			public bool hasVoice
			{
				get
				{
					return this._hasVoice;
				}
				set
				{
					this._hasVoice = value;
				}
			}
			public bool isHalfOperator
			{
				get
				{
					return this._isHalfOperator;
				}
				set
				{
					this._isHalfOperator = value;
				}
			}
			/// <summary>
			/// Only the first character is checked, so at most one prefix is stripped: "@+bob"
			/// gives nick "+bob" with only the operator flag set. An empty name leaves Nick null
			/// and every flag false.
			/// </summary>
			public User(string _Name)
			{
				if (_Name != "")
				{
					if (_Name.Substring(0, 1) == "@")
					{
						this._Nick = _Name.Substring(1);
						this._isOperator = true;
					}
					else if (_Name.Substring(0, 1) == "%")
					{
						this._Nick = _Name.Substring(1);
						this._isHalfOperator = true;
					}
					else if (_Name.Substring(0, 1) == "+")
					{
						this._Nick = _Name.Substring(1);
						this._hasVoice = true;
					}
					else
					{
						this._Nick = _Name;
					}
				}
			}
			/// <summary>
			/// Precedence is operator, then half-operator, then voice, so only the highest rank's
			/// prefix is shown even when several flags are set.
			/// </summary>
			public string ChannelNick
			{
				get
				{
					if (this._isOperator)
					{
						return "@" + this._Nick;
					}
					else if (this._isHalfOperator)
					{
						return "%" + this._Nick;
					}
					else if (this._hasVoice)
					{
						return "+" + this._Nick;
					}
					else
					{
						return this._Nick;
					}
				}
			}
		}
		#endregion
	}
}
