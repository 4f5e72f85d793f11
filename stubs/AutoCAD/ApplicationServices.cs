// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: not AutoCAD, the document manager of a console host
// with its documents, their windows and events, and a table of system variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
	public class DocumentWindow
	{
		private readonly Document document;
		internal DocumentWindow(Document document, string text) { this.document = document; Text = text; }
		public string Text { get; set; }
		public void Close() => Application.DocumentManager.Close(document);
	}

	public class Window
	{
		public IntPtr Handle { get; internal set; }
	}

	public class Document
	{
		internal Document(string name)
		{
			Name = name;
			Database = new Database(true, false) { Filename = name };
			Editor = new Editor(this);
			Window = new DocumentWindow(this, System.IO.Path.GetFileName(name));
			Database.SaveComplete += (s, e) => { Name = e.FileName; Window.Text = System.IO.Path.GetFileName(e.FileName); };
		}
		public string Name { get; internal set; }
		public Database Database { get; }
		public Editor Editor { get; }
		public DocumentWindow Window { get; }
		public bool IsReadOnly { get; set; }
		public bool IsDisposed { get; internal set; }
		public TransactionManager TransactionManager => Database.TransactionManager;
		/// <summary>Prints the string that AutoCAD would run as typed commands.</summary>
		public void SendStringToExecute(string command, bool wrapUp, bool forceExecution, bool activate) =>
			Editor.Output.WriteLine("\nCommand: " + command.TrimEnd());
	}

	public class DocumentCollectionEventArgs : EventArgs
	{
		public DocumentCollectionEventArgs(Document document) { Document = document; }
		public Document Document { get; }
	}
	public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

	public class DocumentDestroyedEventArgs : EventArgs
	{
		public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
		public string FileName { get; }
	}
	public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

	public class DocumentCollection : IEnumerable
	{
		private readonly List<Document> documents = new List<Document>();
		private Document active;
		public event DocumentCollectionEventHandler DocumentCreated;
		public event DocumentCollectionEventHandler DocumentActivated;
		public event DocumentDestroyedEventHandler DocumentDestroyed;
		public int Count => documents.Count;
		public Document MdiActiveDocument
		{
			get => active;
			set
			{
				if (value == active) return;
				active = value;
				if (value != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
			}
		}

		/// <summary>Opens a new, empty drawing under the given name and makes it the active one.</summary>
		public Document Add(string name)
		{
			var document = new Document(name);
			documents.Add(document);
			DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
			MdiActiveDocument = document;
			return document;
		}

		internal void Close(Document document)
		{
			if (!documents.Remove(document)) return;
			document.IsDisposed = true;
			if (active == document) MdiActiveDocument = documents.Count > 0 ? documents[documents.Count - 1] : null;
			DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(document.Name));
		}

		public IEnumerator GetEnumerator() => documents.ToArray().GetEnumerator();
	}

	public static class Application
	{
		private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static Window MainWindow { get; } = new Window();
		/// <summary>A variable never set reads 0.</summary>
		public static object GetSystemVariable(string name) => variables.TryGetValue(name, out object v) ? v : 0;
		/// <summary>
		/// Any name is stored with any value, unlike AutoCAD, which throws for a name that is not a
		/// system variable.
		/// </summary>
		public static void SetSystemVariable(string name, object value) => variables[name] = value;
		/// <summary>
		/// The form opens with no owner window, unlike AutoCAD, which shows the dialog parented to
		/// its main window.
		/// </summary>
		public static DialogResult ShowModalDialog(Form form) => form.ShowDialog();
	}
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
	}
}
