// Stand-in for the AutoCAD host: a console program that opens a new drawing, loads the plug-in (ETool.dll beside it),
// calls its IExtensionApplication.Initialize, then runs each command named on its command line as a user types it,
// answering prompts from standard input, and after each prints the drawing's layers and entities. A modal Windows
// Forms dialog is answered from standard input too: one line per text box, in tab order, then its OK button (Cancel
// once the input has ended).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

public static class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		Document document = Application.DocumentManager.Add("Drawing1.dwg");
		Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ETool.dll"));
		foreach (Type type in plugin.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
		{
			((IExtensionApplication)Activator.CreateInstance(type)).Initialize();
		}
		var dialogs = new Timer { Interval = 100 };
		dialogs.Tick += (s, e) => AnswerDialogs();
		dialogs.Start();
		foreach (string name in args)
		{
			MethodInfo command = FindCommand(plugin, name);
			Console.WriteLine("Command: " + name);
			if (command == null)
			{
				Console.WriteLine("Unknown command \"" + name + "\".");
				return 1;
			}
			command.Invoke(null, null);
			PrintDrawing(Console.Out, Application.DocumentManager.MdiActiveDocument.Database);
		}
		return 0;
	}

	/// <summary>The plug-in's method registered as the command, as AutoCAD finds it by its [CommandMethod] name.</summary>
	public static MethodInfo FindCommand(Assembly plugin, string name) =>
		plugin.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
			.FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => string.Equals(a.GlobalName, name, StringComparison.OrdinalIgnoreCase)));

	private static void AnswerDialogs()
	{
		foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
		{
			Console.WriteLine("Dialog: " + form.GetType().Name);
			bool answered = true;
			foreach (TextBox box in Descendants(form).OfType<TextBox>().OrderBy(b => b.TabIndex))
			{
				string line = Editor.Input.ReadLine();
				if (line == null) { answered = false; break; }
				box.Text = line;
			}
			if (answered && form.AcceptButton != null) form.AcceptButton.PerformClick();
			else form.DialogResult = DialogResult.Cancel;
		}
	}

	private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent) =>
		parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

	public static void PrintDrawing(TextWriter output, Database db)
	{
		output.WriteLine();
		output.WriteLine("Layers:");
		foreach (ObjectId id in (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead))
		{
			var layer = (LayerTableRecord)id.GetObject(OpenMode.ForRead);
			output.WriteLine("  {0} {1} {2} {3}{4}", layer.Name, layer.IsOff ? "off" : "on", layer.IsFrozen ? "frozen" : "thawed", layer.IsLocked ? "locked" : "unlocked", id == db.Clayer ? " (current)" : "");
		}
		output.WriteLine("Entities:");
		foreach (ObjectId btrId in (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))
		{
			var btr = (BlockTableRecord)btrId.GetObject(OpenMode.ForRead);
			foreach (ObjectId id in btr)
			{
				var entity = (Entity)id.GetObject(OpenMode.ForRead);
				output.WriteLine("  {0} {1} [{2}] layer {3}: {4}", entity.GetType().Name, id.Handle, btr.Name, entity.Layer, string.Join(" ", entity.Points));
			}
		}
	}
}
