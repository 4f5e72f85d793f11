using System;
using System.ComponentModel;
using System.IO;
using App.LayerTools;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Xunit;

public class CommandTests
{
	private static string Run(Action command, string input)
	{
		if (Application.DocumentManager.MdiActiveDocument == null) Application.DocumentManager.Add("Drawing1.dwg");
		var output = new StringWriter();
		Editor.Input = new StringReader(input);
		Editor.Output = output;
		command();
		return output.ToString();
	}

	[Fact]
	public void LayerCommandStopsAtItsLicenceCheck()
	{
		Database db = Application.DocumentManager.Count == 0 ? Application.DocumentManager.Add("Drawing1.dwg").Database : Application.DocumentManager.MdiActiveDocument.Database;
		var layer = (LayerTableRecord)db.Clayer.GetObject(OpenMode.ForRead);
		layer.IsLocked = true;
		string output = Run(DimensionHelpers.TurnOnAllLayers, "");
		Assert.Contains("valid license cannot be granted", output);
		Assert.True(layer.IsLocked);
	}

	[Fact]
	public void DrawingCommandStopsAtItsLicenceCheck()
	{
		string output = Run(DimensionHelpers.DrawCornerPolyline, "0,0\n10,0\n\n");
		Assert.Contains("valid license cannot be granted", output);
		var bt = (BlockTable)Application.DocumentManager.MdiActiveDocument.Database.BlockTableId.GetObject(OpenMode.ForRead);
		Assert.Empty((BlockTableRecord)bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead));
	}

	[Fact]
	public void LicensedClassIsRefused()
	{
		Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(DimensionHelpers)));
		Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(DimensionHelpers)));
	}
}
