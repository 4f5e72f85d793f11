using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using App.LayerTools;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Xunit;

/// <summary>Each job as a user meets it on a machine without a licence: it stops at its check and says so.</summary>
public class JobTests
{
	private const string Refusal = "valid license cannot be granted";

	/// <summary>Layer 0 locked and a line in model space, selected, so a command that ran would change something.</summary>
	private static Document OpenDrawing()
	{
		// Reuses the active document when one exists, so every in-process test works on the same
		// drawing.
		Document document = Application.DocumentManager.MdiActiveDocument ?? Application.DocumentManager.Add("Drawing1.dwg");
		Database db = document.Database;
		((LayerTableRecord)db.Clayer.GetObject(OpenMode.ForWrite)).IsLocked = true;
		var bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
		var modelSpace = (BlockTableRecord)bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite);
		// The line is added, and made the pick-first selection, only while model space is empty,
		// so repeated calls do not pile up lines.
		if (!modelSpace.GetEnumerator().MoveNext()) document.Editor.PickFirst = new[] { modelSpace.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0))) };
		return document;
	}

	private static string Drawing(Database db)
	{
		var text = new StringWriter();
		Program.PrintDrawing(text, db);
		return text.ToString();
	}

	private static string Typed(Action job, string input)
	{
		var output = new StringWriter();
		// Editor.Input and Editor.Output are static and stay pointed at these streams after the
		// job returns, until the next Typed call replaces them.
		Editor.Input = new StringReader(input);
		Editor.Output = output;
		job();
		return output.ToString();
	}

	[Theory]
	[InlineData("ETDDX")]
	[InlineData("ETTCZHH")]
	[InlineData("ETTCQK")]
	[InlineData("ETXCGB")]
	[InlineData("ETXCXSH")]
	[InlineData("ETXCSD")]
	[InlineData("ETXCJS")]
	[InlineData("ETXCFS")]
	[InlineData("ETXCDQ")]
	[InlineData("ETXCSHCH")]
	[InlineData("ETTCGM")]
	[InlineData("ETTCQZH")]
	[InlineData("ETTCHZH")]
	[InlineData("ETTCHB")]
	[InlineData("ETXFTC1")]
	[InlineData("ETCZHTC")]
	[InlineData("ETXFCZHTC")]
	[InlineData("ETXFCZHTC2")]
	[InlineData("ETXFBDTC")]
	[InlineData("ETYCHWZ")]
	[InlineData("ETYCHZHSH")]
	[InlineData("ETTM")]
	[InlineData("ETZHX")]
	public void CommandStopsAtItsLicenceCheck(string name)
	{
		Database db = OpenDrawing().Database;
		string before = Drawing(db);
		var command = Program.FindCommand(typeof(DimensionHelpers).Assembly, name);
		// The answers are a number, three points and an empty line, so a command that got past its
		// check would have input for its prompts. If FindCommand finds no method, command is null
		// and Invoke throws, which fails that case.
		string output = Typed(() => command.Invoke(null, null), "8\n0,0\n10,0\n10,10\n\n");
		Assert.Contains(Refusal, output);
		// The printed layers and entities must match exactly, so the locked layer 0 and the line
		// must be untouched.
		Assert.Equal(before, Drawing(db));
	}

	[Fact]
	public void TabsBarStartShowsTheRefusal()
	{
		OpenDrawing();
		string output = Typed(() => new PluginStart().Initialize(), "");
		Assert.Contains(Refusal + " for the type App.LayerTools.DocumentTabsForm", output);
		// TabsForm must stay null once the tabs form is refused.
		Assert.Null(PluginStart.TabsForm);
	}

	[Fact]
	public void LicensedClassIsRefusedEachTime()
	{
		// Validated twice to show that a refusal does not turn into a pass on a second call.
		Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(DimensionHelpers)));
		Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(DimensionHelpers)));
	}

	[Fact]
	public void HostIsRefusedByTheLicenceServer()
	{
		string host = typeof(Program).Assembly.Location;
		using (var server = new LicenseServer(27900))
		using (Process run = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" ETTCQK") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true }))
		{
			// Closing standard input gives the child's prompts and dialogs end of input at once
			// instead of leaving them waiting.
			run.StandardInput.Close();
			string output = run.StandardOutput.ReadToEnd() + run.StandardError.ReadToEnd();
			Assert.True(run.WaitForExit(30000));
			Assert.Contains(Refusal + " for the type App.LayerTools.DimensionHelpers", output);
			Assert.Contains("(NetworkLicenseDenied)", output);
			Assert.NotNull(server.LastRequest);
			// The child starts from its own new drawing, so layer 0 unlocked and current with no
			// entities listed means the command changed nothing; removing carriage returns lets
			// either line ending match.
			Assert.Contains("  0 on thawed unlocked (current)\nEntities:\n", output.Replace("\r", ""));
		}
	}
}
