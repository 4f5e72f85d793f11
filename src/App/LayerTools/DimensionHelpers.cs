/*
 * Defines AutoCAD commands that collect points from the active editor and draw polylines, labels
 * and chains of lines into the drawing. Each command first calls
 * ResourceStringReader.IsCommandAllowed with its own index and returns without drawing if that
 * fails. The two polyline commands create one Polyline when the second point arrives, then reopen
 * it by its ObjectId in a new committed transaction for each further point. A label is placed at
 * the last point, using DrawingSettings.LabelText after LabelTextDialog closes with OK, and that
 * ends the command. The other two commands draw an underlined label sized from
 * DrawingSettings.Scale, and a chain of separate lines whose layer follows
 * DrawingSettings.LineType.
 */
using App.Resources;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using HardwareLicensing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App.LayerTools
{
	[LicenseProvider(typeof(ActivationLicenseProvider))]
	public static partial class DimensionHelpers
	{
		/// <summary>
		/// Grows one polyline, one vertex per picked point, with a rubber band from the last point.
		/// A keyword reply ends point entry and places a label at the last point, oriented by the
		/// direction of the last segment. Cancel ends the command and leaves the polyline as drawn.
		/// </summary>
		[CommandMethod("ETYCHWZ")]
		public static void DrawCornerPolyline()
		{
			Document document = Application.DocumentManager.MdiActiveDocument;
			Database database = document.Database;
			Editor editor = document.Editor;
			if (!ResourceStringReader.IsCommandAllowed(124))
			{
				return;
			}
			// objectId is set once the polyline is created at the second point. i is the index of
			// the newest accepted point, so points[i] is always the rubber-band base.
			ObjectId objectId = ObjectId.Null;
			int i = 0;
			List<Point3d> points = new List<Point3d>();
			PromptPointOptions promptPointOptions = new PromptPointOptions(ResourceStringReader.DecryptString(928));
			promptPointOptions.AllowNone = true;
			PromptPointResult promptPointResult = editor.GetPoint(promptPointOptions);
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return;
			}
			points.Add(promptPointResult.Value);
			promptPointOptions.UseBasePoint = true;
			promptPointOptions.BasePoint = points[i];
			promptPointResult = editor.GetPoint(promptPointOptions);
			// Only Cancel returns here. Any other non-OK, non-keyword status fails the loop test
			// below, so the command ends with nothing drawn.
			if (promptPointResult.Status == PromptStatus.Cancel)
			{
				return;
			}
			while (promptPointResult.Status == PromptStatus.Keyword || promptPointResult.Status == PromptStatus.OK)
			{
				if (promptPointResult.Status == PromptStatus.Keyword)
				{
					LabelTextDialog inputDialog = new LabelTextDialog();
					inputDialog.StartPosition = FormStartPosition.CenterScreen;
					if (inputDialog.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					// The last segment counts as horizontal when its two ends differ in Y by less
					// than 1.0. The label is then unrotated and sits 30*Scale/100 above the end
					// point; with Scale 100 that is 30 units.
					if (System.Math.Abs(points[i].Y - points[i - 1].Y) < 1.0)
					{
						// For a rightward segment the text is shifted left by textWidth*Scale/100
						// so it ends near the end point. With Scale 100 and a width of 50, it
						// starts 50 units left of the point.
						if (points[i].X > points[i - 1].X)
						{
							double textWidth = EntityEditor.GetTextWidth(DrawingSettings.LabelText, DrawingSettings.Scale * 3.0, 0.7);
							DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(88), DrawingSettings.Scale * 3.0, AttachmentPoint.BottomLeft, 0.0, 0.0, new Point3d(points[i].X - textWidth * DrawingSettings.Scale / 100.0, points[i].Y + 30.0 * DrawingSettings.Scale / 100.0, 0.0), ResourceStringReader.DecryptString(932), 0.7);
						}
						else
						{
							DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(88), DrawingSettings.Scale * 3.0, AttachmentPoint.BottomLeft, 0.0, 0.0, new Point3d(points[i].X, points[i].Y + 30.0 * DrawingSettings.Scale / 100.0, 0.0), ResourceStringReader.DecryptString(932), 0.7);
						}
						return;
					}
					// Any other segment gets text rotated by π/2, set 30*Scale/100 to the left of
					// the end point. For an upward segment it is also moved down by the text
					// width, so it finishes at the end point.
					if (points[i].Y > points[i - 1].Y)
					{
						double textWidth = EntityEditor.GetTextWidth(DrawingSettings.LabelText, DrawingSettings.Scale * 3.0, 0.7);
						DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(88), DrawingSettings.Scale * 3.0, AttachmentPoint.BottomLeft, 0.0, System.Math.PI / 2, new Point3d(points[i].X - 30.0 * DrawingSettings.Scale / 100.0, points[i].Y - textWidth * DrawingSettings.Scale / 100.0, 0.0), ResourceStringReader.DecryptString(932), 0.7);
					}
					else
					{
						DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(88), DrawingSettings.Scale * 3.0, AttachmentPoint.BottomLeft, 0.0, System.Math.PI / 2, new Point3d(points[i].X - 30.0 * DrawingSettings.Scale / 100.0, points[i].Y, 0.0), ResourceStringReader.DecryptString(932), 0.7);
					}
					return;
				}
				points.Add(promptPointResult.Value);
				// The second point creates the polyline and puts it in model space. Every later
				// point goes to the else branch, which needs the objectId saved here.
				if (points.Count == 2)
				{
					Polyline polyline = new Polyline();
					polyline.AddVertexAt(0, new Point2d(points[0].X, points[0].Y), 0.0, 0.0, 0.0);
					polyline.AddVertexAt(1, new Point2d(points[1].X, points[1].Y), 0.0, 0.0, 0.0);
					EntityEditor.SetLayer(polyline, ResourceStringReader.DecryptString(132));
					objectId = DatabaseHelper.AddToModelSpace(database, polyline);
				}
				else
				{
					// Each added vertex is committed in its own transaction, so the polyline is
					// already in the database when the user cancels later.
					using (Transaction transaction = database.TransactionManager.StartTransaction())
					{
						Polyline polyline = transaction.GetObject(objectId, OpenMode.ForWrite) as Polyline;
						if (polyline != null)
						{
							// i+1 equals the current vertex count, so the vertex is appended at
							// the end. On the third pick, i is 1 and the new vertex takes index 2.
							polyline.AddVertexAt(i + 1, new Point2d(points[i + 1].X, points[i + 1].Y), 0.0, 0.0, 0.0);
							EntityEditor.SetLayer(polyline, ResourceStringReader.DecryptString(132));
							polyline.ConstantWidth = 0.0;
						}
						transaction.Commit();
					}
				}
				// Advancing i moves the rubber-band base to the point just added.
				i++;
				promptPointOptions.BasePoint = points[i];
				// A keyword is offered only from this point on, when at least one segment exists,
				// so points[i - 1] in the label branch always has an element. The same keyword is
				// also made the default.
				promptPointOptions.SetMessageAndKeywords(ResourceStringReader.DecryptString(936), ResourceStringReader.DecryptString(940));
				promptPointOptions.Keywords.Default = ResourceStringReader.DecryptString(940);
				promptPointResult = editor.GetPoint(promptPointOptions);
				if (promptPointResult.Status == PromptStatus.Cancel)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same polyline growth as DrawCornerPolyline, with other prompt and layer strings.
		/// Pressing Enter (status None) after at least one segment places a label at the last point
		/// and ends the command.
		/// </summary>
		[CommandMethod("ETYCHZHSH")]
		public static void DrawLabeledCornerPolyline()
		{
			Document document = Application.DocumentManager.MdiActiveDocument;
			Database database = document.Database;
			Editor editor = document.Editor;
			if (!ResourceStringReader.IsCommandAllowed(128))
			{
				return;
			}
			ObjectId objectId = ObjectId.Null;
			int i = 0;
			List<Point3d> points = new List<Point3d>();
			PromptPointOptions promptPointOptions = new PromptPointOptions(ResourceStringReader.DecryptString(944));
			promptPointOptions.AllowNone = true;
			PromptPointResult promptPointResult = editor.GetPoint(promptPointOptions);
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return;
			}
			points.Add(promptPointResult.Value);
			promptPointOptions.UseBasePoint = true;
			promptPointOptions.BasePoint = points[i];
			promptPointResult = editor.GetPoint(promptPointOptions);
			if (promptPointResult.Status == PromptStatus.Cancel)
			{
				return;
			}
			while (promptPointResult.Status == PromptStatus.OK || promptPointResult.Status == PromptStatus.None || promptPointResult.Status == PromptStatus.Keyword)
			{
				if (promptPointResult.Status == PromptStatus.None)
				{
					// With i still 0 only one point exists, so there is no segment to orient a
					// label by and the command ends with nothing drawn.
					if (i == 0)
					{
						return;
					}
					LabelTextDialog inputDialog = new LabelTextDialog();
					inputDialog.StartPosition = FormStartPosition.CenterScreen;
					if (inputDialog.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					// The text is anchored at the last point with height Scale/100*TextHeight.
					// Scale 100 and TextHeight 3.5 give 3.5. A rightward segment uses BottomRight
					// so the text ends at the point; otherwise BottomLeft makes it start there.
					if (points[i].X > points[i - 1].X)
					{
						DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(80), DrawingSettings.Scale / 100.0 * DrawingSettings.TextHeight, AttachmentPoint.BottomRight, 0.0, 0.0, points[i], ResourceStringReader.DecryptString(932), 0.7);
					}
					else
					{
						DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(80), DrawingSettings.Scale / 100.0 * DrawingSettings.TextHeight, AttachmentPoint.BottomLeft, 0.0, 0.0, points[i], ResourceStringReader.DecryptString(932), 0.7);
					}
					return;
				}
				points.Add(promptPointResult.Value);
				if (points.Count == 2)
				{
					Polyline polyline = new Polyline();
					polyline.AddVertexAt(0, new Point2d(points[0].X, points[0].Y), 0.0, 0.0, 0.0);
					polyline.AddVertexAt(1, new Point2d(points[1].X, points[1].Y), 0.0, 0.0, 0.0);
					EntityEditor.SetLayer(polyline, ResourceStringReader.DecryptString(80));
					objectId = DatabaseHelper.AddToModelSpace(database, polyline);
				}
				else
				{
					using (Transaction transaction = database.TransactionManager.StartTransaction())
					{
						Polyline polyline = transaction.GetObject(objectId, OpenMode.ForWrite) as Polyline;
						if (polyline != null)
						{
							polyline.AddVertexAt(i + 1, new Point2d(points[i + 1].X, points[i + 1].Y), 0.0, 0.0, 0.0);
							EntityEditor.SetLayer(polyline, ResourceStringReader.DecryptString(80));
							polyline.ConstantWidth = 0.0;
						}
						transaction.Commit();
					}
				}
				i++;
				promptPointOptions.BasePoint = points[i];
				// Only the message changes and no keywords are set, so Enter is the way to finish
				// with a label.
				promptPointOptions.Message = ResourceStringReader.DecryptString(948);
				promptPointResult = editor.GetPoint(promptPointOptions);
				if (promptPointResult.Status == PromptStatus.Cancel)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Asks for the label text first, then the insertion point. It writes the label at height
		/// Scale/100*600, measures its real width, and draws a wide underline below it. Two more
		/// texts follow: a fixed note under the line and a scale note to the right of the label.
		/// </summary>
		[CommandMethod("ETTM")]
		public static void DrawTotalLengthLabel()
		{
			Document document = Application.DocumentManager.MdiActiveDocument;
			Database database = document.Database;
			Editor editor = document.Editor;
			if (!ResourceStringReader.IsCommandAllowed(132))
			{
				return;
			}
			LabelTextDialog inputDialog = new LabelTextDialog();
			inputDialog.StartPosition = FormStartPosition.CenterScreen;
			if (inputDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			PromptPointOptions promptOptions = new PromptPointOptions(ResourceStringReader.DecryptString(952));
			PromptPointResult promptPointResult = editor.GetPoint(promptOptions);
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return;
			}
			Point3d position = promptPointResult.Value;
			ObjectId labelId = DatabaseHelper.AddText(database, DrawingSettings.LabelText, ResourceStringReader.DecryptString(124), DrawingSettings.Scale / 100.0 * 600.0, AttachmentPoint.BottomLeft, 0.0, 0.0, position, ResourceStringReader.DecryptString(48), 0.7);
			// The width is replaced inside the transaction by the extents of the text just added,
			// so the line and the scale note follow the real text length.
			double width = 1000.0;
			using (Transaction transaction = labelId.Database.TransactionManager.StartTransaction())
			{
				DBText dbText = transaction.GetObject(labelId, OpenMode.ForRead) as DBText;
				width = dbText.GeometricExtents.MaxPoint.X - dbText.GeometricExtents.MinPoint.X;
				transaction.Commit();
			}
			// Every offset is proportional to Scale/100. With Scale 50: lineDrop 20, noteDrop 40,
			// start margin 5, end margin 50, scale gap 100, line width 15.
			double lineDrop = DrawingSettings.Scale / 100.0 * 40.0;
			double noteDrop = DrawingSettings.Scale / 100.0 * 80.0;
			double lineStartMargin = DrawingSettings.Scale / 100.0 * 10.0;
			double lineEndMargin = DrawingSettings.Scale / 100.0 * 100.0;
			double scaleTextGap = DrawingSettings.Scale / 100.0 * 200.0;
			double lineWidth = DrawingSettings.Scale / 100.0 * 30.0;
			// Text that IsWideText accepts gets the full end margin; other text gets 0.7 of it.
			// With Scale 100, the line ends at width+100 or at width+70 past the insertion X.
			if (ValueChecker.IsWideText(DrawingSettings.LabelText))
			{
				DatabaseHelper.AddWideLine(database, ResourceStringReader.DecryptString(124), new Point3d(position.X - lineStartMargin, position.Y - lineDrop, 0.0), new Point3d(position.X + width + lineEndMargin, position.Y - lineDrop, 0.0), lineWidth, lineWidth);
			}
			else
			{
				DatabaseHelper.AddWideLine(database, ResourceStringReader.DecryptString(124), new Point3d(position.X - lineStartMargin, position.Y - lineDrop, 0.0), new Point3d(position.X + width + lineEndMargin * 0.7, position.Y - lineDrop, 0.0), lineWidth, lineWidth);
			}
			// The note's bottom-left corner is noteDrop plus one text height below the label's
			// insertion point, so the note's top sits noteDrop below the label.
			DatabaseHelper.AddText(database, ResourceStringReader.DecryptString(956), ResourceStringReader.DecryptString(80), DrawingSettings.Scale / 100.0 * DrawingSettings.TextHeight, AttachmentPoint.BottomLeft, 0.0, 0.0, new Point3d(position.X, position.Y - noteDrop - DrawingSettings.Scale / 100.0 * DrawingSettings.TextHeight, 0.0), ResourceStringReader.DecryptString(48), 0.7);
			// Scale is cast to int, which truncates it, and formatted with the invariant culture.
			// A Scale of 100.7 prints as 100.
			DatabaseHelper.AddText(database, ResourceStringReader.DecryptString(960) + ((int)DrawingSettings.Scale).ToString(CultureInfo.InvariantCulture), ResourceStringReader.DecryptString(80), DrawingSettings.Scale / 100.0 * DrawingSettings.TextHeight, AttachmentPoint.BottomLeft, 0.0, 0.0, new Point3d(position.X + width + scaleTextGap, position.Y, 0.0), ResourceStringReader.DecryptString(48), 0.7);
		}

		/// <summary>
		/// Draws separate lines between consecutive picked points on a layer derived from
		/// DrawingSettings.LineType. A keyword reply can switch the type mid-command. Cancel or
		/// Enter ends the chain and moves every line drawn in this run onto the final layer.
		/// </summary>
		[CommandMethod("ETZHX")]
		public static void DrawChainedDimensions()
		{
			Document document = Application.DocumentManager.MdiActiveDocument;
			Database database = document.Database;
			Editor editor = document.Editor;
			if (!ResourceStringReader.IsCommandAllowed(136))
			{
				return;
			}
			int lastIndex = 0;
			// This layer is kept when LineType matches none of the values checked below.
			string layerName = ResourceStringReader.DecryptString(128);
			// Maps each known LineType value to a layer name. The value at index 940 uses whatever
			// layer is current in the drawing instead of a fixed one.
			if (DrawingSettings.LineType == ResourceStringReader.DecryptString(940))
			{
				layerName = DatabaseHelper.GetCurrentLayerName(database);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(768))
			{
				layerName = ResourceStringReader.DecryptString(132);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(16))
			{
				layerName = ResourceStringReader.DecryptString(128);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(964))
			{
				layerName = ResourceStringReader.DecryptString(124);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(968))
			{
				layerName = ResourceStringReader.DecryptString(972);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(976))
			{
				layerName = ResourceStringReader.DecryptString(140);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(980))
			{
				layerName = ResourceStringReader.DecryptString(136);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(984))
			{
				layerName = ResourceStringReader.DecryptString(340);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(988))
			{
				layerName = ResourceStringReader.DecryptString(344);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(992))
			{
				layerName = ResourceStringReader.DecryptString(108);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(996))
			{
				layerName = ResourceStringReader.DecryptString(116);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(1000))
			{
				layerName = ResourceStringReader.DecryptString(120);
			}
			else if (DrawingSettings.LineType == ResourceStringReader.DecryptString(1004))
			{
				layerName = ResourceStringReader.DecryptString(80);
			}
			List<Point3d> points = new List<Point3d>();
			List<ObjectId> lineIds = new List<ObjectId>();
			// The prompt text embeds the current LineType so the user sees which layer type is
			// active.
			PromptPointOptions promptOptions = new PromptPointOptions(ResourceStringReader.DecryptString(1008) + DrawingSettings.LineType + ResourceStringReader.DecryptString(1012));
			promptOptions.AllowNone = true;
			PromptPointResult promptPointResult = editor.GetPoint(promptOptions);
			points.Add(promptPointResult.Value);
			// Only Cancel returns here. Enter (None) fails the loop test and ends the command with
			// nothing drawn.
			if (promptPointResult.Status == PromptStatus.Cancel)
			{
				return;
			}
			promptOptions.UseBasePoint = true;
			while (promptPointResult.Status == PromptStatus.Keyword || promptPointResult.Status == PromptStatus.OK)
			{
				// Each pass rubber-bands from the last endpoint and offers the type keywords
				// again, because the keyword branch below clears them.
				promptOptions.BasePoint = points[lastIndex];
				promptOptions.SetMessageAndKeywords(ResourceStringReader.DecryptString(1016) + DrawingSettings.LineType + ResourceStringReader.DecryptString(1020), ResourceStringReader.DecryptString(1024));
				promptPointResult = editor.GetPoint(promptOptions);
				// After a keyword, the message is switched and the keywords are cleared, so the
				// follow-up prompt takes only a point or an exit.
				if (promptPointResult.Status == PromptStatus.Keyword)
				{
					promptOptions.Message = ResourceStringReader.DecryptString(1028);
					promptOptions.Keywords.Clear();
					// Same mapping as at the start of the command. The chosen value is also
					// written back to DrawingSettings.LineType, so it shows in later prompts and
					// is the starting type the next time the command runs.
					if (promptPointResult.StringResult == ResourceStringReader.DecryptString(940))
					{
						layerName = DatabaseHelper.GetCurrentLayerName(database);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(940);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(768))
					{
						layerName = ResourceStringReader.DecryptString(132);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(768);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(16))
					{
						layerName = ResourceStringReader.DecryptString(128);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(16);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(964))
					{
						layerName = ResourceStringReader.DecryptString(124);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(964);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(968))
					{
						layerName = ResourceStringReader.DecryptString(972);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(968);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(976))
					{
						layerName = ResourceStringReader.DecryptString(140);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(976);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(980))
					{
						layerName = ResourceStringReader.DecryptString(136);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(980);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(988))
					{
						layerName = ResourceStringReader.DecryptString(344);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(988);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(984))
					{
						layerName = ResourceStringReader.DecryptString(340);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(984);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(992))
					{
						layerName = ResourceStringReader.DecryptString(108);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(992);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(996))
					{
						layerName = ResourceStringReader.DecryptString(116);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(996);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(1000))
					{
						layerName = ResourceStringReader.DecryptString(120);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(1000);
					}
					else if (promptPointResult.StringResult == ResourceStringReader.DecryptString(1004))
					{
						layerName = ResourceStringReader.DecryptString(80);
						DrawingSettings.LineType = ResourceStringReader.DecryptString(1004);
					}
					promptPointResult = editor.GetPoint(promptOptions);
					// Finishing relayers every line from this run to the final layerName. Lines
					// drawn before a type change therefore end up on the last chosen layer.
					if (promptPointResult.Status == PromptStatus.Cancel || promptPointResult.Status == PromptStatus.None)
					{
						foreach (ObjectId lineId in lineIds)
						{
							EntityStyler.SetEntityLayer(lineId, layerName);
						}
						break;
					}
					points.Add(promptPointResult.Value);
					// The start argument points[lastIndex] is evaluated before ++lastIndex, so
					// each line runs from the previous point to the new one. With lastIndex 0, the
					// line runs from points[0] to points[1] and lastIndex becomes 1.
					lineIds.Add(DatabaseHelper.AddLine(database, points[lastIndex], points[++lastIndex], layerName, 0.0));
				}
				else
				{
					// A plain point reply follows the same exit and drawing rules as the keyword
					// path, without changing the layer.
					if (promptPointResult.Status == PromptStatus.Cancel || promptPointResult.Status == PromptStatus.None)
					{
						foreach (ObjectId lineId in lineIds)
						{
							EntityStyler.SetEntityLayer(lineId, layerName);
						}
						break;
					}
					points.Add(promptPointResult.Value);
					lineIds.Add(DatabaseHelper.AddLine(database, points[lastIndex], points[++lastIndex], layerName, 0.0));
				}
			}
		}
	}
}
