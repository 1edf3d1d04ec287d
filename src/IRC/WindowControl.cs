/*
 * Manages the chat views of an IRC client in one of two layouts picked by mainForm.UseTabs: pages
 * of one TabControl, or MDI child forms kept in Windows, each with a label button on
 * mainForm.toolStrip1. Views are named "#channel¦server" for channels, "!nick¦server" for private
 * talks and the bare server name for a server view. AddWindow gives every view the same child
 * order: split container with message box and user list, then input box, then topic box. The
 * Get...Box lookups read controls by that position. ChangeInterface rebuilds all views in the
 * other layout, with mainForm.InterFaceChange set so the Disposed and focus handlers stay idle.
 * The handlers turn clicks, menus and focus changes into raw IRC lines through
 * mainForm.serverControl, into commands through mainForm.ParseOutput, and into focus and colour
 * updates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IRC
{
    /// <summary>
    /// One instance serves the main form. Its fields hold the state of whichever layout is live,
    /// and nearly every public method checks mainForm.UseTabs to choose between the tab path and
    /// the window path, so both paths must be kept in step when either changes.
    /// </summary>
    public class WindowControl
    {
        //------------------------------------------------------------------
        // API STUFF
        //------------------------------------------------------------------
        [DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScrollRange(IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);
        /// <summary>
        /// Passing POINT, a class with sequential layout, marshals lParam as a pointer to its two
        /// ints, which is the form the rich edit scroll message takes; ChangeFocus and
        /// TextBox_GotFocus use it to scroll a message box to its end.
        /// </summary>
        [DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, POINT lParam);
        [StructLayout(LayoutKind.Sequential)]
        public class POINT
        {
            public int x;
            public int y;

            public POINT() { }

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        /// <summary>
        /// Selects the vertical scroll bar for GetScrollRange, so the range read is the message
        /// box's vertical scroll extent in pixels.
        /// </summary>
        private const int SB_VERT = 0x1;

        /// <summary>
        /// WM_USER (0x0400) plus 222 is the rich edit message that scrolls the box so the given
        /// point is at its top-left; x is passed as 0 and y picks the vertical position.
        /// </summary>
        private const int EM_SETSCROLLPOS = 0x0400 + 222;

        //----------------------------------------------------------
        // Variables
        //----------------------------------------------------------
        private ArrayList Windows = new ArrayList();
        /// <summary>
        /// The owning form holds the shared state read and written here: settings such as UseTabs,
        /// ShowTopic, Colors and NickMaxLength, the History, Messages and Channels tables keyed by
        /// view name, and the panel2 and toolStrip1 hosts for the two layouts.
        /// </summary>
        private MainForm mainForm;

        /// <summary>
        /// Exists only in tab mode: InitTabs creates it and the switch to windows disposes it and
        /// sets it back to null. GetWindowCount returns -1 while it is null.
        /// </summary>
        private TabControl tabControl = null;

        /// <summary>
        /// Set true once InitInterface has built the first layout; nothing here resets it.
        /// </summary>
        public bool isLoaded = false;

        /// <summary>
        /// Name of the active MDI child in window mode, set by ChangeFocus, the Next and Previous
        /// menu items, AddWindow for the first form and the switch to windows. GetSelectedWindow
        /// falls back to the first form while it is null; tab mode reads the selected page instead.
        /// </summary>
        public string ActiveWindow = null;

        // Constructor
        public WindowControl(MainForm _mainForm)
        {
            mainForm = _mainForm;
        }

        //----------------------------------------------------------
        // Initialiser
        //----------------------------------------------------------

        /// <summary>
        /// Initialises the specific interface for ZensaLix
        /// </summary>
        public void InitInterface()
        {
            // The setting is read once at start; later layout changes go through ChangeInterface,
            // which builds the other layout and tears this one down.
            if (mainForm.UseTabs) 
            {
                InitTabs();
            }
            else 
            {
                InitWindows();
            }

            isLoaded = true;
        }

        /// <summary>
        /// Creates the TabControl with a Close Tab context menu and puts it in panel2. It must run
        /// before any AddWindow call in tab mode, as that method adds its page straight to
        /// tabControl.
        /// </summary>
        public void InitTabs()
        {
            MenuItem toolStripMenuItem = new MenuItem();
	        toolStripMenuItem.Name = "toolStripMenuItem";
	        toolStripMenuItem.Text = "Close Tab";
	        // Close Tab works on the selected tab, not on the tab under the mouse, since CloseTab
	        // reads GetSelectedWindow.
	        toolStripMenuItem.Click += new EventHandler(CloseTab);

            // 
            // contextMenuStrip
            // 
            ContextMenu contextMenuStrip = new ContextMenu();
            contextMenuStrip.MenuItems.AddRange(new MenuItem[] {
            toolStripMenuItem});
            contextMenuStrip.Name = "contextMenuStrip";

            tabControl = new TabControl();
            // 
            // tabControl
            // 
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new System.Drawing.Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(281, 166);
            tabControl.TabStop = false;
            // Picking another tab runs ChangeFocus, which sets the new tab back to the normal
            // colour and focuses its input box.
            tabControl.SelectedIndexChanged += new System.EventHandler(ChangeFocus);
            // Owner drawing lets each tab's text use the page's own ForeColor, which
            // SetWindowForeColor changes; TabControl_DrawItem does the painting.
            tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabControl.DrawItem += new DrawItemEventHandler(TabControl_DrawItem);
	        tabControl.ContextMenu = contextMenuStrip;

            mainForm.panel2.Controls.Add(tabControl);
        }

        /// <summary>
        /// Window mode needs only the toolstrip that holds the window buttons; the MDI forms
        /// themselves are made by AddWindow.
        /// </summary>
        public void InitWindows()
        {
            mainForm.toolStripContainer1.Visible = true;
            mainForm.toolStrip1.Visible = true;
        }

        /// <summary>
        /// Changes the interface
        /// </summary>
        /// <param name="_UseTabs">Use tabs or windows</param>
        public void ChangeInterface(bool _UseTabs)
        {
            // Rebuilds every view in the other layout, then tears down the old one. The flag stays
            // set for the whole switch: CloseWindow ignores the Disposed events of the forms
            // removed below, and ChangeFocus ignores the focus changes the new views raise. It is
            // cleared at the end of the method.
            mainForm.InterFaceChange = true;

            string[] cElement;
            string cString = "";
            string cElement1 = "";
            string cElement2 = "";
            string cNick = "";
            string aName = "";
            int idx = -1;
			
			// Change to TABS
			
            if (_UseTabs)
            {
                // The TabControl must exist before the loop, because AddWindow in tab mode adds
                // each new page to it.
                InitTabs();

                // Remembers which view to select once the tabs exist; with no active window
                // recorded, the first form in Windows is used.
                if (ActiveWindow == null) 
                {
                    Form off = (System.Windows.Forms.Form)Windows[0];
                    aName = off.Name;
                }
                else 
                {
                    aName = ActiveWindow;
                }

                // Each form is made again as a tab from its name and title. A "#" or "!" form
                // passes its display name, taken from the title, and the server after '¦'. Any
                // other form is a server window and passes its own name twice, which AddWindow
                // treats as a server view.
                for (int i = 0; i < Windows.Count; i++)
                {
                    Form f = (System.Windows.Forms.Form)Windows[i];
                    if (f.Name.StartsWith("#") || f.Name.StartsWith("!"))
                    {
                        // A name without exactly one '¦' leaves both parts empty, and that form
                        // gets no tab.
                        cElement = f.Name.Split('¦');

                        if (cElement.Length == 2)
                        {
                            if (f.Name.StartsWith("#"))
                            {
                                // With topics hidden the title reads "name - topic", so only the
                                // part before " - " is the channel name. Example: "#chat - hello"
                                // gives "#chat". With ShowTopic on, the whole trimmed title is
                                // used.
                                if (!mainForm.ShowTopic) 
                                {
                                    idx = f.Text.IndexOf(" - ");
                                    if (idx > -1)
                                    {
                                        cElement1 = f.Text.Substring(0, idx);
                                    }
                                    else 
                                    {
                                        cElement1 = f.Text.Trim();
                                    }
                                }
                                else 
                                {
                                    cElement1 = f.Text.Trim();
                                }
                            }
                            else
                            {
                                // Private titles hold the nick without its '!', so the prefix is
                                // put back to form the name AddWindow expects; a title "bob -
                                // ident@host" gives "!bob".
                                if (!mainForm.ShowTopic)
                                {
                                    idx = f.Text.IndexOf(" - ");
                                    if (idx > -1)
                                    {
                                        cElement1 = "!" + f.Text.Substring(0, idx);
                                    }
                                    else
                                    {
                                        cElement1 = "!" + f.Text.Trim();
                                    }
                                }
                                else 
                                {
                                    cElement1 = "!" + f.Text.Trim();
                                }
                            }

                            cElement2 = cElement[1];
                        }
                        else
                        {
                            cElement1 = "";
                            cElement2 = "";
                        }
                    }
                    else
                    {
                        // A server window title may end with " - " and a nick, as the switch to
                        // windows writes it; only the part before is kept for the tab text.
                        // Example: "srvA - me" gives "srvA".
                        idx = f.Text.IndexOf(" - ");
                        if (idx > -1)
                        {
                            cNick = f.Text.Substring(0, idx);
                        }
                        else
                        {
                            cNick = f.Text.Trim();
                        }
                        cElement1 = f.Name;
                        cElement2 = f.Name;
                    }

                    if (cElement1 != "" && cElement2 != "")
                    {
                        // The new page is named the same way the form was, so f.Name finds it in
                        // the lookups that follow.
                        AddWindow(cElement1, cElement2, true);

                        if (f.Name.StartsWith("#"))
                        {
                            // A channel's users and topic live in its ChannelControl, which
                            // outlives the switch, so the new user list and topic box are filled
                            // from it and not from the old controls.
                            ChannelControl cc = mainForm.Channel(f.Name);
                            if (cc != null)
                            {
                                // Panel2's first control is the user list AddWindow puts there;
                                // each user's ChannelNick is added, and the Sorted list orders
                                // them itself.
                                if (tabControl.TabPages.ContainsKey(f.Name) && tabControl.TabPages[f.Name].Controls.Count > 0)
                                {
                                    SplitContainer tsc = (SplitContainer)tabControl.TabPages[f.Name].Controls[0];
                                    if (tsc.Panel2.Controls.Count > 0)
                                    {
                                    	ListBox lb = (ListBox)tsc.Panel2.Controls[0];
	                                    foreach (string tKey in cc.Users.Keys)
	                                    {
	                                        ChannelControl.User tUser = (ChannelControl.User)cc.Users[tKey];
	                                        if (tUser != null)
	                                        {
		                                        lb.Items.Add(tUser.ChannelNick);
	                                        }
	                                        tUser = null;
	                                    }
                                    	lb = null;
                                    }
                                    tsc = null;
                                }


                                // Control 2 of a page is its topic box, which only non-server
                                // views have.
                                if (tabControl.TabPages.ContainsKey(f.Name) && tabControl.TabPages[f.Name].Controls.Count > 2)
                                {
                                    TextBox cTopic = (TextBox)tabControl.TabPages[f.Name].Controls[2];
                                    if (cTopic != null)
                                    {
                                        cTopic.Text = cc.Topic;
                                    }
                                    cTopic = null;
                                }
                            }
                            cc = null;
                        }
                        else if (f.Name.StartsWith("!"))
                        {
                            // The old form's own topic box: a lookup by name would find the new
                            // tab's box, as the layout is already reported as tabs.
                            TextBox cTopic2 = f.Controls.Count > 2 ? (TextBox)f.Controls[2] : null;
                            // A private view's topic comes from the old form's own box when that
                            // has text, else from the part of the title after " - ", where
                            // ConvertTopic keeps it while topics are hidden. Example: "bob -
                            // ident@host" gives "ident@host".
                            if (cTopic2 != null && cTopic2.Text != "")
                            {
                                if (tabControl.TabPages.ContainsKey(f.Name) && tabControl.TabPages[f.Name].Controls.Count > 2)
                                {
                                    TextBox cTopic = (TextBox)tabControl.TabPages[f.Name].Controls[2];
                                    if (cTopic != null)
                                    {
                                        cTopic.Text = cTopic2.Text;
                                    }
                                    cTopic = null;
                                }
                            }
                            else
                            {
                                idx = f.Text.IndexOf(" - ");
                                if (idx > -1)
                                {
                                    if (tabControl.TabPages.ContainsKey(f.Name) && tabControl.TabPages[f.Name].Controls.Count > 2)
                                    {
                                        TextBox cTopic = (TextBox)tabControl.TabPages[f.Name].Controls[2];
                                        if (cTopic != null)
                                        {
                                            cTopic.Text = f.Text.Substring(idx + 3);
                                        }
                                        cTopic = null;
                                    }
                                }
                            }
                            cTopic2 = null;
                        }
                        else if (cNick != "")
                        {
                            // A server tab gets the title part found above, with the leading space
                            // AddWindow puts before all tab text.
                            if (tabControl.TabPages.ContainsKey(f.Name))
                            {
                                tabControl.TabPages[f.Name].Text = " " + cNick;
                            }
                        }
                    }
                    // Per-form values are cleared so a server's title part found for one form is
                    // not reused by a later form, whose branch tests cNick.
                    f = null;
                    cElement1 = "";
                    cElement2 = "";
                    cString = "";
                    cNick = "";
                }

                // The old forms go only after every tab is built, since the loop above reads their
                // titles and topic boxes. Their Disposed handler, CloseWindow, returns at once
                // while InterFaceChange is set, so no PART or disconnect is sent.
                for (int i = 0; i < Windows.Count; i++)
                {
                    Form f = (System.Windows.Forms.Form)Windows[i];
                    if (f != null)
                    {
                        f.Dispose();
                    }
                    f = null;
                }

                // The items are copied first because disposing a toolstrip item takes it out of
                // Items, which would shift the indexes under a loop over the live collection.
                ToolStripItem[] item = new ToolStripItem[mainForm.toolStrip1.Items.Count];
                mainForm.toolStrip1.Items.CopyTo(item, 0);
                for (int i = 0; i < item.Length; i++)
                {
                    // Buttons are looked up by name and disposed along with their hosted label;
                    // separators, all named "sep", are disposed as they stand.
                    if (item[i].Name != "sep")
                    {
                        ToolStripControlHost tsh = (ToolStripControlHost)mainForm.toolStrip1.Items[item[i].Name];
                        if (tsh != null)
                        {
                            tsh.Dispose();
                        }
                        tsh = null;
                    }
                    else
                    {
                        item[i].Dispose();
                    }
                }
                item = null;

                // Hides the MDI side and shows panel2, which holds the TabControl.
                mainForm.toolStrip1.Visible = false;
                mainForm.IsMdiContainer = false;
                mainForm.panel2.Visible = true;

                // Windows is left null in tab mode; the switch back creates a new list before any
                // form is added to it.
                Windows.Clear();
                Windows = null;
                
                // Reselects the view that was active in window mode, when a page with that name
                // exists.
                if (aName != "" && tabControl.TabPages.ContainsKey(aName)) 
                {
                    tabControl.SelectedTab = tabControl.TabPages[aName];
                }
            }
			
			// Change to WINDOWS
			
            else
            {
                // The list must exist before AddWindow runs, as in window mode it adds each new
                // form to it.
                Windows = new ArrayList();

                InitWindows();

                // The main form has to be an MDI container before AddWindow sets MdiParent on the
                // new forms.
                mainForm.IsMdiContainer = true;

                // Read before the loop, since the TabControl is disposed after it.
                aName = tabControl.SelectedTab.Name;

                // Each page is turned back into a form. Tab text carries a leading space, hence
                // the Trim calls.
                for (int i = 0; i < tabControl.TabCount; i++)
                {
                    cString = tabControl.TabPages[i].Name;
                    if (cString.StartsWith("#") || cString.StartsWith("!"))
                    {
                        cElement = cString.Split('¦');
                        if (cElement.Length == 2)
                        {
                            if (cString.StartsWith("#"))
                            {
                                cElement1 = tabControl.TabPages[i].Text.Trim();
                            }
                            else
                            {
                                // Private tab text is the nick without '!', so the prefix is put
                                // back.
                                cElement1 = "!" + tabControl.TabPages[i].Text.Trim();
                            }
                            cElement2 = cElement[1];
                        }
                        else
                        {
                            cElement1 = "";
                            cElement2 = "";
                        }
                    }
                    else
                    {
                        // A server tab's title is rebuilt as "text - value" when
                        // mainForm.UserNicks has an entry for that server; the switch to tabs
                        // strips the part after " - " again.
                        if (mainForm.UserNicks.ContainsKey(cString))
                        {
                            cNick = tabControl.TabPages[i].Text.Trim() + " - " + mainForm.UserNicks[cString];
                        }
                        else 
                        {
                            cNick = tabControl.TabPages[i].Text.Trim();
                        }
                        cElement1 = cString;
                        cElement2 = cString;
                    }

                    if (cElement1 != "" && cElement2 != "")
                    {
                        AddWindow(cElement1, cElement2, false);

                        if (cString.StartsWith("#"))
                        {
                            // The new form is found by name so its user list and topic box can be
                            // filled from the ChannelControl, as in the switch to tabs.
                            idx = GetWindowIndex(cString);
                            if (idx > -1)
                            {
                                Form f = (Form)Windows[idx];
                                ChannelControl cc = mainForm.Channel(cString);
                                if (cc != null)
                                {
                                    if (f.Controls.Count > 0)
                                    {
                                        SplitContainer tsc = (SplitContainer)f.Controls[0];
                                        if (tsc.Panel2.Controls.Count > 0)
                                        {
	                                        ListBox lb = (ListBox)tsc.Panel2.Controls[0];
	                                        foreach (string tKey in cc.Users.Keys)
	                                        {
	                                            ChannelControl.User tUser = (ChannelControl.User)cc.Users[tKey];
	                                            if (tUser != null)
	                                            {
		                                            lb.Items.Add(tUser.ChannelNick);
	                                            }
	                                            tUser = null;
	                                        }
                                            lb = null;
                                        }
                                        tsc = null;
                                    }

                                    if (f.Controls.Count > 2)
                                    {
                                        TextBox cTopic = (TextBox)f.Controls[2];
                                        if (cTopic != null)
                                        {
                                            cTopic.Text = cc.Topic;
                                        }
                                        cTopic = null;
                                    }
                                }
                                f = null;
                            }
                            idx = -1;
                        }
                        else if (cString.StartsWith("!"))
                        {
                            idx = GetWindowIndex(cString);
                            if (idx > -1)
                            {
                                Form f = (Form)Windows[idx];
                                if (f != null)
                                {
                                    TextBox cTopic2 = GetTopicTextBox(cString);
                                    if (cTopic2 != null && cTopic2.Text != "")
                                    {
                                        if (f.Controls.Count >  2)
                                        {
                                            TextBox cTopic = (TextBox)f.Controls[2];
                                            if (cTopic != null)
                                            {
                                                cTopic.Text = cTopic2.Text;
                                            }
                                            cTopic = null;
                                        }
                                    }
                                    cTopic2 = null;
                                }
                                f = null;
                            }
                            idx = -1;
                        }
                        else if (cNick != "")
                        {
                            // A server form gets the title built above.
                            idx = GetWindowIndex(cString);
                            if (idx > -1)
                            {
                                Form f = (Form)Windows[idx];
                                if (f != null)
                                {
                                    f.Text = cNick;
                                }
                                f = null;
                            }
                            idx = -1;
                        }
                    }
                    cElement1 = "";
                    cElement2 = "";
                    cString = "";
                    cNick = "";
                }

                // The pages were read in the loop, so the TabControl is torn down only now; panel2
                // is emptied and hidden.
                mainForm.panel2.Visible = false;
                tabControl.Dispose();
                tabControl = null;
                mainForm.panel2.Controls.Clear();

                // Reselects the view whose tab was active: ActiveWindow points at its form, and
                // only its toolstrip button gets the sunken 3D border, as ChangeFocus does.
                if (aName != "")
                {
                    idx = GetWindowIndex(aName);
                    if (idx > -1)
                    {
                        Form f = (Form)Windows[idx];
                        if (f != null)
                        {
                            ActiveWindow = f.Name;

                            for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++)
                            {
                                if (mainForm.toolStrip1.Items[i].Name != "sep")
                                {
                                    ToolStripControlHost tsch = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                                    if (tsch != null && tsch.Control != null)
                                    {
                                        Label tb = (Label)tsch.Control;
                                        if (tb != null)
                                        {
                                            if (tb.Name.ToLower() == f.Name.ToLower())
                                            {
                                                tb.BorderStyle = BorderStyle.Fixed3D;
                                            }
                                            else
                                            {
                                                tb.BorderStyle = BorderStyle.None;
                                            }
                                        }
                                        tb = null;
                                    }
                                    tsch = null;
                                }
                            }
                        }
                        f = null;
                    }
                }
            }


            // Cleared only after both layouts are settled, so later Disposed and focus events are
            // handled normally.
            mainForm.InterFaceChange = false;
        }

        /// <summary>
        /// Returns the index of the window in Windows using the name of the window
        /// </summary>
        /// <param name="_Name">Name of the window</param>
        /// <returns>Index, or -1 if no window has that name</returns>
        private int GetWindowIndex(string _Name)
        {
            // Compares names ignoring case and keeps scanning to the end, so with two matching
            // forms the later index wins; -1 means no form has the name.
            int Output = -1;
            Form cf;
            for (int i = 0; i < Windows.Count; i++)
            {
                cf = (Form)Windows[i];
                if (cf != null && cf.Name.ToLower() == _Name.ToLower())
                {
                    Output = i;
                }
            }
            return Output;
        }

        /// <summary>
        /// Adds new tab or window giving _Element2 as the name of the toolstrip item
        /// </summary>
        /// <param name="_Element">Name</param>
        /// <param name="_Element2">Name of toolstrip item</param>
        /// <param name="_UseTabs">Use tabs?</param>
        public void AddWindow(string _Element, string _Element2, bool _UseTabs)
        {
            // Builds one view. It first registers the channel state and message stores on
            // mainForm, then creates the controls and places them in a tab page or an MDI form.
            // _Element is the display name with its prefix ("#chan", "!nick") or a server name,
            // and _Element2 is the server. The view is named lowercased _Element plus '¦' plus
            // _Element2, or just the server name when the two match ignoring case.
            Form form = null;
            
            TabPage tab = null;
            
            TextBox txt = null, txt2 = null;

            ListBox lsb = null;

            RichTextBox rtb = null;

            SplitContainer tsc = null;

            ContextMenu messageMenu = null;
            
            bool isServer = false;

            // iNick keeps the caller's case for display text, while _Element is lowercased for
            // names and keys; for "!" views the prefix is dropped from the text. Example: "!Bob"
            // on srv gives text "Bob" and name "!bob¦srv".
            string iNick = _Element;
            _Element = _Element.ToLower();
            if (_Element.StartsWith("!"))
            {
                iNick = iNick.Substring(1);
            }
            else if (_Element.StartsWith("#"))
            {
                // The ChannelControl is made only once per channel and server, so a view rebuilt
                // by ChangeInterface keeps its users, topic and modes. Its TopicChanged event
                // keeps this view's topic up to date.
                if (mainForm.Channel(_Element + "¦" + _Element2) == null)
                {
                    ChannelControl cc = new ChannelControl(mainForm, _Element, _Element2, iNick);
                    cc.TopicChanged += new EventHandler(TopicChanged);
                    mainForm.Channels.Add(_Element + "¦" + _Element2, cc);
                    cc = null;
                }
            }

            // A view is a server view when both arguments name the same thing, as ChangeInterface
            // passes a server window's name twice.
            if (_Element == _Element2.ToLower())
            {
                isServer = true;
            }
            
            // The history list and message array are added only when missing, so rebuilding a view
            // keeps what was stored. Server views are keyed by the bare name and others by
            // name¦server, the same name the view gets. The array has mainForm.ConfMsgs slots.
            string[] messageList = new string[mainForm.ConfMsgs];
            ArrayList historyList = new ArrayList();
            if (!isServer)
            {
                // Store any messages that could be caught being sent to the window
                if (!mainForm.History.ContainsKey(_Element + "¦" + _Element2))
                {
                    mainForm.History.Add(_Element + "¦" + _Element2, historyList);
                }

                if (!mainForm.Messages.ContainsKey(_Element + "¦" + _Element2))
                {
                    mainForm.Messages.Add(_Element + "¦" + _Element2, messageList);
                }
            }
            else 
            {
                // Store any messages that could be caught being sent to the window
                if (!mainForm.History.ContainsKey(_Element))
                {
                    mainForm.History.Add(_Element, historyList);
                }

                if (!mainForm.Messages.ContainsKey(_Element))
                {
                    mainForm.Messages.Add(_Element, messageList);
                }            
            }

            // From here the controls are made: tab mode builds a TabPage and window mode a Form,
            // and both later get the same children added in the same order.
            if (_UseTabs) 
            {
                // ==================================================
                // CONTEXT MENUS
                // ==================================================
                
                // Close Tab
                MenuItem toolStripMenuItem = new MenuItem();
		        toolStripMenuItem.Name = "toolStripMenuItem";
		        toolStripMenuItem.Text = "Close Tab";
		        toolStripMenuItem.Click += new EventHandler(CloseTab);
		        
		        // ContextMenu
		        ContextMenu contextMenuStrip = new ContextMenu();
	            contextMenuStrip.MenuItems.AddRange(new MenuItem[] { toolStripMenuItem});
	            contextMenuStrip.Name = "contextMenuStrip";

                // 
                // tab
                // 
                if (!isServer)
                {
                    // Tab text starts with a space, which code reading it back trims; server tabs
                    // read " Server" in bold.
                    tab = new System.Windows.Forms.TabPage(" " + iNick);
                    tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
                    tab.Name = _Element + "¦" + _Element2;
                }
                else 
                {
                    tab = new System.Windows.Forms.TabPage(" Server");
                    tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
                    tab.Name = _Element;
                }
                // Colors[23] is the normal view colour; ChangeFocus and ChangeWindow set a view
                // back to it when it is selected.
                tab.ForeColor = (Color)mainForm.Colors[23];
                tab.TabStop = false;
                tab.Location = new System.Drawing.Point(4, 22);
                tab.Padding = new System.Windows.Forms.Padding(3);
                tab.Size = new System.Drawing.Size(273, 161);
            }
            else
            {
                // Disposing the form runs CloseWindow, which parts the channel or disconnects the
                // server and takes the view out; activating it runs ChangeFocus.
                form = new System.Windows.Forms.Form();
                if (!isServer)
                {
                    form.Text = iNick;
                    form.Name = _Element + "¦" + _Element2;
                }
                else 
                {
                    form.Text = "Server";
                    form.Name = _Element;
                }
                form.ClientSize = new System.Drawing.Size(500, 400);
                form.Disposed += new EventHandler(CloseWindow);
                form.Activated += new EventHandler(ChangeFocus);
                // The main form's send button is the default button, so Enter in the input box,
                // which takes no returns, presses it.
                form.AcceptButton = mainForm.SendButton;
                // Form_Resize hides an MDI child when it is minimized and records any other state
                // for ShowHiddenForm.
                form.Resize += new EventHandler(Form_Resize);
            }
            
            // ==================================================
            // Listbox Context menu
            // ==================================================
            if (_Element.StartsWith("#"))
            {
                // Members
                MenuItem menuStrip1ToolStripMenuItem = new MenuItem();
                // Item names carry the view name so they differ per view; the click handlers
                // ignore them and act on the selected view's user list.
                menuStrip1ToolStripMenuItem.Name = "MenuStrip¦" + _Element;
                menuStrip1ToolStripMenuItem.Text = "Open Tab";
                menuStrip1ToolStripMenuItem.Click += new EventHandler(UserMenu_OpenUserTab);

                // Info
                    MenuItem infoMenu1 = new MenuItem();
                    infoMenu1.Name = "InfoMenu1¦" + _Element;
                    infoMenu1.Text = "Whois";
                    // Each Tag is the command word that UserMenu_Click turns into "/tag nick" for
                    // mainForm.ParseOutput. Example: Whois on "@Bob" sends "/whois Bob".
                    infoMenu1.Tag = "whois";
                    infoMenu1.Click += new EventHandler(UserMenu_Click);
 
                    MenuItem infoMenu2 = new MenuItem();
                    infoMenu2.Name = "InfoMenu2¦" + _Element;
                    infoMenu2.Text = "Who";
                    infoMenu2.Tag = "who";
                    infoMenu2.Click += new EventHandler(UserMenu_Click);

                    MenuItem infoMenu3 = new MenuItem();
                    infoMenu3.Name = "InfoMenu3¦" + _Element;
                    infoMenu3.Text = "Whowas";
                    infoMenu3.Tag = "whowas";
                    infoMenu3.Click += new EventHandler(UserMenu_Click);

                MenuItem menuStrip2ToolStripMenuItem = new MenuItem();
                menuStrip2ToolStripMenuItem.Name = "MenuStrip2¦" + _Element;
                menuStrip2ToolStripMenuItem.Text = "Info";
                menuStrip2ToolStripMenuItem.MenuItems.AddRange(new MenuItem[] { infoMenu1, infoMenu2, infoMenu3 });
                
                // Operator
                    MenuItem operatorMenu1 = new MenuItem();
                    operatorMenu1.Name = "OperatorMenu1¦" + _Element;
                    operatorMenu1.Text = "Kill";
                    operatorMenu1.Tag = "kill";
                    operatorMenu1.Click += new EventHandler(UserMenu_Click);

                    MenuItem menuStrip1 = new MenuItem();
                    menuStrip1.Name = "MenuSep1¦" + _Element;
                    // A MenuItem whose text is "-" shows as a separator line.
                    menuStrip1.Text = "-";

                    MenuItem operatorMenu2 = new MenuItem();
                    operatorMenu2.Name = "OperatorMenu2¦" + _Element;
                    operatorMenu2.Text = "Kick";
                    operatorMenu2.Tag = "kick";
                    operatorMenu2.Click += new EventHandler(UserMenu_Click);

                    MenuItem operatorMenu3 = new MenuItem();
                    operatorMenu3.Name = "OperatorMenu3¦" + _Element;
                    operatorMenu3.Text = "Ban";
                    operatorMenu3.Tag = "ban";
                    operatorMenu3.Click += new EventHandler(UserMenu_Click);

                    MenuItem operatorMenu4 = new MenuItem();
                    operatorMenu4.Name = "OperatorMenu4¦" + _Element;
                    operatorMenu4.Text = "Kick/Ban";
                    operatorMenu4.Tag = "kickban";
                    operatorMenu4.Click += new EventHandler(UserMenu_Click);

                    MenuItem menuStrip2 = new MenuItem();
                    menuStrip2.Name = "MenuSep2¦" + _Element;
                    menuStrip2.Text = "-";

                    MenuItem operatorMenu5 = new MenuItem();
                    operatorMenu5.Name = "OperatorMenu5¦" + _Element;
                    operatorMenu5.Text = "Give Op";
                    operatorMenu5.Tag = "op";
                    operatorMenu5.Click += new EventHandler(UserMenu_Click);

                    MenuItem operatorMenu6 = new MenuItem();
                    operatorMenu6.Name = "OperatorMenu6¦" + _Element;
                    operatorMenu6.Text = "Take Op";
                    operatorMenu6.Tag = "deop";
                    operatorMenu6.Click += new EventHandler(UserMenu_Click);

                    MenuItem menuStrip3 = new MenuItem();
                    menuStrip3.Name = "MenuSep3¦" + _Element;
                    menuStrip3.Text = "-";

                    MenuItem operatorMenu7 = new MenuItem();
                    operatorMenu7.Name = "OperatorMenu7¦" + _Element;
                    operatorMenu7.Text = "Give Voice";
                    operatorMenu7.Tag = "voice";
                    operatorMenu7.Click += new EventHandler(UserMenu_Click);

                    MenuItem operatorMenu8 = new MenuItem();
                    operatorMenu8.Name = "OperatorMenu8¦" + _Element;
                    operatorMenu8.Text = "Take Voice";
                    operatorMenu8.Tag = "devoice";
                    operatorMenu8.Click += new EventHandler(UserMenu_Click);

                MenuItem menuStrip3ToolStripMenuItem = new MenuItem();
                menuStrip3ToolStripMenuItem.Name = "MenuStrip3¦" + _Element;
                menuStrip3ToolStripMenuItem.Text = "Operate";
                menuStrip3ToolStripMenuItem.MenuItems.AddRange(new MenuItem[] { operatorMenu1, menuStrip1, operatorMenu2, operatorMenu3, operatorMenu4, menuStrip2, operatorMenu5, operatorMenu6, menuStrip3, operatorMenu7, operatorMenu8 });

                // CTCP
                    MenuItem cTCPMenu1 = new MenuItem();
                    cTCPMenu1.Name = "CTCPMenu1¦" + _Element;
                    cTCPMenu1.Text = "Version";
                    cTCPMenu1.Tag = "version";
                    cTCPMenu1.Click += new EventHandler(UserMenu_Click);

                    MenuItem cTCPMenu2 = new MenuItem();
                    cTCPMenu2.Name = "CTCPMenu2¦" + _Element;
                    cTCPMenu2.Text = "Ping";
                    cTCPMenu2.Tag = "ping";
                    cTCPMenu2.Click += new EventHandler(UserMenu_Click);

                    MenuItem cTCPMenu3 = new MenuItem();
                    cTCPMenu3.Name = "CTCPMenu3¦" + _Element;
                    cTCPMenu3.Text = "Time";
                    cTCPMenu3.Tag = "time";
                    cTCPMenu3.Click += new EventHandler(UserMenu_Click);

                MenuItem menuStrip4ToolStripMenuItem = new MenuItem();
                menuStrip4ToolStripMenuItem.Name = "MenuStrip4¦" + _Element;
                menuStrip4ToolStripMenuItem.Text = "CTCP";
                menuStrip4ToolStripMenuItem.MenuItems.AddRange(new MenuItem[] { cTCPMenu1, cTCPMenu2, cTCPMenu3 });

                // DCC
                MenuItem dCCToolStripMenuItem = new MenuItem();
                dCCToolStripMenuItem.Name = "MenuStrip4¦" + _Element;
                dCCToolStripMenuItem.Text = "DCC";

                // Slap
                MenuItem menuStrip6ToolStripMenuItem = new MenuItem();
                menuStrip6ToolStripMenuItem.Name = "MenuStrip6¦" + _Element;
                menuStrip6ToolStripMenuItem.Text = "SLAP!";
                menuStrip6ToolStripMenuItem.Tag = "slap";
                menuStrip6ToolStripMenuItem.Click += new EventHandler(UserMenu_Click);

                ContextMenu userMenu = new ContextMenu();
                userMenu.MenuItems.AddRange(new MenuItem[] { menuStrip1ToolStripMenuItem, menuStrip2ToolStripMenuItem, menuStrip3ToolStripMenuItem, menuStrip4ToolStripMenuItem, dCCToolStripMenuItem, menuStrip6ToolStripMenuItem });
                userMenu.Name = "UserMenu¦" + _Element;

                // The user list, kept sorted; a double-click opens a private view for the picked
                // nick, and the menu above runs commands on it.
                lsb = new System.Windows.Forms.ListBox();
                lsb.Dock = DockStyle.Fill;
                lsb.FormattingEnabled = true;
                lsb.Location = new System.Drawing.Point(0, 0);
                lsb.MultiColumn = false;
                lsb.Name = "lb¦" + _Element;
                lsb.ScrollAlwaysVisible = false;
                lsb.AutoSize = true;
                lsb.Sorted = true;
                lsb.Size = new System.Drawing.Size(124, 212);
                lsb.DoubleClick += new EventHandler(UserMenu_OpenUserTab);
                lsb.ContextMenu = userMenu;
                lsb.TabStop = false;
                lsb.Font = new Font(mainForm.MsgFont, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
                lsb.BackColor = (Color)mainForm.Colors[27];
                lsb.ForeColor = (Color)mainForm.Colors[28];
                lsb.BorderStyle = BorderStyle.None;

            }
            
            // ======================================================
            // TOPIC TEXTBOX
            // ======================================================

                txt2 = new TextBox();
                // The topic box, docked at the top. Private views show the user's ident@host there
                // and keep it read-only. In window mode with ShowTopic off it is hidden and the
                // topic goes into the form title instead, as ConvertTopic and TopicChanged do.
                txt2.TabStop = false;
                txt2.AutoSize = false;
                txt2.Dock = DockStyle.Top;
                txt2.Location = new Point(0, 0);
                txt2.Size = new Size(292, 19);
                txt2.Name = "Topic¦" + _Element;
                txt2.Multiline = false;
                if (_Element.StartsWith("!"))
                {
                    txt2.ReadOnly = true;
                }
                txt2.BackColor = (Color)mainForm.Colors[29];
                txt2.ForeColor = (Color)mainForm.Colors[30];
                txt2.GotFocus += new EventHandler(TextBox_GotFocus);
                if (!_UseTabs && !mainForm.ShowTopic)
                {
                    txt2.Visible = false;
                }

            
            // ======================================================
            // INPUT TEXTBOX
            // ======================================================
            
                txt = new TextBox();
                // The input box. Multiline with AcceptsReturn off leaves Enter to the default
                // button, and AcceptsTab together with TextBox_Pressed keeps the Tab key in the
                // box without typing a tab. Key downs also go to mainForm.InputChanged.
                txt.TabStop = true;
                txt.AutoSize = false;
                txt.Dock = DockStyle.Bottom;
                txt.Location = new Point(0, 0);
                txt.Size = new Size(292, 19);
                txt.Name = "Input¦" + _Element;
                txt.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
                txt.BackColor = (Color)mainForm.Colors[29];
                txt.ForeColor = (Color)mainForm.Colors[30];
    	        txt.AcceptsTab = true;
                txt.Multiline = true;
                txt.AcceptsReturn = false;
                txt.KeyPress += new KeyPressEventHandler(TextBox_Pressed);
                txt.KeyDown += new KeyEventHandler(mainForm.InputChanged);
                txt.GotFocus += new EventHandler(TextBox_GotFocus);

            // ==================================================
            // Messages Context menu
            // ==================================================
            if (_Element.StartsWith("#"))
            {
                // Info
                    MenuItem messageMenuInfo1 = new MenuItem();
                    // The channel menu's Info items send raw MODE, TOPIC, WHO and NAMES lines
                    // naming the channel to its server. The lambdas capture the lowercased
                    // _Element and the server _Element2.
                    messageMenuInfo1.Name = "MessageMenuInfo1¦" + _Element;
                    messageMenuInfo1.Text = "Modes";
	                messageMenuInfo1.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("MODE " + _Element, _Element2);
                    });

                    MenuItem messageMenuInfo2 = new MenuItem();
                    messageMenuInfo2.Name = "MessageMenuInfo2¦" + _Element;
                    messageMenuInfo2.Text = "-";
    
                    MenuItem messageMenuInfo3 = new MenuItem();
                    messageMenuInfo3.Name = "MessageMenuInfo3¦" + _Element;
                    messageMenuInfo3.Text = "Topic";
	                messageMenuInfo3.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("TOPIC " + _Element, _Element2);
                    });

                    MenuItem messageMenuInfo4 = new MenuItem();
                    messageMenuInfo4.Name = "MessageMenuInfo4¦" + _Element;
                    messageMenuInfo4.Text = "-";

                    MenuItem messageMenuInfo5 = new MenuItem();
                    messageMenuInfo5.Name = "MessageMenuInfo5¦" + _Element;
                    messageMenuInfo5.Text = "Who";
	                messageMenuInfo5.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("WHO " + _Element, _Element2);
                    });

                    MenuItem messageMenuInfo6 = new MenuItem();
                    messageMenuInfo6.Name = "MessageMenuInfo6¦" + _Element;
                    messageMenuInfo6.Text = "Names";
	                messageMenuInfo6.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("NAMES " + _Element, _Element2);
                    });

                MenuItem messageMenuItem1 = new MenuItem();
                messageMenuItem1.Name = "MessageMenuItem1¦" + _Element;
                messageMenuItem1.Text = "Info";
                messageMenuItem1.MenuItems.AddRange(new MenuItem[] { messageMenuInfo1, messageMenuInfo2, messageMenuInfo3, messageMenuInfo4, messageMenuInfo5, messageMenuInfo6 });
                
                // others
                MenuItem messageMenuItem2 = new MenuItem();
                messageMenuItem2.Name = "MessageMenuItem2¦" + _Element;
                messageMenuItem2.Text = "-";

                // Moderate
                MenuItem messageMenuItem3 = new MenuItem();
                // Named plainly "Moderate" so RefreshChannelMenu can find it by key in the message
                // box's menu and fill it with the channel's mode toggles.
                messageMenuItem3.Name = "Moderate";
                messageMenuItem3.Text = "Moderate";
                
                // others
                MenuItem messageMenuItem4 = new MenuItem();
                messageMenuItem4.Name = "MessageMenuItem4¦" + _Element;
                messageMenuItem4.Text = "-";
    
                // Clear
                MenuItem messageMenuItem5 = new MenuItem();
                // Clear and Close carry the view name; in window mode the Close handler reads it
                // to find the form.
                messageMenuItem5.Name = _Element + "¦" + _Element2;
                messageMenuItem5.Text = "Clear";
	            messageMenuItem5.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                {
                    // Clearing goes through the command parser, with the view name as target.
                    mainForm.ParseOutput("/clear", _Element + "¦" + _Element2);
                });
    
                // others
                MenuItem messageMenuItem6 = new MenuItem();
                messageMenuItem6.Name = "MessageMenuItem6¦" + _Element;
                messageMenuItem6.Text = "-";

                // Close
                MenuItem messageMenuItem7 = new MenuItem();
                messageMenuItem7.Name = _Element + "¦" + _Element2;
                messageMenuItem7.Text = "Close";
                messageMenuItem7.Click += new EventHandler(MessagesMenu_CloseWindow);
                // Alt+F4 as a menu shortcut closes the view through the same handler as the Close
                // item.
                messageMenuItem7.Shortcut = Shortcut.AltF4;
                
                
                messageMenu = new ContextMenu();
                messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuItem1, messageMenuItem2, messageMenuItem3, messageMenuItem4, messageMenuItem5, messageMenuItem6, messageMenuItem7 });
                
            }
            else if (_Element.StartsWith("!"))
            {
                // Info
                    MenuItem messageMenuInfo1 = new MenuItem();
                    messageMenuInfo1.Name = "MessageMenuInfo1¦" + _Element;
                    messageMenuInfo1.Text = "Whois";
	                messageMenuInfo1.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        // Substring(1) drops the '!' so the raw line names the nick.
                        mainForm.serverControl.SendRaw("WHOIS " + _Element.Substring(1), _Element2);
                    });

                    MenuItem messageMenuInfo2 = new MenuItem();
                    messageMenuInfo2.Name = "MessageMenuInfo2¦" + _Element;
                    messageMenuInfo2.Text = "Who";
	                messageMenuInfo2.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("WHO " + _Element.Substring(1), _Element2);
                    });

                    MenuItem messageMenuInfo3 = new MenuItem();
                    messageMenuInfo3.Name = "MessageMenuInfo3¦" + _Element;
                    messageMenuInfo3.Text = "Whowas";
	                messageMenuInfo3.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                    {
                        mainForm.serverControl.SendRaw("WHOWAS " + _Element.Substring(1), _Element2);
                    });

                MenuItem messageMenuItem1 = new MenuItem();
                messageMenuItem1.Name = "MessageMenuItem1¦" + _Element;
                messageMenuItem1.Text = "Info";
                messageMenuItem1.MenuItems.AddRange(new MenuItem[] { messageMenuInfo1, messageMenuInfo2, messageMenuInfo3 });
                
                // others
                MenuItem messageMenuItem2 = new MenuItem();
                messageMenuItem2.Name = "MessageMenuItem2¦" + _Element;
                messageMenuItem2.Text = "-";

                // Clear
                MenuItem messageMenuItem5 = new MenuItem();
                messageMenuItem5.Name = _Element + "¦" + _Element2;
                messageMenuItem5.Text = "Clear";
	            messageMenuItem5.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                {
                    mainForm.ParseOutput("/clear", _Element + "¦" + _Element2);
                });
    
                // others
                MenuItem messageMenuItem6 = new MenuItem();
                messageMenuItem6.Name = "MessageMenuItem4¦" + _Element;
                messageMenuItem6.Text = "-";

                // Close
                MenuItem messageMenuItem7 = new MenuItem();
                messageMenuItem7.Name = _Element + "¦" + _Element2;
                messageMenuItem7.Text = "Close";
                messageMenuItem7.Click += new EventHandler(MessagesMenu_CloseWindow);
                messageMenuItem7.Shortcut = Shortcut.AltF4;

                
                messageMenu = new ContextMenu();
                messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuItem1, messageMenuItem2, messageMenuItem5, messageMenuItem6, messageMenuItem7 });
                
            }
            else
            {
                // Ping
                MenuItem messageMenuItem1 = new MenuItem();
                // The server view's Ping and Disconnect items carry the server name, which their
                // handlers read as the target.
                messageMenuItem1.Name = _Element2;
                messageMenuItem1.Text = "Ping";
                messageMenuItem1.Click += new EventHandler(MenuServer_Ping);
                
                // others
                MenuItem messageMenuItem2 = new MenuItem();
                messageMenuItem2.Name = "MessageMenuItem2¦" + _Element;
                messageMenuItem2.Text = "-";

                // Disconnect / Quit
                MenuItem messageMenuItem3 = new MenuItem();
                messageMenuItem3.Name = _Element2;
                messageMenuItem3.Text = "Disconnect";
                messageMenuItem3.Click += new EventHandler(MenuServer_Disconnect);
                
                // others
                MenuItem messageMenuItem4 = new MenuItem();
                messageMenuItem4.Name = "MessageMenuItem4¦" + _Element;
                messageMenuItem4.Text = "-";
    
                // Clear
                MenuItem messageMenuItem5 = new MenuItem();
                messageMenuItem5.Name = _Element;
                messageMenuItem5.Text = "Clear";
	            messageMenuItem5.Click += new EventHandler((System.Object sender, System.EventArgs e) =>
                {
                    mainForm.ParseOutput("/clear", _Element);
                });
    
                // others
                MenuItem messageMenuItem6 = new MenuItem();
                messageMenuItem6.Name = "MessageMenuItem6¦" + _Element;
                messageMenuItem6.Text = "-";

                // Close
                MenuItem messageMenuItem7 = new MenuItem();
                messageMenuItem7.Name = _Element;
                messageMenuItem7.Text = "Close";
                messageMenuItem7.Click += new EventHandler(MessagesMenu_CloseWindow);
                messageMenuItem7.Shortcut = Shortcut.AltF4;
                
                messageMenu = new ContextMenu();
                messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuItem1, messageMenuItem2, messageMenuItem3, messageMenuItem4, messageMenuItem5, messageMenuItem6, messageMenuItem7 });
            }

            // ======================================================
            // RICHTEXTBOX
            // ======================================================
            
                rtb = new System.Windows.Forms.RichTextBox();
                // The message box fills Panel1. It is read-only, detects links and opens them
                // through OpenLink, and a mouse release or key release in it sends focus back to
                // the input box.
                rtb.TabStop = false;
                rtb.BorderStyle = BorderStyle.None;
                rtb.Dock = System.Windows.Forms.DockStyle.Fill;
                rtb.Location = new System.Drawing.Point(3, 3);
                rtb.Padding = new Padding(5, 5, 5, 5);
                rtb.Name = "rtb¦" + _Element;
                rtb.Size = new System.Drawing.Size(267, 155);
                rtb.Text = "";
                rtb.DetectUrls = true;
                rtb.LinkClicked += new LinkClickedEventHandler(OpenLink);
                rtb.HideSelection = true;
                rtb.ReadOnly = true;
                rtb.BackColor = (Color)mainForm.Colors[22];
                rtb.ForeColor = (Color)mainForm.Colors[17];
                rtb.GotFocus += new EventHandler(Rtb_GotFocus);
                rtb.ContextMenu = messageMenu;
                rtb.MouseUp += new MouseEventHandler(Messages_MouseClick);
                rtb.KeyUp += new KeyEventHandler(Messages_KeyUp);

            // 
            // splitContainer
            // 
            tsc = new System.Windows.Forms.SplitContainer();
            // The split container sits at control index 0, with the message box in Panel1 and, for
            // channels, the user list in Panel2; server and private views collapse Panel2.
            tsc.TabStop = false;
            tsc.Dock = System.Windows.Forms.DockStyle.Fill;
            tsc.Location = new System.Drawing.Point(0, 0);
            tsc.Name = "sp¦" + _Element;
            tsc.Size = new System.Drawing.Size(292, 266);
            tsc.SplitterDistance = 224;
            tsc.Text = "";
            tsc.BorderStyle = BorderStyle.Fixed3D;
            tsc.Panel1.Controls.Add(rtb);
            
            if (isServer || _Element.StartsWith("!"))
            {
                tsc.Panel2Collapsed = true;
            }
            else
            {
                tsc.Panel2.Controls.Add(lsb);
                tsc.BackColor = (Color)mainForm.Colors[27];
                tsc.ForeColor = (Color)mainForm.Colors[28];
            }


            // Adding order fixes the control indexes every lookup relies on: 0 split container, 1
            // input box, 2 topic box, which server views lack.
            if (_UseTabs) 
            {
                tab.Controls.Add(tsc);
                tab.Controls.Add(txt);                
                if (!isServer)
                {
                    tab.Controls.Add(txt2);
                    
                    // ==================================================
            		// Let's try to add the tabs in the correct order
            		// ==================================================
            		bool isFound = false;
                    int lastInGroup = -1;
                    // Walks the tabs in order. A server tab whose name matches _Element2 starts
                    // its group. Each channel or private tab after it moves the insert point, and
                    // any other server tab ends the group. So the new tab lands after the last
                    // window of its own server. Example: [srvA, #a, srvB] with _Element2 srvA
                    // gives lastInGroup 1, and the tab is inserted at 2.
                    for (int i = 0; i < tabControl.TabPages.Count; i++)
                    {
	                    if (!tabControl.TabPages[i].Name.ToLower().StartsWith("#") && !tabControl.TabPages[i].Name.ToLower().StartsWith("!"))
	                    {
	                        if (tabControl.TabPages[i].Name.ToLower() == _Element2.ToLower())
	                        {
	                        	isFound = true;
	                        	lastInGroup = i;
	                        }
	                        else 
	                        {
	                        	isFound = false;
	                        }
	                    }
	                    else 
	                    {
	                        if (isFound)
	                        {
	                            lastInGroup = i;
	                        }
	                    }
                    }
                    if (lastInGroup != -1) 
                    {
                        tabControl.TabPages.Insert(lastInGroup + 1, tab);
                    }
                }
                else 
                {
                    // Server pages go at the end and start a new group for the insert scan above.
                    tabControl.TabPages.Add(tab);
                }

                // Fills a channel's Moderate submenu now that the view and its message box can be
                // found by name.
                RefreshChannelMenu(tab.Name);

                // The new view becomes the selected one.
                SetSelectedWindow(tab.Name);
            }
            else 
            {
                // Window mode adds a toolstrip button: a label with its own window menu, whose
                // items carry a name that the Menu_ handlers look up with GetWindowIndex to reach
                // the form.
                MenuItem iRestore = new MenuItem();
                iRestore.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iRestore.Text = "Restore";
                iRestore.Click += new EventHandler(Menu_RestoreWindow);

                MenuItem iMinimize = new MenuItem();
                iMinimize.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iMinimize.Text = "Minimize";
                iMinimize.Click += new EventHandler(Menu_MinimizeWindow);

                MenuItem iMaximize = new MenuItem();
                iMaximize.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iMaximize.Text = "Maximize";
                iMaximize.Click += new EventHandler(Menu_MaximizeWindow);

                MenuItem iSep1 = new MenuItem();
                iSep1.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iSep1.Text = "-";

                MenuItem iPrevious = new MenuItem();
                iPrevious.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iPrevious.Text = "Previous";
                iPrevious.Click += new EventHandler(Menu_PreviousWindow);

                MenuItem iNext = new MenuItem();
                iNext.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iNext.Text = "Next";
                iNext.Click += new EventHandler(Menu_NextWindow);

                MenuItem iSep2 = new MenuItem();
                iSep2.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iSep2.Text = "-";

                MenuItem iDock = new MenuItem();
                iDock.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iDock.Text = "Dock/Undock";
                iDock.Click += new EventHandler(Menu_DockWindow);

                MenuItem iSep3 = new MenuItem();
                iSep3.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iSep3.Text = "-";

                MenuItem iClose = new MenuItem();
                iClose.Name = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                iClose.Text = "Close";
                iClose.Click += new EventHandler(Menu_CloseWindow);

                ContextMenu windowMenu = new ContextMenu();
                windowMenu.MenuItems.AddRange(new MenuItem[] { iRestore, iMinimize, iMaximize, iSep1, iPrevious, iNext, iSep2, iDock, iSep3, iClose });
                windowMenu.Name = "Menu";


                Label label1 = new Label();
                label1.AutoSize = true;
                label1.Location = new Point(0, 0);
                label1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
                label1.ForeColor = (Color)mainForm.Colors[23];
                // A left click selects the view, or hides and shows it again when it is already
                // selected; see ChangeWindow.
                label1.MouseClick += new MouseEventHandler(ChangeWindow);
                label1.ContextMenu = windowMenu;
                label1.FlatStyle = FlatStyle.System;
                if (!isServer)
                {
                    label1.Font = new Font(mainForm.Font.FontFamily, mainForm.Font.Size, FontStyle.Regular, GraphicsUnit.Point);
                    label1.Name = _Element + "¦" + _Element2;
                    // Button text is cut to mainForm.NickMaxLength characters. Example: with 9 and
                    // nick "abcdefghijk" the label reads " abcdefghi"; a nick of exactly 9
                    // characters is kept whole.
                    if (iNick.Length > mainForm.NickMaxLength - 1)
                    {
                        label1.Text = " " + iNick.Substring(0, mainForm.NickMaxLength); 
                    }
                    else 
                    {
                        label1.Text = " " + iNick;
                    }
                }
                else 
                {
                    label1.Font = new Font(mainForm.Font.FontFamily, mainForm.Font.Size, FontStyle.Bold, GraphicsUnit.Point);
                    label1.Text = " Server";
                    label1.Name = _Element;
                }

                // The label is hosted in the toolstrip under the view's name, so
                // toolStrip1.Items[name] finds it later.
                ToolStripControlHost toolstrip = new ToolStripControlHost(label1);
                if (!isServer)
                {
                    toolstrip.Name = _Element + "¦" + _Element2;
                }
                else 
                {
                    toolstrip.Name = _Element;
                }
                
                // The form becomes an MDI child before its controls are added and before it is
                // shown.
                form.MdiParent = mainForm;
                form.Controls.Add(tsc);
                form.Controls.Add(txt);
                if (!isServer)
                {
                    form.Controls.Add(txt2);
                    // ==================================================
            		// Let's try to add the Label up to the correct place
            		// ==================================================
            		bool isFound = false;
                    int lastInGroup = -1;
                    // A grouping scan over the toolstrip buttons, skipping separators: once the
                    // button named like the server is seen, each later "#" or "!" button moves the
                    // insert point to itself.
                    for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++)
                    {
                    	if (mainForm.toolStrip1.Items[i].Name != "sep")
                    	{
	                        ToolStripControlHost lbl = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
    	                    if (lbl != null && lbl.Control != null)
        	                {
            	                Label tab2 = (Label)lbl.Control;
                	            if (tab2 != null)
                    	        {
                        	        if (tab2.Name.StartsWith("#") || tab2.Name.StartsWith("!"))
                                	{
                                		if (isFound)
                                    	{
                                   		    lastInGroup = i;
                                    	}
                                	}
	                                else 
    	                            {
        	                            if (tab2.Name.ToLower() == _Element2.ToLower())
            	                        {
                	                        isFound = true;
                    	                    lastInGroup = i;
                        	            }
    	                            }
        	                    }
            	                tab2 = null;
                	        }
                    	}
                    }
                    if (lastInGroup != -1) 
                    {
                        // The form goes into Windows and the button into the toolstrip at the same
                        // index: just after the last matching button when that index is within
                        // Windows, else at that button's index.
                        if (lastInGroup + 1 <= Windows.Count)
                        {
                            Windows.Insert(lastInGroup + 1, form);
                            mainForm.toolStrip1.Items.Insert(lastInGroup + 1, toolstrip);
                        }
                        else 
                        {
                            Windows.Insert(lastInGroup, form);
                            mainForm.toolStrip1.Items.Insert(lastInGroup, toolstrip);
                        }
                    }
                    else 
                    {
                        // No button for the server was found, so the view goes at the end.
                        Windows.Add(form);
                        mainForm.toolStrip1.Items.Add(toolstrip);
                    }
                }
                else 
                {
                	// I just add.
                    Windows.Add(form);
                    mainForm.toolStrip1.Items.Add(toolstrip);
                }  

                form.Show();

                // The first form added becomes ActiveWindow.
                if (Windows.Count == 1) ActiveWindow = form.Name;

                RefreshChannelMenu(form.Name);
            
                SetSelectedWindow(form.Name);
            }
        }
        
        /// <summary>
        /// Remove window using the given name
        /// </summary>
        /// <param name="_Name">Name of the window to remove</param>
        public void RemoveWindow(string _Name)
        {
            // Drops the view's stored messages, history and channel state by the name as given, in
            // either layout; the page and form lookups below ignore case.
            if (mainForm.History.ContainsKey(_Name)) mainForm.History.Remove(_Name);
            if (mainForm.Messages.ContainsKey(_Name)) mainForm.Messages.Remove(_Name);
            if (_Name.StartsWith("#")) 
            {
                if (mainForm.Channels.ContainsKey(_Name)) 
                {
                    mainForm.Channels.Remove(_Name);
                }
            }

            if (mainForm.UseTabs)
            {
                // Get the previous objects number before removing the new one
                int num = 0;
                // Finds the index before the removed page so that neighbour can be selected after.
                // Example: removing the page at 3 selects the new page 2. Removing page 0 leaves
                // num at -1 and the choice to the TabControl; with no match num stays 0 and the
                // first page is selected.
                for (int i = 0; i < tabControl.TabCount; i++)
                {
                    if (tabControl.TabPages[i].Name.ToLower() == _Name.ToLower())
                    {
                        num = i - 1;
                    }
                }

                // remove tab
                tabControl.TabPages.Remove(tabControl.TabPages[_Name]);

                // select previous window
                if (num > -1 && num < tabControl.TabPages.Count)
                {
                    tabControl.SelectedTab = tabControl.TabPages[num];
                }
            }
            else
            {
                // Window mode takes out the toolstrip button first, along with a server's
                // separator, then the form.
                RemoveStripItem(_Name.ToLower());
                int num = GetWindowIndex(_Name.ToLower());
                if (num > -1 && num < Windows.Count)
                {
                    Form form = (Form)Windows[num];
                    // The form can already be disposing when this call comes from its own Disposed
                    // handler, through CloseWindow. It is not disposed a second time (Mono reports
                    // that state as IsDisposed).
                    if (form != null && !form.Disposing && !form.IsDisposed)
                    {
                        form.Dispose();
                    }
                    // Checked again because disposing the form can run handlers that change
                    // Windows: CloseWindow's own RemoveWindow may have taken the form out already.
                    if (num < Windows.Count && Windows[num] == form)
                    {
                        Windows.RemoveAt(num);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Removes the toolstrip item using the name
        /// </summary>
        /// <param name="_Name">Name of toolstrip item</param>
        private void RemoveStripItem(string _Name)
        {
            {
                // Disposes each toolstrip button whose name matches ignoring case; separators are
                // skipped by name, and a server button also takes the separator just before it.
                for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++)
                {
                    if (mainForm.toolStrip1.Items[i].Name != "sep")
                    {
                        ToolStripControlHost lbl = (System.Windows.Forms.ToolStripControlHost)mainForm.toolStrip1.Items[i];
                        if (lbl != null && lbl.Name.ToLower() == _Name.ToLower())
                        {
                            if (!lbl.Name.StartsWith("#") && !lbl.Name.StartsWith("!") && i > 0 && mainForm.toolStrip1.Items[i - 1].Name == "sep")
                            {
                                // A separator before a server button goes with it. Disposing it
                                // removes it from the collection, so the later items shift down
                                // by one.
                                mainForm.toolStrip1.Items[i - 1].Dispose();
                            }
                            lbl.Dispose();
                        }
                        lbl = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of windows currently in use
        /// </summary>
        /// <returns>Number of windows</returns>
        public int GetWindowCount()
        {
            // Tab mode counts pages and gives -1 before InitTabs; window mode counts the forms in
            // Windows.
            if (mainForm.UseTabs)
            {
                if (tabControl != null)
                {
                    return tabControl.TabPages.Count;
                }
                else
                {
                    return -1;
                }
            }
            
            return Windows.Count;
        }

        /// <summary>
        /// Returns the window text using the specific number
        /// </summary>
        /// <param name="_Num">Number</param>
        /// <returns>window text</returns>
        public string GetWindowText(int _Num)
        {
            // Both overloads give null for a position or name with no view; tab text includes the
            // leading space AddWindow puts there.
            if (mainForm.UseTabs)
            {
                if (_Num > -1 && _Num < tabControl.TabPages.Count)
                {
                    return tabControl.TabPages[_Num].Text;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                string output = null;
               if (_Num > -1 && _Num < Windows.Count)
                {
                    Form form = (Form)Windows[_Num];
                    if (form != null)
                    {
                        output = form.Text;
                    }
                }
               return output;
            }
        }

        /// <summary>
        /// Returns the window text using the window name
        /// </summary>
        /// <param name="_Name">Name of window</param>
        /// <returns>Window text</returns>
        public string GetWindowText(string _Name)
        {
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    return tabControl.TabPages[_Name].Text;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                string output = null;
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        output = form.Text;
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// Sets the window text using the object name
        /// </summary>
        /// <param name="_Name">Name of window</param>
        /// <param name="_Text">text to change to</param>
        /// <param name="_Button">window buttong</param>
        public void SetWindowText(string _Name, string _Text, bool _Button)
        {
            // Tab mode cuts the text to NickMaxLength and adds a leading space. Window mode sets
            // the full text as the form title and, only when _Button is set, the cut text on the
            // toolstrip label. Example: with 9, "#a-long-channel" on a tab reads " #a-long-c".
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    if (_Text.Length > mainForm.NickMaxLength - 1)
                    {
                        tabControl.TabPages[_Name].Text = " " + _Text.Substring(0, mainForm.NickMaxLength);
                    }
                    else 
                    {
                        tabControl.TabPages[_Name].Text = " " + _Text;
                    }
                }
                return;
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        if (_Button)
                        {
                            ToolStripControlHost item = (ToolStripControlHost)mainForm.toolStrip1.Items[_Name];
                            if (item != null && item.Control != null)
                            {
                                Label tab = (Label)item.Control;
                                if (tab != null)
                                {
                                    if (_Text.Length > mainForm.NickMaxLength - 1)
                                    {
                                        tab.Text = " " + _Text.Substring(0, mainForm.NickMaxLength);
                                    }
                                    else 
                                    {
                                        tab.Text = " " + _Text;
                                    }
                                }
                                tab = null;
                            }
                            item = null;
                        }
                        form.Text = _Text;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the object name
        /// </summary>
        /// <param name="_Name">Old name</param>
        /// <param name="_newName">New name</param>
        public void SetWindowName(string _Name, string _newName)
        {
            // Tab mode renames the page. Window mode renames the label and its toolstrip host,
            // both found by the old name, and then the form, so later lookups must use the new
            // name.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    tabControl.TabPages[_Name].Name = _newName;
                }
                return;
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        ToolStripControlHost item = (ToolStripControlHost)mainForm.toolStrip1.Items[_Name];
                        if (item != null && item.Control != null)
                        {
                            Label tab = (Label)item.Control;
                            if (tab != null)
                            {
                                tab.Name = _newName;
                                item.Name = _newName;
                            }
                            tab = null;
                        }
                        item = null;
                        form.Name = _newName;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the window forecolor from the window number
        /// </summary>
        /// <param name="_Num">Window number</param>
        /// <returns>Window color</returns>
        public Color GetWindowForeColor(int _Num)
        {
            // An empty Color comes back when there is no such view. In window mode the number is a
            // toolstrip item index, which counts separators too, and not a Windows index.
            Color mcolor = new Color();
            if (mainForm.UseTabs)
            {
                if (_Num > -1 && _Num < tabControl.TabPages.Count)
                {
                    mcolor = tabControl.TabPages[_Num].ForeColor;
                }
            }
            else
            {
                if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count)
                {
                    mcolor = mainForm.toolStrip1.Items[_Num].ForeColor;
                }
            }
            return mcolor;
        }

        /// <summary>
        /// Returns the window forecolor from the window name
        /// </summary>
        /// <param name="_Name">Name of window</param>
        /// <returns>Window color</returns>
        public Color GetWindowForeColor(string _Name)
        {
            // Looks the name up as a page key or toolstrip item key; ChangeFocus and ChangeWindow
            // compare the result with Colors[23].
            Color mcolor = new Color();
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    mcolor = tabControl.TabPages[_Name].ForeColor;
                }
            }
            else
            {
                if (mainForm.toolStrip1.Items.ContainsKey(_Name))
                {
                    mcolor = mainForm.toolStrip1.Items[_Name].ForeColor;
                }
            }
            return mcolor;
        }

        /// <summary>
        /// Sets the forecolor of the window using the given color and window number
        /// </summary>
        /// <param name="_Color">Color</param>
        /// <param name="_Num">Window number</param>
        public void SetWindowForeColor(Color _Color, int _Num)
        {
            // A page's ForeColor is what TabControl_DrawItem paints its tab text with; in window
            // mode the number is again a toolstrip item index.
            if (mainForm.UseTabs)
            {
                if (_Num > -1 && _Num < tabControl.TabPages.Count)
                {
                    tabControl.TabPages[_Num].ForeColor = _Color;
                }
            }
            else
            {
                if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count)
                {
                    mainForm.toolStrip1.Items[_Num].ForeColor = _Color;
                }
            }
        }

        /// <summary>
        /// Sets the forecolor of the window using the given color and window name
        /// </summary>
        /// <param name="_Color">Color</param>
        /// <param name="_Name">Window name</param>
        public void SetWindowForeColor(Color _Color, string _Name)
        { 
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    tabControl.TabPages[_Name].ForeColor = _Color;
                }
            }
            else
            {
                if (mainForm.toolStrip1.Items.ContainsKey(_Name))
                {
                    mainForm.toolStrip1.Items[_Name].ForeColor = _Color;
                }
            }
        }

        /// <summary>
        /// Gets the selected object name
        /// </summary>
        /// <returns>Selected object name</returns>
        public string GetSelectedWindow()
        {
            if (mainForm.UseTabs)
            {
                // SelectedTab is null when there are no pages, and tabControl is null before
                // InitTabs; the catch turns either exception into null.
                try
                {
                    return tabControl.SelectedTab.Name;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                // Window mode returns the recorded ActiveWindow, falling back to the first form's
                // name and recording it; null when there are no forms.
                if (ActiveWindow == null)
                {
                    if (Windows.Count > 0)
                    {
                        Form form = (Form)Windows[0];
                        if (form != null)
                        {
                            ActiveWindow = form.Name;
                        }
                    }
                }
                return ActiveWindow;
            }
        }

        /// <summary>
        /// Sets the selected window to the given name
        /// </summary>
        /// <param name="_Name">Name of window to select</param>
        public void SetSelectedWindow(string _Name)
        {
            // Tab mode selects the page, which raises SelectedIndexChanged and so ChangeFocus when
            // the selection changes. Window mode shows a hidden form through ShowHiddenForm,
            // restores a minimized one and activates it, which runs ChangeFocus through the
            // Activated event.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name))
                {
                    tabControl.SelectedTab = tabControl.TabPages[_Name];
                }
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        if (!form.Visible)
                        {
                            ShowHiddenForm(form);
                        }
                        if (form.WindowState == FormWindowState.Minimized)
                        {
                            form.WindowState = FormWindowState.Normal;
                        }
                        form.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected window using the window number
        /// </summary>
        /// <param name="_Num">Window number</param>
        public void SetSelectedWindow(int _Num)
        {
            // The same as the name overload, with the view picked by position in the page list or
            // in Windows.
            if (mainForm.UseTabs)
            {
                if (_Num > -1 && _Num < tabControl.TabPages.Count)
                {
                    tabControl.SelectedTab = tabControl.TabPages[_Num];
                }
            }
            else
            {
                if (_Num > -1 && _Num < Windows.Count)
                {
                    Form form = (Form)Windows[_Num];
                    if (form != null)
                    {
                        if (!form.Visible)
                        {
                            ShowHiddenForm(form);
                        }
                        if (form.WindowState == FormWindowState.Minimized)
                        {
                            form.WindowState = FormWindowState.Normal;
                        }
                        form.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the inputtextbox instance using the object name
        /// </summary>
        /// <param name="_Name">Name of object</param>
        /// <returns>TextBox instance</returns>
        public TextBox GetInputTextBox(string _Name)
        {
            // Relies on AddWindow's order: the input box is control 1 of the page or form; null
            // when the view is missing or has fewer controls.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 1)
                {
                    return (TextBox)tabControl.TabPages[_Name].Controls[1];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null && form.Controls.Count > 1)
                    {
                        return (TextBox)form.Controls[1];
                    }
                    else 
                    {
                        return null;
                    }
                }
                else 
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the topictextbox instance using the object name
        /// </summary>
        /// <param name="_Name">Name of object</param>
        /// <returns>TextBox instance</returns>
        public TextBox GetTopicTextBox(string _Name)
        {
            // The topic box is control 2, so server views, which have none, give null.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 2)
                {
                    return (TextBox)tabControl.TabPages[_Name].Controls[2];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null && form.Controls.Count > 2)
                    {
                        return (TextBox)form.Controls[2];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the richtextbox instance of from the given name
        /// </summary>
        /// <param name="_Name">Name of object</param>
        /// <returns>richtextbox instance</returns>
        public RichTextBox GetRichTextBox(string _Name)
        {
            // The message box is the first control in Panel1 of the split container at index 0.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0)
                {
                    SplitContainer sc = (SplitContainer)tabControl.TabPages[_Name].Controls[0];
                    if (sc.Panel1.Controls.Count > 0) 
                    {
                        return (RichTextBox)sc.Panel1.Controls[0];
                    }
                    else 
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null && form.Controls.Count > 0)
                    {
                        SplitContainer sc = (SplitContainer)form.Controls[0];
                        if (sc.Panel1.Controls.Count > 0) 
                        {
                            return (RichTextBox)sc.Panel1.Controls[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the listbox instance using the given name
        /// </summary>
        /// <param name="_Name">Name of object</param>
        /// <returns>Listbox instance</returns>
        public ListBox GetListBox(string _Name)
        {
            {
                // The user list is the first control in Panel2; server and private views, whose
                // Panel2 stays empty, give null.
                if (mainForm.UseTabs)
                {
                    if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0)
                    {
                        SplitContainer sc = (SplitContainer)tabControl.TabPages[_Name].Controls[0];
                        if (sc.Panel2.Controls.Count > 0) 
                        {
                            return (ListBox)sc.Panel2.Controls[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    int num = GetWindowIndex(_Name);
                    if (num > -1)
                    {
                        Form form = (Form)Windows[num];
                        if (form != null && form.Controls.Count > 0)
                        {
                            SplitContainer sc = (SplitContainer)form.Controls[0];
                            if (sc.Panel2.Controls.Count > 0) 
                            {
                                return (ListBox)sc.Panel2.Controls[0];
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the SplitContainer instance using the given name
        /// </summary>
        /// <param name="_Name">Name of object</param>
        /// <returns>SplitContainer instance</returns>
        public SplitContainer GetSplitContainer(string _Name)
        {
            // Control 0 of each view is its split container; null when the view is missing or
            // empty.
            if (mainForm.UseTabs)
            {
                if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0)
                {
                    return (SplitContainer)tabControl.TabPages[_Name].Controls[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null && form.Controls.Count > 0)
                    {
                        return (SplitContainer)form.Controls[0];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Checks if a window is available using the object name
        /// </summary>
        /// <param name="_Name">Name</param>
        /// <returns>true or false</returns>
        public bool CheckWindow(string _Name)
        {
            if (mainForm.UseTabs)
            {
                // In tab mode the page key lookup is used. In window mode the lookup is
                // GetWindowIndex, which ignores case.
                return tabControl.TabPages.ContainsKey(_Name);
            }
            else
            {
                int num = GetWindowIndex(_Name);
                if (num > -1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Refreshes windows
        /// </summary>
        public void WindowRefresh()
        {
            // We may need to refresh the windows if the tabs are changed.
            if (mainForm.UseTabs) tabControl.Refresh();
        }

        /// <summary>
        /// Return window name from the window number
        /// </summary>
        /// <param name="_Num">Window number</param>
        /// <returns>Window name</returns>
        public string GetWindowFromInt(int _Num)
        {
            // Maps a position to a view name: page order in tab mode, Windows order in window
            // mode; null when out of range.
            if (mainForm.UseTabs)
            {
                if (_Num > -1 && _Num < tabControl.TabPages.Count)
                {
                    return tabControl.TabPages[_Num].Name;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (_Num > -1 && _Num < Windows.Count)
                {
                    Form form = (Form)Windows[_Num];
                    return form.Name;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Attaches and Detaches Windows
        /// </summary>
        /// <param name="_Name">Window name</param>
        public void AttachDetachWindow(string _Name)
        {
            if (mainForm.UseTabs)
            {
                // You can't detach whist using tabs instead of the toolstrip.
                // Do not use the WindowMenu
                return;
            }
            // A form without an MDI parent is docked again: hidden, taken off the taskbar and
            // parented to the main form. A docked one is first made visible and not minimized,
            // then hidden and detached as a top-level form with a taskbar entry.
            int num = GetWindowIndex(_Name);
            if (num > -1)
            {
                Form form = (Form)Windows[num];
                if (form != null)
                {
                    if (form.MdiParent == null)
                    {
                        form.Visible = false;
                        form.ShowInTaskbar = false;
                        form.MdiParent = mainForm;
                    }
                    else
                    {
                        if (!form.Visible)
                        {
                            form.Visible = true;
                        }
                        if (form.WindowState == FormWindowState.Minimized)
                        {
                            form.WindowState = FormWindowState.Normal;
                        }
                        form.Visible = false;
                        // Mono keeps the handlers that the form's MDI window manager put on it, and
                        // they throw once it has no MDI parent (when it is shown, moved, resized or
                        // retitled), so they are taken off first. Windows has no such field.
                        FieldInfo managerField = typeof(Form).GetField("window_manager", BindingFlags.Instance | BindingFlags.NonPublic);
                        object manager = (managerField != null) ? managerField.GetValue(form) : null;
                        // Pairs of event name and handler method name, hence the step of 2; when
                        // the field does not exist, manager is null and the loop does not run.
                        // Example: the first pair takes the handler method FormClosed off the
                        // Closed event.
                        string[] handlers = { "Closed", "FormClosed", "TextChanged", "FormTextChangedHandler", "SizeChanged", "FormSizeChangedHandler", "LocationChanged", "FormLocationChangedHandler", "VisibleChanged", "FormVisibleChangedHandler" };
                        for (int i = 0; manager != null && i < handlers.Length; i += 2)
                        {
                            EventInfo handler = typeof(Form).GetEvent(handlers[i]);
                            handler.RemoveEventHandler(form, Delegate.CreateDelegate(handler.EventHandlerType, manager, handlers[i + 1]));
                        }
                        form.ShowInTaskbar = true;
                        form.MdiParent = null;
                    }
                    // The form changes parent hidden and is shown again after: under Mono a box
                    // that had the focus while its window was made anew takes no keys after, and
                    // the message box made anew has lost its colours, so it is drawn again.
                    form.Visible = true;
                    mainForm.RefreshMessages(form.Name);
                }
            }
        }

        /// <summary>
        /// Convert Tickboxes to topicbox
        /// </summary>
        /// <param name="_ShowTopic">True or false</param>
        public void ConvertTopic(bool _ShowTopic)
        {
            // Moves topics between the title and the topic box of each channel and private form.
            // It walks Windows only, so it serves window mode. Showing: "#chat - hello" becomes
            // title "#chat" with "hello" in the shown box; a title without " - " keeps its text
            // and the box keeps what it had.
            if (_ShowTopic)
            {
                int idx = -1;
                // Show Topic
                for (int i = 0; i < Windows.Count; i++)
                {
                    Form form = (Form)Windows[i];
                    if (form != null)
                    {
                        if (form.Name.StartsWith("#") || form.Name.StartsWith("!"))
                        {
                            idx = form.Text.IndexOf(" - ");
                            if (form.Controls.Count > 2)
                            {
                                TextBox topic = (TextBox)form.Controls[2];
                                if (topic != null)
                                {
                                    if (idx > -1) 
                                    {
                                        topic.Text = form.Text.Substring(idx + 3);
                                    }
                                    topic.Visible = true;
                                }
                                topic = null;
                            }
                            if (idx > -1)
                            {
                                form.Text = form.Text.Substring(0, idx);
                            }
                        }
                    }
                    idx = -1;
                    form = null;
                }
            }
            else
            {
                // Store Topic
                for (int i = 0; i < Windows.Count; i++)
                {
                    Form form = (Form)Windows[i];
                    if (form != null)
                    {
                        if (form.Name.StartsWith("#") || form.Name.StartsWith("!"))
                        {
                            if (form.Controls.Count > 2)
                            {
                                TextBox topic = (TextBox)form.Controls[2];
                                if (topic != null)
                                {
                                    // Hide topic and store
                                    topic.Visible = false;
                                    form.Text = form.Text + " - " + topic.Text;
                                    topic.Text = "";
                                }
                                topic = null;
                            }
                        }
                    }
                    form = null;
                }
            }
        }

        /// <summary>
        /// Looks up the window to flash in the taskbar; no flashing is done
        /// </summary>
        /// <param name="_Name">Name of window</param>
        public void FlashWindow(string _Name)
        {
            int num = GetWindowIndex(_Name);
            if (num > -1)
            {
                Form form = (Form)Windows[num];
            }
        }

        /// <summary>
        /// Refresh the channel mode controls
        /// </summary>
        /// <param name="_Name">Name of channel</param>
        public void RefreshChannelMenu(string _Name)
        {
            // Rebuilds the Moderate submenu of a channel view's message menu from its
            // ChannelControl; views with no ChannelControl are left as they are. Each toggle holds
            // channel¦server in its name and the mode letter in Tag for ChannelMenu_Click, and is
            // checked when that mode is on.
            if (CheckWindow(_Name))
            {
                RichTextBox rtb = GetRichTextBox(_Name);
                if (rtb != null)
                {
                    ChannelControl cc = mainForm.Channel(_Name);
                    if (cc != null)
                    {
                        // Remove first then add
                        MenuItem menuModerate = rtb.ContextMenu.MenuItems["Moderate"];
                        // Clearing first keeps repeated refreshes from stacking duplicate toggles.
                        menuModerate.MenuItems.Clear();

                        MenuItem messageMenuMod1 = new MenuItem();
                        messageMenuMod1.Name = cc.Name + "¦" + cc.Server;
                        messageMenuMod1.Text = "Moderated";
                        messageMenuMod1.Checked = cc.IsModerated;
                        messageMenuMod1.Tag = "m";
                        messageMenuMod1.Click += new EventHandler(ChannelMenu_Click);

                        MenuItem messageMenuMod2 = new MenuItem();
                        messageMenuMod2.Name = "MessageMenuMod2¦" + cc.Name;
                        messageMenuMod2.Text = "-";

                        MenuItem messageMenuMod3 = new MenuItem();
                        messageMenuMod3.Name = cc.Name + "¦" + cc.Server;
                        messageMenuMod3.Text = "Invite Only";
                        messageMenuMod3.Checked = cc.IsInviteOnly;
                        messageMenuMod3.Tag = "i";
                        messageMenuMod3.Click += new EventHandler(ChannelMenu_Click);

                        MenuItem messageMenuMod4 = new MenuItem();
                        messageMenuMod4.Name = "MessageMenuMod4¦" + cc.Name;
                        messageMenuMod4.Text = "-";

                        MenuItem messageMenuMod5 = new MenuItem();
                        messageMenuMod5.Name = cc.Name + "¦" + cc.Server;
                        messageMenuMod5.Text = "Private";
                        messageMenuMod5.Checked = cc.IsPrivate;
                        messageMenuMod5.Tag = "p";
                        messageMenuMod5.Click += new EventHandler(ChannelMenu_Click);

                        MenuItem messageMenuMod6 = new MenuItem();
                        messageMenuMod6.Name = "MessageMenuMod6¦" + cc.Name;
                        messageMenuMod6.Text = "-";

                        MenuItem messageMenuMod7 = new MenuItem();
                        messageMenuMod7.Name = cc.Name + "¦" + cc.Server;
                        messageMenuMod7.Text = "Secret";
                        messageMenuMod7.Checked = cc.IsSecret;
                        messageMenuMod7.Tag = "s";
                        messageMenuMod7.Click += new EventHandler(ChannelMenu_Click);

                        MenuItem messageMenuMod8 = new MenuItem();
                        messageMenuMod8.Name = "MessageMenuMod8¦" + cc.Name;
                        messageMenuMod8.Text = "-";

                        MenuItem messageMenuMod9 = new MenuItem();
                        messageMenuMod9.Name = cc.Name + "¦" + cc.Server;
                        messageMenuMod9.Text = "Only ops set Topic";
                        messageMenuMod9.Checked = cc.OnlyOpsSetTopic;
                        messageMenuMod9.Tag = "t";
                        messageMenuMod9.Click += new EventHandler(ChannelMenu_Click);

                        menuModerate.MenuItems.AddRange(new MenuItem[] { messageMenuMod1, messageMenuMod2, messageMenuMod3, messageMenuMod4, messageMenuMod5, messageMenuMod6, messageMenuMod7, messageMenuMod8, messageMenuMod9 });
                    }
                    cc = null;
                }
            }
        }
        
        #region ===| EVENT HANDLERS |==================================

        /// <summary>
        /// Draw the tabs in the correct color.
        /// </summary>
        /// <param name="_Sender">Object</param>
        /// <param name="_e">Event arguments</param>
        private void TabControl_DrawItem(object _Sender, DrawItemEventArgs _e)
        {
            // Each DrawItem call paints the text of every tab into its own rectangle with that
            // page's ForeColor, so colour changes on pages show in the tab strip.
            for (int i = 0; i < tabControl.TabCount; i++)
            {
                using (SolidBrush brush = new SolidBrush(tabControl.TabPages[i].ForeColor))
                {
                    _e.Graphics.DrawString(tabControl.TabPages[i].Text,
                    tabControl.TabPages[i].Font, brush,
                    tabControl.GetTabRect(i), StringFormat.GenericDefault);
                }
            }
        }

        /// <summary>
        /// Used to stop tab key going any further than the input box
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void TextBox_Pressed(Object Sender, KeyPressEventArgs e)
        {
            // Marking a tab character handled keeps it from being typed, while AcceptsTab keeps
            // the key from moving focus off the input box.
            if (e.KeyChar == '\t')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Topic changed
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        void TopicChanged(Object Sender, EventArgs e)
        {
            // Sender is the ChannelControl whose topic changed. In window mode with topics hidden
            // the topic goes into the form title as "NiceName - topic", but not onto the button;
            // otherwise into the topic box, with Modified cleared.
            ChannelControl cc = (ChannelControl)Sender;
            if (cc != null)
            {
                if (!mainForm.UseTabs && !mainForm.ShowTopic) 
                {
                    SetWindowText(cc.Name + "¦" + cc.Server, cc.NiceName + " - " + cc.Topic, false);
                    return;
                }
                TextBox topic = GetTopicTextBox(cc.Name + "¦" + cc.Server);
                if (topic != null)
                {
                    topic.Text = cc.Topic;
                    topic.Modified = false;
                }
                topic = null;
            }
        }

        /// <summary>
        /// Closes a tab
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void CloseTab(Object Sender, EventArgs e)
        {
            // Acts on the selected view. A channel is parted with the message "Closing window" and
            // removed, and a private view is just removed. A server is disconnected if connected;
            // closing the last view disposes the main form instead of removing the page.
            string Output = GetSelectedWindow();
            if (Output != null)
            {
                if (Output.StartsWith("#"))
                {
                    // Channel view names read "#chan¦server", so element 0 is the channel and
                    // element 1 the server for SendRaw.
                    string[] cElement = Output.Split('¦');
                    mainForm.serverControl.SendRaw("PART " + cElement[0] + " :Closing window", cElement[1]);
                    RemoveWindow(Output);
                }
                else if (Output.StartsWith("!"))
                {
                    RemoveWindow(Output);
                }
                else 
                {
                    if (mainForm.serverControl.IsConnected(Output)) 
                    {
                        mainForm.serverControl.Disconnect(Output, mainForm.DefaultQuitMsg);
                    }

                    if (GetWindowCount() <= 1) 
                    {
                        mainForm.Dispose();
                    }
                    else
                    {
                        RemoveWindow(Output);
                    }
                }
            }
        }

        /// <summary>
        /// Manager closing the form when it should be closed
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void CloseWindow(Object Sender, EventArgs e)
        {
            // Runs on a form's Disposed event and does for window mode what CloseTab does for
            // tabs. It does nothing during an interface switch, when forms are disposed only to be
            // rebuilt.
            if (!mainForm.InterFaceChange)
            {
                Form form = (Form)Sender;
                // Mono raises Disposed twice when a form is closed; the second time its window is
                // gone already.
                if (form != null && CheckWindow(form.Name))
                {
                    string Name = form.Name;
                    string[] cElement = Name.Split('¦');
                    string serverName = null;

                    // A channel or private name gives the server after '¦'; a server window's name
                    // is itself the server.
                    if (cElement.Length == 2)
                    {
                        serverName = cElement[1];
                    }
                    else
                    {
                        serverName = cElement[0];
                    }

                    // The window goes whether or not its server is connected; only the PART and
                    // the disconnect need the connection.
                    if (Name != null)
                    {
                        if (Name.StartsWith("#"))
                        {
                            mainForm.serverControl.SendRaw("PART " + cElement[0] + " :Closing window", cElement[1]);
                            RemoveWindow(Name);
                        }
                        else if (Name.StartsWith("!"))
                        {
                            RemoveWindow(Name);
                        }
                        else 
                        {
                            if (mainForm.serverControl.IsConnected(serverName)) 
                            {
                                mainForm.serverControl.Disconnect(serverName, mainForm.DefaultQuitMsg);
                            }
                            
                            if (GetWindowCount() <= 1) 
                            {
                                mainForm.Dispose();
                            }
                            else 
                            {
                                RemoveWindow(Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the focus is changed
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        public void ChangeFocus(Object Sender, EventArgs e)
        {
            // Handles form activation in window mode and page selection in tab mode. Window mode
            // records the form as ActiveWindow, gives only its button the sunken border and
            // scrolls its message box to the end. Both modes then set the view back to the normal
            // colour and focus its input box.
            string active = null;

            if (!mainForm.InterFaceChange)
            {
                if (!mainForm.UseTabs)
                {
                    Form form = (Form)Sender;
                    if (form != null)
                    {
                        active = form.Name;
                        ActiveWindow = form.Name;
                        for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++)
                        {
                            if (mainForm.toolStrip1.Items[i].Name != "sep")
                            {
                                ToolStripControlHost tsch = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                                if (tsch != null && tsch.Control != null)
                                {
                                    Label tb = (Label)tsch.Control;
                                    if (tb != null)
                                    {
                                        if (tb.Name.ToLower() == form.Name.ToLower())
                                        {
                                            tb.BorderStyle = BorderStyle.Fixed3D;
                                        }
                                        else
                                        {
                                            tb.BorderStyle = BorderStyle.None;
                                        }
                                    }
                                    tb = null;
                                }
                                tsch = null;
                            }
                        }

                        RichTextBox rtb = GetRichTextBox(form.Name);
                        if (rtb != null)
                        {
                            int minpos, maxpos;
                            // The scroll target is the range maximum less the box height plus 12,
                            // so the end of the text shows. Example: maxpos 1000 and height 300
                            // give y 712.
                            GetScrollRange(rtb.Handle, SB_VERT, out minpos, out maxpos);
                            SendMessage(rtb.Handle, EM_SETSCROLLPOS, 0, new WindowControl.POINT(0, maxpos - rtb.Height + 12));
                        }
                        rtb = null;
                    }
                }

                // In tab mode no form is passed, so the selected page names the view.
                if (active == null)
                {
                    active = GetSelectedWindow();
                }

                if (active != null)
                {
                    if (GetWindowForeColor(active) != (Color)mainForm.Colors[23])
                    {
                        SetWindowForeColor((Color)mainForm.Colors[23], active);
                    }

                    TextBox tb = GetInputTextBox(active);
                    if (tb != null)
                    {
                        tb.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// When a window is changed.
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void ChangeWindow(Object Sender, MouseEventArgs e)
        {
            // Check if mouse event left. This is to left mouse click only.
            if (e.Button == MouseButtons.Left)
            {
                Label label = (Label)Sender;
                if (label != null)
                {
                    // Clicking the button of the view already selected toggles it: a hidden form
                    // is shown again and a visible one hidden. Any other button selects its view.
                    if (label.Name == GetSelectedWindow())
                    {
                        int num = GetWindowIndex(label.Name);
                        if (num > -1)
                        {
                            Form form = (Form)Windows[num];
                            if (form != null)
                            {
                                if (!form.Visible)
                                {
                                    ShowHiddenForm(form);
                                }
                                else
                                {
                                    form.Visible = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        SetSelectedWindow(label.Name);
                    }

                    // The clicked view is set back to the normal colour Colors[23].
                    if (GetWindowForeColor(label.Name) != (Color)mainForm.Colors[23])
                    {
                        SetWindowForeColor((Color)mainForm.Colors[23], label.Name);
                    }
                }
                else
                {
                    MessageBox.Show("BUG2");
                }
            }
        }

        /// <summary>
        /// Open a link in a default or custom browser
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void OpenLink(Object Sender, LinkClickedEventArgs e)
        {
            // Only links GetLinkUri accepts are opened; AbsoluteUri gives the parsed, normalised
            // address.
            Uri link = GetLinkUri(e.LinkText);
            if (link == null)
            {
                return;
            }
            string linkText = link.AbsoluteUri;

            // Default Browser
            if (mainForm.OpenLinksDefault)
            {
                Process.Start(linkText);
                return;
            }

            // Specific Browser
            if (File.Exists(mainForm.LinksBrowser))
            {
                // The configured browser program is used when its file exists, with the address as
                // its argument; otherwise the system handler for the address is used.
                Process.Start(mainForm.LinksBrowser, linkText);
            }
            else
            {
                // Default Browser
                Process.Start(linkText);
            }
        }

        /// <summary>
        /// Parses link text into a web or mail address
        /// </summary>
        /// <param name="_LinkText">Link text</param>
        /// <returns>Address, or null if the link is not a web or mail address</returns>
        private static Uri GetLinkUri(string _LinkText)
        {
            if (string.IsNullOrEmpty(_LinkText))
            {
                return null;
            }
            string text = _LinkText.Trim();
            Uri uri;
            if (!Uri.TryCreate(text, UriKind.Absolute, out uri))
            {
                if (!text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || !Uri.TryCreate("http://" + text, UriKind.Absolute, out uri))
                {
                    return null;
                }
            }
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto)
            {
                return uri;
            }
            return null;
        }

        /// <summary>
        /// Restores a window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_RestoreWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                // The menu item's name is the view name, so GetWindowIndex finds its form; the
                // other window menu handlers find it the same way.
                int num = GetWindowIndex(iMenu.Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        // Set Form Normal and set Visible in case we've minimized a MDIChild.
                        // ShowHiddenForm brings one minimized from its title bar back as it was.
                        if (!form.IsMdiChild || form.WindowState != FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
                        if (form.IsMdiChild && !form.Visible) ShowHiddenForm(form);
                    }
                }
            }
        }

        /// <summary>
        /// Minimizes a Window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_MinimizeWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        // An MDI child is hidden instead of minimized, as Form_Resize does; its
                        // button or Restore brings it back.
                        if (form.IsMdiChild)
                        {
                            form.Visible = false;
                        }
                        else
                        {
                            form.WindowState = FormWindowState.Minimized;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maximizes a window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_MaximizeWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        form.WindowState = FormWindowState.Maximized;
                    }
                }
            }
        }

        /// <summary>
        /// Moves to next window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_NextWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                // The neighbour is taken in Windows order, the order the forms were inserted in;
                // from the last form nothing happens.
                if (num > -1 && num + 1 >= 0 && num + 1 <= Windows.Count - 1)
                {
                    Form form = (Form)Windows[num + 1];
                    if (form != null)
                    {
                        ActiveWindow = form.Name;
                        form.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Moves to previous window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_PreviousWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                // From the first form nothing happens.
                if (num > -1 && num - 1 >= 0 && num - 1 <= Windows.Count - 1)
                {
                    Form form = (Form)Windows[num - 1];
                    if (form != null)
                    {
                        ActiveWindow = form.Name;
                        form.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Closes a window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_CloseWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        // Only disposes the form; its Disposed handler, CloseWindow, sends the
                        // PART or disconnect and removes the view.
                        form.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Dock or Undock a window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Menu_DockWindow(Object Sender, EventArgs e)
        {
            MenuItem iMenu = (MenuItem)Sender;
            if (iMenu != null)
            {
                int num = GetWindowIndex(iMenu.Name);
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        // Toggles the form between docked MDI child and separate top-level window.
                        AttachDetachWindow(form.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a user channel or query window when users are clicked in the listbox
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void UserMenu_OpenUserTab(Object Sender, EventArgs e)
        {
            // Works on the selected view's user list, so it acts only when a channel view is
            // selected and a nick is picked; views without a list give null and nothing happens.
            string window = GetSelectedWindow();
            if (window != null)
            {
                ListBox lb = GetListBox(window);
                if (lb != null && lb.SelectedItem != null)
                {
                    string nick = lb.SelectedItem.ToString();
                    
                    // One status prefix (@ op, + voice, % halfop) is dropped from the nick.
                    if (nick.StartsWith("@") || nick.StartsWith("+") || nick.StartsWith("%")) 
                    {
                        nick = nick.Substring(1);
                    }
                    
                    string[] name = window.Split('¦');
                    
                    if (nick != null)
                    {
                        // The private view's name is built the way AddWindow makes it. Example:
                        // "@Bob" in "#chat¦srv" gives "!bob¦srv".
                        if (!CheckWindow("!" + nick.ToLower() + "¦" + name[1]))
                        {
                            // AddWindow lowercases the name but keeps "Bob" for the view's text.
                            AddWindow("!" + nick, name[1], mainForm.UseTabs);
                            ChannelControl cc = mainForm.Channel(window);
                            if (cc != null && cc.Users.ContainsKey(nick.ToLower()))
                            {
                                ChannelControl.User cu = (ChannelControl.User)cc.Users[nick.ToLower()];
                                if (cu != null)
                                {
                                    // The channel's user record gives ident@host: in window mode
                                    // with topics hidden it goes into the title, otherwise into
                                    // the topic box when that is still empty.
                                    if (!mainForm.UseTabs && !mainForm.ShowTopic) 
                                    {
                                        SetWindowText("!" + nick.ToLower() + "¦" + name[1], nick + " - " + cu.Ident + "@" + cu.Host, false);
                                        return;
                                    }
                                    TextBox topic = GetTopicTextBox("!" + nick.ToLower() + "¦" + name[1]);
                                    if (topic != null && topic.Text == "")
                                    {
                                        topic.Text = cu.Ident + "@" + cu.Host;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An open view only gets its topic box brought up to date and is then
                            // selected.
                            ChannelControl cc = mainForm.Channel(window);
                            if (cc != null && cc.Users.ContainsKey(nick.ToLower()))
                            {
                                ChannelControl.User cu = (ChannelControl.User)cc.Users[nick.ToLower()];
                                if (cu != null)
                                {
                                    TextBox cTopic = GetTopicTextBox("!" + nick.ToLower() + "¦" + name[1]);
                                    if (cTopic != null && cTopic.Text != cu.Ident + "@" + cu.Host)
                                    {
                                        cTopic.Text = cu.Ident + "@" + cu.Host;
                                    }
                                }
                            }
                            SetSelectedWindow("!" + nick.ToLower() + "¦" + name[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All the normal options
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void UserMenu_Click(Object Sender, EventArgs e)
        {
            MenuItem im = (MenuItem)Sender;
            string window = GetSelectedWindow();
            if (window != null)
            {
                ListBox lb = GetListBox(window);
                if (lb != null && lb.SelectedItem != null)
                {
                    string nick = lb.SelectedItem.ToString();
                    if (nick.StartsWith("@") || nick.StartsWith("+") || nick.StartsWith("%"))
                    {
                        nick = nick.Substring(1);
                    }
                    // The menu item's Tag is the command word. Example: Tag "kick" on "+Ann" sends
                    // "/kick Ann" with the selected view as target.
                    mainForm.ParseOutput("/" + im.Tag + " " + nick, window);
                }
            }
        }

        /// <summary>
        /// Closes a tab, query or channel
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void MessagesMenu_CloseWindow(Object Sender, EventArgs e)
        {
            MenuItem im = (MenuItem)Sender;
            if (im != null)
            {
                // Tab mode closes the selected page through CloseTab; window mode disposes the
                // named form, so CloseWindow does the rest.
                if (mainForm.UseTabs)
                {
                    CloseTab(this, new EventArgs());
                    return;
                }
                int num = GetWindowIndex(im.Name.ToLower());
                if (num > -1)
                {
                    Form form = (Form)Windows[num];
                    if (form != null)
                    {
                        form.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the clicks from the channel mode settings
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void ChannelMenu_Click(Object Sender, EventArgs e)
        {
            MenuItem m = (MenuItem)Sender;
            if (m != null)
            {
                string[] split = m.Name.Split('¦');
                if (split.Length == 2)
                {
                    // Checked holds the mode as it stood when RefreshChannelMenu built the menu,
                    // so a checked item turns the mode off. Example: a checked Moderated on
                    // "#chat¦srv" sends "MODE #chat -m" to srv.
                    mainForm.serverControl.SendRaw("MODE " + split[0] + " " + (m.Checked ? "-" + m.Tag : "+" + m.Tag), split[1]);
                }
            }
        }

        /// <summary>
        /// Gets the first window by name in the MDI
        /// </summary>
        /// <returns>Name of window</returns>
        private string GetFirstWindow()
        {
            // Gets the first form in the mdichildren array
            if (mainForm.MdiChildren.Length > 0) return mainForm.MdiChildren[0].Name;
            // Empty when the main form has no MDI children, as in tab mode.
            return "";
        }

        /// <summary>
        /// For some reason "Active" is not fired when the form is opened (at least when using TSC)
        /// so set the focus to the inputbox.
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void TextBox_GotFocus(Object Sender, EventArgs e)
        {
            TextBox txt = (TextBox)Sender;
            if (txt != null)
            {
                Form f = txt.FindForm();
                if (f != null)
                {
                    // Scrolls that form's message box to the end with the same computation as
                    // ChangeFocus, then calls ChangeFocus with the form as if it had been
                    // activated.
                    if (f.Name != ActiveWindow && f.Name == GetFirstWindow()) // so it doesen't do it every time
                    {
                        // It also needs to focus the rtb
                        RichTextBox rtb = GetRichTextBox(f.Name);
                        if (rtb != null)
                        {
                            int minpos, maxpos;
                            GetScrollRange(rtb.Handle, SB_VERT, out minpos, out maxpos);
                            SendMessage(rtb.Handle, EM_SETSCROLLPOS, 0, new WindowControl.POINT(0, maxpos - rtb.Height + 12));
                        }
                        rtb = null;
                        ChangeFocus(f, new EventArgs()); // Fire Enter event
                    }
                }
            }
        }

        /// <summary>
        /// When text has been selected in the rtb
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Rtb_GotFocus(Object Sender, EventArgs e)
        {
            RichTextBox rtb = (RichTextBox)Sender;
            if (rtb != null)
            {
                Form f = rtb.FindForm();
                if (f != null)
                {
                    // Focusing the message box of a form other than ActiveWindow makes that form
                    // active through ChangeFocus, which also moves focus on to its input box;
                    // nothing happens when there are no MDI children.
                    if (f.Name != ActiveWindow && GetFirstWindow() != "") // so it doesen't do it every time
                        ChangeFocus(f, new EventArgs()); // Fire Enter event
                }
            }
        }

        /// <summary>
        /// Say hi to the server
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void MenuServer_Ping(Object Sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)Sender;
            // The item's name is the server name, and the current time as text is sent as the ping
            // token.
            if (mi != null)
            {
                // sending raw...
                mainForm.serverControl.SendRaw("PING " + System.DateTime.Now.ToString(), mi.Name);
            }
        }

        /// <summary>
        /// Disconnect from a server and close the window
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void MenuServer_Disconnect(Object Sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)Sender;
            if (mi != null)
            {
                // Disconnects with the default quit message; the view itself stays open.
                mainForm.serverControl.Disconnect(mi.Name, mainForm.DefaultQuitMsg);
            }
        }

        /// <summary>
        /// To check if we are minimizing the window in mdichild mode
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Form_Resize(Object Sender, EventArgs e)
        {
            Form f = (Form)Sender;
            if (f != null)
            {
                // A minimized MDI child is hidden, to be shown again by its button; any other
                // state is kept in Tag. Example: a maximized child minimized from its title bar
                // keeps Maximized in Tag, which ShowHiddenForm restores.
                if (f.IsMdiChild && f.WindowState == FormWindowState.Minimized)
                {
                    f.Visible = false;
                }
                else if (f.WindowState != FormWindowState.Minimized)
                {
                    // The state ShowHiddenForm brings a minimized child back to.
                    f.Tag = f.WindowState;
                }
            }
        }

        /// <summary>
        /// Shows a hidden window in front of the others
        /// </summary>
        /// <param name="_Form">Hidden form</param>
        private void ShowHiddenForm(Form _Form)
        {
            // A child minimized from its title bar is still minimized, and shown so Form_Resize
            // hides it again: it gets the state it had first. Mono leaves it at its icon's place
            // when made normal, though its Bounds still read the place it had (on Windows they
            // read the icon's).
            if (_Form.WindowState == FormWindowState.Minimized)
            {
                Rectangle bounds = _Form.Bounds;
                // Falls back to Normal when Tag holds no recorded state yet.
                _Form.WindowState = (_Form.Tag is FormWindowState) ? (FormWindowState)_Form.Tag : FormWindowState.Normal;
                // The Mono.Runtime type exists only under Mono, so only there are the saved bounds
                // put back.
                if (_Form.WindowState == FormWindowState.Normal && Type.GetType("Mono.Runtime") != null)
                {
                    _Form.Bounds = bounds;
                }
            }
            _Form.Visible = true;
            // Mono brings an MDI child to the front before it is shown again, where the raise
            // does not take, so it stays behind the window that was in front. It is raised anew.
            _Form.SendToBack();
            _Form.BringToFront();
            // Shown maximized, it is not activated again and its input box has no focus.
            ChangeFocus(_Form, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the focus to the bar textbox
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Messages_MouseClick(Object Sender, EventArgs e)
        {
            RichTextBox rt = (RichTextBox)Sender;
            // Under Mono the button-up comes after the context menu, whose Close may have taken
            // the box out of its window already.
            if (rt != null && rt.FindForm() != null)
            {
                // A click that leaves no text selected sends focus to the input box; a selection
                // keeps focus in the message box so it can be copied.
                if (rt.SelectedText == "")
                {
                    // In tab mode the box's form is the main form; the window is the selected tab.
                    TextBox tb = GetInputTextBox(mainForm.UseTabs ? GetSelectedWindow() : rt.FindForm().Name);
                    if (tb != null)
                    {
                        tb.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Prevents the copy and paste keys (and many others) being eaten by the rtb
        /// </summary>
        /// <param name="Sender">Object</param>
        /// <param name="e">Event</param>
        private void Messages_KeyUp(Object Sender, EventArgs e)
        {
            RichTextBox rt = (RichTextBox)Sender;
            if (rt != null)
            {
                // Any key release in the message box hands focus back to the view's input box, so
                // typing goes there.
                TextBox tb = GetInputTextBox(mainForm.UseTabs ? GetSelectedWindow() : rt.FindForm().Name);
                if (tb != null)
                {
                    tb.Focus();
                }
            }
        }
        #endregion
    }
}
