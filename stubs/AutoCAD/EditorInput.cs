// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: not AutoCAD. The Editor reads what the user types from its
// input (standard input by default), one answer a line: "x,y" or "x,y,z" for a point, a word for a keyword,
// entity handles for a selection, an empty line for Enter, "*" or the end of input for Esc. It writes prompts
// and messages to its output (standard output by default).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { None = 5000, Modeless = 5027, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }
	public enum CursorType { NotSpecified, Crosshair, RectangularCursor, RubberBand }
	public enum SamplerStatus { OK, NoChange, Cancel }

	public class Keyword
	{
		public string GlobalName { get; internal set; }
		public string LocalName { get; internal set; }
		public string DisplayName { get; internal set; }
		public bool Visible { get; internal set; } = true;
		public bool Enabled { get; internal set; } = true;
	}

	public class KeywordCollection : IEnumerable
	{
		private readonly List<Keyword> items = new List<Keyword>();
		public string Default { get; set; }
		public int Count => items.Count;
		public void Add(string globalName) => Add(globalName, globalName, globalName, true, true);
		public void Add(string globalName, string localName) => Add(globalName, localName, localName, true, true);
		public void Add(string globalName, string localName, string displayName) => Add(globalName, localName, displayName, true, true);
		public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) =>
			items.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName, Visible = visible, Enabled = enabled });
		public void Clear() { items.Clear(); Default = null; }
		/// <summary>The global name of the enabled keyword whose global or local name is typed (any case), or null.</summary>
		internal string Match(string typed) => items.FirstOrDefault(k => k.Enabled &&
			(string.Equals(k.GlobalName, typed, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, typed, StringComparison.OrdinalIgnoreCase)))?.GlobalName;
		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	public abstract class PromptOptions
	{
		protected PromptOptions(string message) { Message = message; }
		public string Message { get; set; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
		public bool AllowNone { get; set; }
		/// <summary>Keywords are the space-separated words of the second argument.</summary>
		public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
		{
			Message = messageAndKeywords;
			Keywords.Clear();
			foreach (string k in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(k);
		}
	}

	public class PromptPointOptions : PromptOptions
	{
		public PromptPointOptions(string message) : base(message) { }
		public bool UseBasePoint { get; set; }
		public Point3d BasePoint { get; set; }
	}

	public class PromptKeywordOptions : PromptOptions
	{
		public PromptKeywordOptions(string message) : base(message) { }
	}

	public class PromptStringOptions : PromptOptions
	{
		public PromptStringOptions(string message) : base(message) { }
		public bool AllowSpaces { get; set; }
		public string DefaultValue { get; set; } = "";
		public bool UseDefaultValue { get; set; }
	}

	public class PromptEntityOptions : PromptOptions
	{
		public PromptEntityOptions(string message) : base(message) { }
	}

	public class PromptResult
	{
		internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
		public PromptStatus Status { get; }
		public string StringResult { get; }
	}

	public class PromptPointResult : PromptResult
	{
		internal PromptPointResult(PromptStatus status, string text, Point3d value) : base(status, text) { Value = value; }
		public Point3d Value { get; }
	}

	public class PromptEntityResult : PromptResult
	{
		internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status, null) { ObjectId = id; }
		public ObjectId ObjectId { get; }
	}

	public class SelectionSet
	{
		private readonly ObjectId[] ids;
		internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
		public int Count => ids.Length;
		public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
	}

	public class PromptSelectionResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
		public PromptStatus Status { get; }
		public SelectionSet Value { get; }
	}

	public class JigPromptPointOptions : PromptPointOptions
	{
		public JigPromptPointOptions(string message) : base(message) { }
		public CursorType Cursor { get; set; }
	}

	public abstract class JigPrompts
	{
		public abstract PromptPointResult AcquirePoint(JigPromptPointOptions options);
	}

	public abstract class Jig { }

	public abstract class DrawJig : Jig
	{
		protected abstract SamplerStatus Sampler(JigPrompts prompts);
		protected abstract bool WorldDraw(WorldDraw draw);
	}

	public class Editor
	{
		private readonly Document document;
		internal Editor(Document document) { this.document = document; }

		/// <summary>Where typed answers come from and where messages go: the host's console unless set.</summary>
		public static TextReader Input { get; set; } = Console.In;
		public static TextWriter Output { get; set; } = Console.Out;

		/// <summary>The pick-first selection that SelectImplied returns (the host fills it).</summary>
		public ObjectId[] PickFirst { get; set; } = new ObjectId[0];
		public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

		public void WriteMessage(string message, params object[] parameters) =>
			Output.Write(parameters.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, parameters));

		/// <summary>Reads one answer; null stands for Esc ("*" or the end of input).</summary>
		private string Ask(PromptOptions options)
		{
			Output.Write("\n" + options.Message + ": ");
			string line = Input.ReadLine();
			Output.WriteLine(line ?? "*");
			return line == null || line.Trim() == "*" ? null : line.Trim();
		}

		private PromptResult KeywordOrNone(PromptOptions options, string text, out bool handled)
		{
			handled = true;
			if (text == null) return new PromptResult(PromptStatus.Cancel, null);
			if (text.Length == 0)
				return options.Keywords.Default != null ? new PromptResult(PromptStatus.Keyword, options.Keywords.Default)
					: new PromptResult(options.AllowNone ? PromptStatus.None : PromptStatus.Error, "");
			// Only a whole global or local name matches, unlike AutoCAD, which also takes the
			// abbreviation marked by a keyword's capital letters.
			string keyword = options.Keywords.Match(text);
			if (keyword != null) return new PromptResult(PromptStatus.Keyword, keyword);
			handled = false;
			return null;
		}

		/// <summary>
		/// UseBasePoint and BasePoint are not read, so no rubber band is drawn and typed
		/// coordinates come back as they are. No @ relative input is understood.
		/// </summary>
		public PromptPointResult GetPoint(PromptPointOptions options)
		{
			string text = Ask(options);
			PromptResult r = KeywordOrNone(options, text, out bool handled);
			if (handled) return new PromptPointResult(r.Status, r.StringResult, default(Point3d));
			double[] c = text.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
			// Input that isn't two or three numbers returns Error at once, unlike AutoCAD, which
			// reports an invalid point and asks again.
			if ((c.Length != 2 && c.Length != 3) || c.Any(double.IsNaN)) return new PromptPointResult(PromptStatus.Error, text, default(Point3d));
			return new PromptPointResult(PromptStatus.OK, null, new Point3d(c[0], c[1], c.Length == 3 ? c[2] : 0));
		}

		public PromptResult GetKeywords(PromptKeywordOptions options)
		{
			string text = Ask(options);
			PromptResult r = KeywordOrNone(options, text, out bool handled);
			if (handled) return r.Status == PromptStatus.Keyword ? new PromptResult(PromptStatus.OK, r.StringResult) : r;
			// An unknown word returns Error, unlike AutoCAD, which reports an invalid keyword and
			// asks again.
			return new PromptResult(PromptStatus.Error, text);
		}

		public PromptResult GetString(PromptStringOptions options)
		{
			string text = Ask(options);
			if (text == null) return new PromptResult(PromptStatus.Cancel, null);
			if (text.Length == 0 && options.UseDefaultValue) text = options.DefaultValue;
			if (!options.AllowSpaces && text.Contains(" ")) text = text.Substring(0, text.IndexOf(' '));
			return new PromptResult(PromptStatus.OK, text);
		}

		private ObjectId[] ReadHandles(string text) =>
			text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => long.TryParse(s, out long h) ? document.Database.GetObjectId(h) : ObjectId.Null)
				.Where(id => !id.IsNull).ToArray();

		public PromptEntityResult GetEntity(PromptEntityOptions options)
		{
			string text = Ask(options);
			if (text == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
			if (text.Length == 0) return new PromptEntityResult(PromptStatus.None, ObjectId.Null);
			ObjectId[] ids = ReadHandles(text);
			return ids.Length == 0 ? new PromptEntityResult(PromptStatus.Error, ObjectId.Null) : new PromptEntityResult(PromptStatus.OK, ids[0]);
		}

		public PromptSelectionResult GetSelection()
		{
			string text = Ask(new PromptStringOptions("Select objects"));
			if (text == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
			ObjectId[] ids = ReadHandles(text);
			return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
		}

		public PromptSelectionResult SelectImplied() =>
			PickFirst.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(PickFirst));

		/// <summary>Prints the command and its arguments, as AutoCAD's command line would take them.</summary>
		public void Command(params object[] parameters) =>
			Output.WriteLine("\nCommand: " + string.Join(" ", parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
	}
}
