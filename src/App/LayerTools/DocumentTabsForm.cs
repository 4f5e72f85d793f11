/*
 * Shows a borderless strip of drawing tabs above the AutoCAD window: a left menu strip with
 * settings and preview buttons, and a right panel whose row of tabs scrolls sideways with the
 * mouse wheel. Outside callers keep the row in step through LoadDocumentTabs, AddTab, ActivateTab,
 * UpdateTabName and RemoveClosedTab, and each tab carries its Document and path in a DocumentTag.
 * A left click switches to or closes a document, while a right click records contextTab, which
 * every context-menu handler then reads. The settings submenus are built at construction from an
 * XML file beside the assembly, and their leaf items send their Tag as a command string to the
 * active document.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using Autodesk.AutoCAD.ApplicationServices;
using AP = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App.LayerTools
{
	/// <summary>
	/// Licensing for this type goes through the named provider, and the static constructor below
	/// runs that check.
	/// </summary>
	[LicenseProvider(typeof(HardwareLicensing.ActivationLicenseProvider))]
	public class DocumentTabsForm : Form
	{
		/// <summary>
		/// Holds MainMenu and is docked left; Form_Resize sets its width to the menu's width.
		/// </summary>
		internal Panel LeftPanel;

		/// <summary>
		/// Docked right and clips tabsPanel, whose Left offset is moved by the mouse wheel to bring
		/// hidden tabs into view.
		/// </summary>
		internal Panel RightPanel;

		/// <summary>
		/// Created in the constructor with components as its container, so it is disposed along
		/// with the form.
		/// </summary>
		private readonly ToolTip tabToolTip;

		/// <summary>
		/// The tab painted DodgerBlue; ActivateTab resets it to Transparent when another document
		/// becomes active.
		/// </summary>
		private TabButton activeTab;

		/// <summary>
		/// Set only by a right click in Tab_MouseUp and read by every context-menu handler, so
		/// those handlers act on the tab that opened the menu.
		/// </summary>
		private TabButton contextTab;

		private Document activeDocument;

		private IContainer components;

		private FlowLayoutPanel tabsPanel;

		private ToolStripMenuItem closeMenuItem;

		private ToolStripMenuItem openLocationMenuItem;

		private ToolStripMenuItem commandMenuItem1;

		private ToolStripMenuItem commandMenuItem2;

		private ToolStripMenuItem commandMenuItem3;

		private ToolStripSeparator separator1;

		private ToolStripMenuItem saveMenuItem;

		private ToolStripMenuItem saveAsMenuItem;

		private ToolStripMenuItem renameMenuItem;

		private ToolStripSeparator separator2;

		private ToolStripMenuItem closeOthersMenuItem;

		private ToolStripMenuItem closeLeftMenuItem;

		private ToolStripMenuItem closeRightMenuItem;

		private ToolStripMenuItem settingsMenuItem;

		private ToolStripMenuItem settingsItem1;

		private ToolStripMenuItem settingsItem2;

		private ToolStripMenuItem settingsCommandMenuItem;

		internal MenuStrip MainMenu;

		internal ContextMenuStrip TabContextMenu;

		private ToolStripMenuItem previewMenuItem;

		/// <summary>
		/// Runs once before the type is first used; if validation throws, every later use of the
		/// type fails with a TypeInitializationException.
		/// </summary>
		static DocumentTabsForm()
		{
			LicenseManager.Validate(typeof(DocumentTabsForm));
		}

		public DocumentTabsForm()
		{
			// Must come first, because the lines below use tabsPanel, MainMenu, TabContextMenu and
			// components, which are all created there.
			InitializeComponent();
			tabToolTip = new ToolTip(components);
			tabsPanel.MouseWheel += new MouseEventHandler(TabsPanel_MouseWheel);
			Resize += new EventHandler(Form_Resize);
			Load += new EventHandler(EnableForm);
			// When either menu closes, focus goes back to the AutoCAD main window instead of
			// staying on this strip.
			MainMenu.MenuDeactivate += new EventHandler(FocusMainWindow);
			TabContextMenu.Closed += new ToolStripDropDownClosedEventHandler(FocusMainWindow);
			// The menu file beside the plug-in: its root's first group fills settingsItem1, its second settingsItem2.
			string menuFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ResourceStringReader.GetAssemblyPath(typeof(DocumentTabsForm).Assembly)), "Menu.xml");
			// With no file, settingsItem1 and settingsItem2 keep no text and no items.
			if (System.IO.File.Exists(menuFile))
			{
				System.Xml.XmlDocument menu = new System.Xml.XmlDocument();
				menu.Load(menuFile);
				ToolStripMenuItem[] groups = { settingsItem1, settingsItem2 };
				System.Xml.XmlNodeList nodes = menu.DocumentElement.SelectNodes("*");
				// Only the first two child elements of the root are used; any others are ignored.
				for (int i = 0; i < nodes.Count && i < groups.Length; i++)
				{
					groups[i].Text = ((System.Xml.XmlElement)nodes[i]).GetAttribute(ResourceStringReader.DecryptString(3596));
					foreach (System.Xml.XmlNode node in nodes[i].SelectNodes("*"))
					{
						BuildMenu(node, groups[i]);
					}
				}
			}
		}

		/// <summary>
		/// Walks the XML recursively: a node with children becomes a submenu holding its children,
		/// a leaf whose text attribute equals a marker string becomes a separator, and any other
		/// leaf becomes a command item whose Tag comes from a second attribute. ChildNodes also
		/// returns text and comment nodes, and these give a null element here, so every node
		/// reached must be an element.
		/// </summary>
		private void BuildMenu(System.Xml.XmlNode node, ToolStripMenuItem parent)
		{
			System.Xml.XmlElement element = node as System.Xml.XmlElement;
			string text = element.GetAttribute(ResourceStringReader.DecryptString(3596));
			if (!node.HasChildNodes)
			{
				if (text != ResourceStringReader.DecryptString(3600))
				{
					ToolStripMenuItem menuItem = new ToolStripMenuItem();
					menuItem.Tag = element.GetAttribute(ResourceStringReader.DecryptString(3604));
					menuItem.Text = element.GetAttribute(ResourceStringReader.DecryptString(3596));
					menuItem.Click += new EventHandler(MenuCommand_Click);
					parent.DropDownItems.Add(menuItem);
				}
				else
				{
					parent.DropDownItems.Add(new ToolStripSeparator());
				}
			}
			else
			{
				ToolStripMenuItem subMenu = new ToolStripMenuItem();
				subMenu.Text = element.GetAttribute(ResourceStringReader.DecryptString(3596));
				parent.DropDownItems.Add(subMenu);
				foreach (System.Xml.XmlNode childNode in node.ChildNodes)
				{
					BuildMenu(childNode, subMenu);
				}
			}
		}

		private void MenuCommand_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			// Items that open a submenu send nothing, and nothing is sent when no document is
			// open. A null Tag yields null through ?. and the concatenation then sends only the
			// suffix.
			if (AP.DocumentManager.Count > 0 && !menuItem.HasDropDownItems)
			{
				AP.DocumentManager.MdiActiveDocument.SendStringToExecute(menuItem.Tag?.ToString() + ResourceStringReader.DecryptString(868), wrapUp: true, forceExecution: false, activate: true);
			}
		}

		/// <summary>
		/// A negative Delta shifts the row left, clamped so the row's right edge stops at the
		/// panel's right edge. For example, with a visible width of 400, a row width of 700 and
		/// Left at -200, a Delta of -120 gives -320, which is clamped to 400-700 = -300. A positive
		/// Delta shifts the row right, but never past Left = 0.
		/// </summary>
		private void TabsPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta < 0)
			{
				if (tabsPanel.Right > RightPanel.Right - RightPanel.Left)
				{
					int left = tabsPanel.Left + e.Delta;
					int minLeft = RightPanel.Right - RightPanel.Left - tabsPanel.Width;
					left = left < minLeft ? minLeft : left;
					tabsPanel.Left = left;
				}
			}
			else if (e.Delta > 0 && tabsPanel.Left < 0)
			{
				int left = tabsPanel.Location.X + e.Delta;
				left = left <= 0 ? left : 0;
				tabsPanel.Left = left;
			}
		}

		private void Form_Resize(object sender, EventArgs e)
		{
			try
			{
				// Matches the strip's width to the host window's outer rectangle and keeps the
				// height fixed at 25, then lays out the panels to fit.
				WindowRect rect = default(WindowRect);
				NativeMethods.GetWindowRect(AppSettings.HostWindowHandle, ref rect);
				Width = rect.Right - rect.Left;
				Height = 25;
				LeftPanel.Height = Height;
				LeftPanel.Width = MainMenu.Width;
				// The extra pixel makes RightPanel overlap LeftPanel by one pixel, which leaves no
				// gap between the two.
				RightPanel.Width = Width - LeftPanel.Width + 1;
				RightPanel.Height = Height;
				tabsPanel.Height = Height;
				LayoutHelper.UpdateLayout();
				NativeMethods.SetWindowPos(AppSettings.HostWindowHandle, 0, 0, 0, 0, 0, 35);
			}
			catch (Autodesk.AutoCAD.Runtime.Exception)
			{
			}
		}

		private void EnableForm(object sender, EventArgs e)
		{
			Enabled = true;
		}

		private void FocusMainWindow(object sender, EventArgs e)
		{
			NativeMethods.SetForegroundWindow(AP.MainWindow.Handle);
		}

		/// <summary>
		/// Adds one tab per document and highlights the one equal to activeDoc. It does not clear
		/// existing tabs first, so a second call adds a second set.
		/// </summary>
		internal void LoadDocumentTabs(Document[] docs, Document activeDoc)
		{
			foreach (Document document in docs)
			{
				TabButton tab = new TabButton();
				tab.MouseUp += new MouseEventHandler(Tab_MouseUp);
				tab.MouseHover += new EventHandler(Tab_MouseHover);
				tab.Text = document.Window.Text;
				tab.Tag = new DocumentTag(document, document.Name);
				if (document == activeDoc)
				{
					activeTab = tab;
					activeDocument = document;
					tab.BackColor = Color.DodgerBlue;
				}
				tabsPanel.Controls.Add(tab);
			}
		}

		internal void UpdateTabName(Document doc)
		{
			// Every control in tabsPanel is cast to TabButton, so only tabs may ever be added to
			// it.
			foreach (Control control in tabsPanel.Controls)
			{
				TabButton tab = (TabButton)control;
				if (((DocumentTag)tab.Tag).Document == doc)
				{
					// Drops the last four characters of the window caption, so the caption must
					// have at least four characters. The tag is rebuilt because doc.Name may have
					// changed.
					tab.Text = doc.Window.Text.Substring(0, doc.Window.Text.Length - 4);
					tab.Tag = new DocumentTag(doc, doc.Name);
					break;
				}
			}
		}

		internal void RemoveClosedTab(string dwgPath)
		{
			foreach (Control control in tabsPanel.Controls)
			{
				TabButton tab = (TabButton)control;
				DocumentTag tag = (DocumentTag)tab.Tag;
				// Matching also requires a disposed document, so a tab for a document that is
				// still open with the same path stays.
				if (tag.Path == dwgPath && tag.Document.IsDisposed)
				{
					tabsPanel.Controls.Remove(tab);
					tab.Dispose();
					// Leaving the loop straight after Remove keeps the foreach from going on over
					// a collection that has just changed.
					break;
				}
			}
		}

		/// <summary>
		/// New tabs are not highlighted; a separate ActivateTab call does that.
		/// </summary>
		internal void AddTab(Document doc)
		{
			TabButton tab = new TabButton();
			tab.MouseUp += new MouseEventHandler(Tab_MouseUp);
			tab.MouseHover += new EventHandler(Tab_MouseHover);
			tab.Text = doc.Window.Text;
			tab.Tag = new DocumentTag(doc, doc.Name);
			tabsPanel.Controls.Add(tab);
		}

		internal void ActivateTab(Document doc)
		{
			// If no tab holds doc, the old tab loses its highlight but activeTab and
			// activeDocument keep their old values.
			if (doc != activeDocument && activeTab != null)
			{
				activeTab.BackColor = Color.Transparent;
			}
			foreach (Control control in tabsPanel.Controls)
			{
				TabButton tab = (TabButton)control;
				if (((DocumentTag)tab.Tag).Document == doc)
				{
					activeTab = tab;
					activeDocument = doc;
					tab.BackColor = Color.DodgerBlue;
					break;
				}
			}
		}

		private void Tab_MouseHover(object sender, EventArgs e)
		{
			TabButton tab = sender as TabButton;
			// Shows the document's path 30 pixels below the tab's top for 2000 ms.
			tabToolTip.Show(((DocumentTag)tab.Tag).Path, tabsPanel, tab.Location.X, tab.Location.Y + 30, 2000);
		}

		private void Tab_MouseUp(object sender, MouseEventArgs e)
		{
			TabButton tab = sender as TabButton;
			if (e.Button == MouseButtons.Left)
			{
				if (tab.IsCloseButtonHit(e.Location))
				{
					DocumentTag tag = (DocumentTag)tab.Tag;
					// Only when Mode is 0 and the document is writable is the system variable
					// read. A nonzero integer value queues the same command string that
					// SaveMenuItem_Click sends for writable documents, and the window is then
					// closed in every case.
					if (AppSettings.Mode == 0)
					{
						if (!tag.Document.IsReadOnly)
						{
							if (StringUtil.ToInt(AP.GetSystemVariable(ResourceStringReader.DecryptString(3608)).ToString().Trim()) != 0)
							{
								tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
							}
						}
					}
					tag.Document.Window.Close();
				}
				else
				{
					DocumentTag tag = (DocumentTag)tab.Tag;
					// Setting MdiActiveDocument only when it differs avoids reactivating the
					// current document.
					if (tag.Document != AP.DocumentManager.MdiActiveDocument)
					{
						AP.DocumentManager.MdiActiveDocument = tag.Document;
					}
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				contextTab = tab;
				TabContextMenu.Show(Control.MousePosition, ToolStripDropDownDirection.Default);
			}
		}

		private void CloseMenuItem_Click(object sender, EventArgs e)
		{
			DocumentTag tag = (DocumentTag)contextTab.Tag;
			if (AppSettings.Mode == 0)
			{
				if (!tag.Document.IsReadOnly)
				{
					if (StringUtil.ToInt(AP.GetSystemVariable(ResourceStringReader.DecryptString(3608)).ToString().Trim()) != 0)
					{
						tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
					}
				}
			}
			tag.Document.Window.Close();
		}

		private void OpenLocationMenuItem_Click(object sender, EventArgs e)
		{
			DocumentTag tag = (DocumentTag)contextTab.Tag;
			ProcessStartInfo processStartInfo = new ProcessStartInfo(ResourceStringReader.DecryptString(3616));
			processStartInfo.Arguments = ResourceStringReader.DecryptString(3620) + tag.Path;
			Process.Start(processStartInfo);
		}

		private void CommandMenuItem1_Click(object sender, EventArgs e)
		{
			((DocumentTag)contextTab.Tag).Document.SendStringToExecute(ResourceStringReader.DecryptString(3624), wrapUp: false, forceExecution: true, activate: false);
		}

		private void CommandMenuItem2_Click(object sender, EventArgs e)
		{
			((DocumentTag)contextTab.Tag).Document.SendStringToExecute(ResourceStringReader.DecryptString(3628), wrapUp: false, forceExecution: true, activate: false);
		}

		private void CommandMenuItem3_Click(object sender, EventArgs e)
		{
			((DocumentTag)contextTab.Tag).Document.SendStringToExecute(ResourceStringReader.DecryptString(3632), wrapUp: false, forceExecution: true, activate: false);
		}

		private void SaveMenuItem_Click(object sender, EventArgs e)
		{
			DocumentTag tag = (DocumentTag)contextTab.Tag;
			if (tag.Document.IsReadOnly)
			{
				tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3636), wrapUp: false, forceExecution: true, activate: false);
			}
			else
			{
				tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
			}
		}

		private void SaveAsMenuItem_Click(object sender, EventArgs e)
		{
			((DocumentTag)contextTab.Tag).Document.SendStringToExecute(ResourceStringReader.DecryptString(3636), wrapUp: false, forceExecution: true, activate: false);
		}

		private void CloseLeftMenuItem_Click(object sender, EventArgs e)
		{
			// Starts at the tab just left of contextTab and walks down to index 0; with contextTab
			// at index 3, the documents at 2, 1 and 0 are closed.
			for (int i = tabsPanel.Controls.GetChildIndex(contextTab) - 1; i >= 0; i--)
			{
				DocumentTag tag = (DocumentTag)tabsPanel.Controls[i].Tag;
				if (AppSettings.Mode == 0)
				{
					if (!tag.Document.IsReadOnly)
					{
						if (StringUtil.ToInt(AP.GetSystemVariable(ResourceStringReader.DecryptString(3608)).ToString().Trim()) != 0)
						{
							tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
						}
					}
				}
				tag.Document.Window.Close();
			}
		}

		private void CloseOthersMenuItem_Click(object sender, EventArgs e)
		{
			DocumentTag tag = (DocumentTag)contextTab.Tag;
			// Walks AutoCAD's document list rather than the tabs, so any open document other than
			// the context tab's is closed even if it has no tab.
			foreach (Document document in AP.DocumentManager)
			{
				if (document != tag.Document)
				{
					if (AppSettings.Mode == 0)
					{
						if (!document.IsReadOnly)
						{
							if (StringUtil.ToInt(AP.GetSystemVariable(ResourceStringReader.DecryptString(3608)).ToString().Trim()) != 0)
							{
								document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
							}
						}
					}
					document.Window.Close();
				}
			}
		}

		private void CloseRightMenuItem_Click(object sender, EventArgs e)
		{
			// Walks from the last tab down to the one just right of contextTab, and GetChildIndex
			// is read again on every pass. With 6 tabs and contextTab at index 2, tabs 5, 4 and 3
			// are closed.
			for (int i = tabsPanel.Controls.Count - 1; i > tabsPanel.Controls.GetChildIndex(contextTab); i--)
			{
				DocumentTag tag = (DocumentTag)tabsPanel.Controls[i].Tag;
				if (AppSettings.Mode == 0)
				{
					if (!tag.Document.IsReadOnly)
					{
						if (StringUtil.ToInt(AP.GetSystemVariable(ResourceStringReader.DecryptString(3608)).ToString().Trim()) != 0)
						{
							tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3612), wrapUp: false, forceExecution: true, activate: false);
						}
					}
				}
				tag.Document.Window.Close();
			}
		}

		private void RenameMenuItem_Click(object sender, EventArgs e)
		{
			DocumentTag tag = (DocumentTag)contextTab.Tag;
			RenameDialog renameDialog = new RenameDialog(tag.Path);
			// Three command strings are queued in order on the same document: one holding the new
			// name, one holding the old path, then a final one. In both paths, each occurrence of
			// one resource string is replaced with another before the text is embedded.
			if (renameDialog.ShowDialog() == DialogResult.OK)
			{
				string newName = renameDialog.GetNewName();
				tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3640) + newName.Replace(ResourceStringReader.DecryptString(524), ResourceStringReader.DecryptString(3644)) + ResourceStringReader.DecryptString(3648), wrapUp: false, forceExecution: true, activate: false);
				tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3652) + tag.Path.Replace(ResourceStringReader.DecryptString(524), ResourceStringReader.DecryptString(3644)) + ResourceStringReader.DecryptString(3648), wrapUp: false, forceExecution: true, activate: false);
				tag.Document.SendStringToExecute(ResourceStringReader.DecryptString(3656), wrapUp: false, forceExecution: true, activate: false);
			}
		}

		private void PreviewMenuItem_Click(object sender, EventArgs e)
		{
			// Does nothing while no document is open; otherwise the preview form is owned by this
			// form.
			if (AP.DocumentManager.Count > 0)
			{
				PreviewForm previewForm = new PreviewForm();
				previewForm.Show(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style setup. tabsPanel is AutoSize, so its width grows with its tabs and
		/// RightPanel clips it, which gives the wheel scrolling something to move. The context menu
		/// lists close, the three commands and rename, then open-location and the two save items,
		/// then the three bulk-close items. The form has no border, no control box and no taskbar
		/// entry, and its position is set by hand.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			LeftPanel = new Panel();
			MainMenu = new MenuStrip();
			settingsMenuItem = new ToolStripMenuItem();
			settingsItem1 = new ToolStripMenuItem();
			settingsItem2 = new ToolStripMenuItem();
			settingsCommandMenuItem = new ToolStripMenuItem();
			previewMenuItem = new ToolStripMenuItem();
			RightPanel = new Panel();
			tabsPanel = new FlowLayoutPanel();
			TabContextMenu = new ContextMenuStrip(components);
			closeMenuItem = new ToolStripMenuItem();
			openLocationMenuItem = new ToolStripMenuItem();
			commandMenuItem1 = new ToolStripMenuItem();
			commandMenuItem2 = new ToolStripMenuItem();
			commandMenuItem3 = new ToolStripMenuItem();
			separator1 = new ToolStripSeparator();
			saveMenuItem = new ToolStripMenuItem();
			saveAsMenuItem = new ToolStripMenuItem();
			renameMenuItem = new ToolStripMenuItem();
			separator2 = new ToolStripSeparator();
			closeOthersMenuItem = new ToolStripMenuItem();
			closeLeftMenuItem = new ToolStripMenuItem();
			closeRightMenuItem = new ToolStripMenuItem();
			LeftPanel.SuspendLayout();
			RightPanel.SuspendLayout();
			MainMenu.SuspendLayout();
			TabContextMenu.SuspendLayout();
			SuspendLayout();
			LeftPanel.Controls.Add(MainMenu);
			LeftPanel.Dock = DockStyle.Left;
			LeftPanel.Location = new Point(0, 0);
			LeftPanel.Name = ResourceStringReader.DecryptString(3660);
			LeftPanel.Size = new Size(280, 20);
			LeftPanel.TabIndex = 0;
			MainMenu.BackColor = Color.Transparent;
			MainMenu.Dock = DockStyle.None;
			MainMenu.Font = new Font(ResourceStringReader.DecryptString(2252), 9f);
			MainMenu.Items.AddRange(new ToolStripItem[] { settingsMenuItem, previewMenuItem });
			MainMenu.Location = new Point(0, 0);
			MainMenu.Name = ResourceStringReader.DecryptString(3664);
			MainMenu.Size = new Size(64, 24);
			MainMenu.TabIndex = 0;
			MainMenu.Text = ResourceStringReader.DecryptString(3088);
			settingsMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
			settingsMenuItem.DropDownItems.AddRange(new ToolStripItem[] { settingsItem1, settingsItem2, settingsCommandMenuItem });
			settingsMenuItem.Image = ETool.Properties.Resources.Setting_Image;
			settingsMenuItem.Name = ResourceStringReader.DecryptString(3668);
			settingsMenuItem.Size = new Size(28, 20);
			settingsMenuItem.Text = ResourceStringReader.DecryptString(3672);
			settingsCommandMenuItem.Name = ResourceStringReader.DecryptString(3676);
			settingsCommandMenuItem.Size = new Size(106, 22);
			settingsCommandMenuItem.Tag = ResourceStringReader.DecryptString(3676);
			settingsCommandMenuItem.Text = ResourceStringReader.DecryptString(3680);
			settingsCommandMenuItem.ToolTipText = ResourceStringReader.DecryptString(3080);
			settingsCommandMenuItem.Click += new EventHandler(MenuCommand_Click);
			previewMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
			previewMenuItem.Image = ETool.Properties.Resources.Preview_Image;
			previewMenuItem.Name = ResourceStringReader.DecryptString(3684);
			previewMenuItem.Size = new Size(28, 20);
			previewMenuItem.Text = ResourceStringReader.DecryptString(3688);
			previewMenuItem.ToolTipText = ResourceStringReader.DecryptString(3688);
			previewMenuItem.Click += new EventHandler(PreviewMenuItem_Click);
			RightPanel.Controls.Add(tabsPanel);
			RightPanel.Dock = DockStyle.Right;
			RightPanel.Location = new Point(303, 0);
			RightPanel.Name = ResourceStringReader.DecryptString(3692);
			RightPanel.Size = new Size(397, 20);
			RightPanel.TabIndex = 1;
			tabsPanel.AutoSize = true;
			tabsPanel.Location = new Point(0, 0);
			tabsPanel.Name = ResourceStringReader.DecryptString(3696);
			tabsPanel.Size = new Size(383, 30);
			tabsPanel.TabIndex = 0;
			TabContextMenu.Items.AddRange(new ToolStripItem[] { closeMenuItem, commandMenuItem1, commandMenuItem2, commandMenuItem3, renameMenuItem, separator1, openLocationMenuItem, saveMenuItem, saveAsMenuItem, separator2, closeOthersMenuItem, closeLeftMenuItem, closeRightMenuItem });
			TabContextMenu.Name = ResourceStringReader.DecryptString(3700);
			TabContextMenu.Size = new Size(173, 192);
			closeMenuItem.Name = ResourceStringReader.DecryptString(3704);
			closeMenuItem.Size = new Size(172, 22);
			closeMenuItem.Text = ResourceStringReader.DecryptString(3708);
			closeMenuItem.Click += new EventHandler(CloseMenuItem_Click);
			openLocationMenuItem.Name = ResourceStringReader.DecryptString(3712);
			openLocationMenuItem.Size = new Size(172, 22);
			openLocationMenuItem.Text = ResourceStringReader.DecryptString(3716);
			openLocationMenuItem.Click += new EventHandler(OpenLocationMenuItem_Click);
			commandMenuItem1.Name = ResourceStringReader.DecryptString(3720);
			commandMenuItem1.Size = new Size(172, 22);
			commandMenuItem1.Text = ResourceStringReader.DecryptString(3724);
			commandMenuItem1.Click += new EventHandler(CommandMenuItem1_Click);
			commandMenuItem2.Name = ResourceStringReader.DecryptString(3728);
			commandMenuItem2.Size = new Size(172, 22);
			commandMenuItem2.Text = ResourceStringReader.DecryptString(3732);
			commandMenuItem2.Click += new EventHandler(CommandMenuItem2_Click);
			commandMenuItem3.Name = ResourceStringReader.DecryptString(3736);
			commandMenuItem3.Size = new Size(172, 22);
			commandMenuItem3.Text = ResourceStringReader.DecryptString(3740);
			commandMenuItem3.Click += new EventHandler(CommandMenuItem3_Click);
			separator1.Name = ResourceStringReader.DecryptString(3744);
			separator1.Size = new Size(169, 6);
			saveMenuItem.Name = ResourceStringReader.DecryptString(3748);
			saveMenuItem.Size = new Size(172, 22);
			saveMenuItem.Text = ResourceStringReader.DecryptString(3752);
			saveMenuItem.Click += new EventHandler(SaveMenuItem_Click);
			saveAsMenuItem.Name = ResourceStringReader.DecryptString(3756);
			saveAsMenuItem.Size = new Size(172, 22);
			saveAsMenuItem.Text = ResourceStringReader.DecryptString(3760);
			saveAsMenuItem.Click += new EventHandler(SaveAsMenuItem_Click);
			renameMenuItem.Name = ResourceStringReader.DecryptString(3764);
			renameMenuItem.Size = new Size(172, 22);
			renameMenuItem.Text = ResourceStringReader.DecryptString(3768);
			renameMenuItem.Click += new EventHandler(RenameMenuItem_Click);
			separator2.Name = ResourceStringReader.DecryptString(3772);
			separator2.Size = new Size(169, 6);
			closeOthersMenuItem.Name = ResourceStringReader.DecryptString(3776);
			closeOthersMenuItem.Size = new Size(172, 22);
			closeOthersMenuItem.Text = ResourceStringReader.DecryptString(3780);
			closeOthersMenuItem.Click += new EventHandler(CloseOthersMenuItem_Click);
			closeLeftMenuItem.Name = ResourceStringReader.DecryptString(3784);
			closeLeftMenuItem.Size = new Size(172, 22);
			closeLeftMenuItem.Text = ResourceStringReader.DecryptString(3788);
			closeLeftMenuItem.Click += new EventHandler(CloseLeftMenuItem_Click);
			closeRightMenuItem.Name = ResourceStringReader.DecryptString(3792);
			closeRightMenuItem.Size = new Size(172, 22);
			closeRightMenuItem.Text = ResourceStringReader.DecryptString(3796);
			closeRightMenuItem.Click += new EventHandler(CloseRightMenuItem_Click);
			AutoScaleMode = AutoScaleMode.None;
			AutoSize = true;
			BackColor = Color.DarkGray;
			ClientSize = new Size(700, 20);
			ControlBox = false;
			Controls.Add(RightPanel);
			Controls.Add(LeftPanel);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			MainMenuStrip = MainMenu;
			Name = ResourceStringReader.DecryptString(3800);
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = ResourceStringReader.DecryptString(3800);
			LeftPanel.ResumeLayout(false);
			LeftPanel.PerformLayout();
			MainMenu.ResumeLayout(false);
			MainMenu.PerformLayout();
			RightPanel.ResumeLayout(false);
			RightPanel.PerformLayout();
			TabContextMenu.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
