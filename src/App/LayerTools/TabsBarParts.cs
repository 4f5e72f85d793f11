/*
 * The plug-in builds one DocumentTabsForm at load, fills it with the documents already open, and
 * keeps it in step through the document manager's created, activated and destroyed events and each
 * database's save-complete event. TabButton draws a close cross in its right padding and reports
 * clicks on that cross. RenameDialog and PreviewForm are small helper forms. LayoutHelper moves
 * the bar to the host window's top-left corner through user32. The static TabsForm field is shared
 * with other classes and stays null if the form fails to initialize.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using AP = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App.LayerTools
{
	/// <summary>The plug-in's start: the tabs bar over the open documents, following the document manager's events.</summary>
	public class PluginStart : IExtensionApplication
	{
		internal static DocumentTabsForm TabsForm;

		public void Initialize()
		{
			// A TypeInitializationException shows its inner message and returns before any event
			// is hooked, which leaves TabsForm null.
			try
			{
				TabsForm = new DocumentTabsForm();
			}
			catch (TypeInitializationException ex)
			{
				HardwareLicensing.ActivationLicenseProvider.ShowMessage((ex.InnerException ?? ex).Message);
				return;
			}
			DocumentCollection documents = AP.DocumentManager;
			TabsForm.LoadDocumentTabs(documents.Cast<Document>().ToArray(), documents.MdiActiveDocument);
			// Documents open at load get their save hook here, and later documents get theirs in
			// the DocumentCreated handler.
			foreach (Document document in documents)
			{
				HookRename(document);
			}
			documents.DocumentCreated += (s, e) => { TabsForm.AddTab(e.Document); HookRename(e.Document); };
			documents.DocumentActivated += (s, e) => TabsForm.ActivateTab(e.Document);
			// The destroyed event supplies a file name, so the tab is found by that name.
			documents.DocumentDestroyed += (s, e) => TabsForm.RemoveClosedTab(e.FileName);
			TabsForm.Show();
		}

		private static void HookRename(Document document)
		{
			// The lambda captures this document, so each save refreshes only that document's tab
			// name.
			document.Database.SaveComplete += (s, e) => TabsForm.UpdateTabName(document);
		}

		public void Terminate()
		{
			// The null check covers the early return in Initialize.
			TabsForm?.Dispose();
		}
	}

	/// <summary>A document's tab: its name, with a close mark at its right end.</summary>
	public class TabButton : Button
	{
		private const int CloseSize = 14;

		public TabButton()
		{
			AutoSize = true;
			FlatStyle = FlatStyle.Flat;
			// The right padding reserves CloseSize (14 px), so auto-sizing leaves room for the
			// cross beside the text.
			Padding = new Padding(0, 0, CloseSize, 0);
			Margin = new Padding(1, 0, 1, 0);
		}

		/// <summary>
		/// For a 100×24 button this gives a 14×14 square at (84, 5), 2 px in from the right edge.
		/// </summary>
		private Rectangle CloseRectangle => new Rectangle(Width - CloseSize - 2, (Height - CloseSize) / 2, CloseSize, CloseSize);

		/// <summary>
		/// The location is expected in the button's own client coordinates.
		/// </summary>
		public bool IsCloseButtonHit(Point location) => CloseRectangle.Contains(location);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = CloseRectangle;
			// Shrinking by 3 px on each side turns the 14×14 square into an 8×8 cross, at (87, 8)
			// in the example above.
			r.Inflate(-3, -3);
			e.Graphics.DrawLine(Pens.Black, r.Left, r.Top, r.Right, r.Bottom);
			e.Graphics.DrawLine(Pens.Black, r.Left, r.Bottom, r.Right, r.Top);
		}
	}

	public class DocumentTag
	{
		public DocumentTag(Document document, string path)
		{
			Document = document;
			Path = path;
		}

		public Document Document { get; }
		public string Path { get; }
	}

	/// <summary>Asks a document's new file name; GetNewName gives the full path in the same folder.</summary>
	public class RenameDialog : Form
	{
		private readonly string path;
		private readonly TextBox nameBox;

		public RenameDialog(string path)
		{
			this.path = path;
			nameBox = new TextBox { Location = new Point(12, 12), Width = 260, Text = System.IO.Path.GetFileNameWithoutExtension(path), TabIndex = 0 };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 44), TabIndex = 1 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 44), TabIndex = 2 };
			Controls.AddRange(new Control[] { nameBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(284, 80);
			FormBorderStyle = FormBorderStyle.FixedDialog;
		}

		/// <summary>
		/// The folder and extension come from the original path, so C:\a\old.dwg with " new " typed
		/// gives C:\a\new.dwg.
		/// </summary>
		public string GetNewName() => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), nameBox.Text.Trim() + System.IO.Path.GetExtension(path));
	}

	/// <summary>A tile for each open document; a click makes it the active one.</summary>
	public class PreviewForm : Form
	{
		public PreviewForm()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
			foreach (Document document in AP.DocumentManager)
			{
				Document target = document;
				Button tile = new Button { Text = document.Window.Text, Size = new Size(160, 120), TextAlign = ContentAlignment.BottomCenter };
				// Each tile activates its own document and then closes the preview.
				tile.Click += (s, e) => { AP.DocumentManager.MdiActiveDocument = target; Close(); };
				panel.Controls.Add(tile);
			}
			Controls.Add(panel);
			ClientSize = new Size(680, 280);
			ShowInTaskbar = false;
		}
	}

	public static class AppSettings
	{
		public static IntPtr HostWindowHandle => AP.MainWindow.Handle;
		/// <summary>0: a document closed from its tab is saved first when it has changes.</summary>
		public static int Mode = 0;
	}

	/// <summary>
	/// The field order Left, Top, Right, Bottom matches the Win32 RECT that GetWindowRect fills by
	/// reference.
	/// </summary>
	public struct WindowRect
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	internal static class NativeMethods
	{
		[DllImport("user32.dll")]
		internal static extern bool GetWindowRect(IntPtr hWnd, ref WindowRect rect);

		[DllImport("user32.dll")]
		internal static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags);

		[DllImport("user32.dll")]
		internal static extern bool SetForegroundWindow(IntPtr hWnd);
	}

	public static class LayoutHelper
	{
		/// <summary>Puts the tabs bar at the top left of the host window.</summary>
		public static void UpdateLayout()
		{
			if (PluginStart.TabsForm == null) return;
			WindowRect rect = default(WindowRect);
			// Only the left and top edges are used, and the bar keeps its own size.
			NativeMethods.GetWindowRect(AppSettings.HostWindowHandle, ref rect);
			PluginStart.TabsForm.Location = new Point(rect.Left, rect.Top);
		}
	}

	public static class StringUtil
	{
		/// <summary>
		/// Null, empty, non-numeric and out-of-range text all give 0, so a result of 0 cannot be
		/// told apart from "0".
		/// </summary>
		public static int ToInt(string text) => int.TryParse(text, out int value) ? value : 0;
	}
}

namespace ETool.Properties
{
	/// <summary>The tabs bar's images: blank placeholders, the art is not part of these sources.</summary>
	internal static class Resources
	{
		/// <summary>
		/// Each access creates a new 16×16 bitmap, which the caller then owns.
		/// </summary>
		internal static Bitmap Setting_Image => new Bitmap(16, 16);
		internal static Bitmap Preview_Image => new Bitmap(16, 16);
	}
}
