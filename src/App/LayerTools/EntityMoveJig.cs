/*
 * Previews dragging a group of entities about a base point while the user flips, turns and scales
 * them with keywords. Each sample either handles a keyword by changing the shared DrawingSettings
 * flags and values, or, when a point comes back, opens a transaction and transforms the entities
 * in place. The transforms run in a fixed order: rotation, scale, vertical-axis mirror,
 * horizontal-axis mirror, then a move to the cursor. WorldDraw then draws the entities as they
 * stand. The partial DimensionJig only adds private text and point fields here.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App.LayerTools {
	public static partial class DimensionHelpers {

		public partial class DimensionJig : DrawJig {
			private Point3d StartPoint = new Point3d(0, 0, 0);
			private Point3d EndPoint = default(Point3d);
			public int Mode = 0;
			private bool IsActive = true;
			private string PrimaryText = "";
			private string SecondaryText = "";
			private string TertiaryText = "";
			private string QuaternaryText = "";
			private string QuinaryText = "";
		}

	}

	internal class EntityMoveJig : DrawJig {

		/// <summary>
		/// BasePoint is read as a UCS point; Sampler turns it into world coordinates by the current
		/// UCS matrix before using it.
		/// </summary>
		public Point3d BasePoint;
		public Point3d CurrentPoint;
		public readonly Entity[] HighlightedEntities;
		public readonly Entity[] Entities;
		/// <summary>
		/// Each matrix holds the inverse of the last step of its kind, and the next sample applies
		/// it before the new step; Identity means nothing is pending for the first sample.
		/// </summary>
		private Matrix3d DeplacementMatrix = Matrix3d.Identity;
		private Matrix3d MirorMatrix = Matrix3d.Identity;
		private Matrix3d MirohMatrix = Matrix3d.Identity;
		private Matrix3d RotationMatrix = Matrix3d.Identity;
		private Matrix3d ModifMatrix = Matrix3d.Identity;

		/// <summary>
		/// Entities may hold nulls, which every loop skips, but UnhighlightAll calls each element
		/// of highlighted with no null check.
		/// </summary>
		public EntityMoveJig(Point3d basePoint, Entity[] highlighted, Entity[] shape) {
			CurrentPoint = BasePoint = basePoint;
			HighlightedEntities = highlighted;
			Entities = shape;
		}
		public EntityMoveJig(Point3d basePoint, List<Entity> highlighted, List<Entity> shape) {
			CurrentPoint = BasePoint = basePoint;
			HighlightedEntities = highlighted.ToArray();
			Entities = shape.ToArray();
		}
		protected override SamplerStatus Sampler(JigPrompts prompts) {

			var session = new EditSession();
			var matrix = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
			var Origine = BasePoint.TransformBy(matrix);
			JigPromptPointOptions opt = new JigPromptPointOptions("\nPosition point or keyword");

			opt.Keywords.Add("rotate 90", "rotate 90", "rotateP90");
			opt.Keywords.Add("rotate -90", "rotate -90", "rotateM90");
			opt.Keywords.Add("miror", "miror", "Miror");
			opt.Keywords.Add("miroh", "miroh", "miroh");
			opt.Keywords.Add("scale", "scale", "scale");
			opt.Keywords.Add("SetRef", "SetRef", "Setref");
			opt.Keywords.Add("Reset all", "Reset all", "resetall");
			// A hidden but enabled keyword with empty names, handled by the empty-string branch
			// below.
			opt.Keywords.Add("", "", "", false, true);

			opt.Cursor = CursorType.RectangularCursor;
			opt.UseBasePoint = true;
			opt.BasePoint = Origine;



			PromptPointResult result = prompts.AcquirePoint(opt);
			// Kept in DrawingSettings so code outside the jig can read the last point or keyword
			// after the drag.
			DrawingSettings.jigPointResult = result;
			var cursorPoint = result.Value;

			
			// Keywords only change the settings and return without moving anything: from angle 0,
			// "rotate 90" twice gives -π, and "rotate -90" adds π/2 back.
			if (result.StringResult == "rotate 90") {
				DrawingSettings.angle = DrawingSettings.angle - (Math.PI / 2);
				return SamplerStatus.OK;
			}
			else if (result.StringResult == "rotate -90") {
				DrawingSettings.angle = DrawingSettings.angle + (Math.PI / 2);
				return SamplerStatus.OK;
			}
			else if (result.StringResult == "miror") {
				DrawingSettings.UseMiror = !DrawingSettings.UseMiror;
				return SamplerStatus.OK;

			}
			else if (result.StringResult == "miroh") {
				DrawingSettings.UseMiroh = !DrawingSettings.UseMiroh;
				return SamplerStatus.OK;

			}
			else if (result.StringResult == "Reset all") {
				DrawingSettings.UseScaleToExtremeEntities = true;
				DrawingSettings.UseReferenceScale = false;
				DrawingSettings.UseMiroW = false;
				DrawingSettings.UseMiror = false;
				DrawingSettings.UseMiroh = false;
				DrawingSettings.UseAngle = false;
				DrawingSettings.angle = 0;
				DrawingSettings.UseScale = false;
				DrawingSettings.ScaleF = 1;
				return SamplerStatus.OK;
			}
			else if (result.StringResult == "SetRef") {
				DrawingSettings.UseAngle = true;
				return SamplerStatus.OK;
			}
			else if (result.StringResult == "scale") {
				DrawingSettings.UseScale = true;
				return SamplerStatus.OK;
			}
			else if (result.StringResult == "") {

				DrawingSettings.UseLoop = false;
				return SamplerStatus.OK;
			}




			// The transaction is opened only when no keyword matched, and End commits it after the
			// transforms.
			session.Begin();
			// A sample at the same point leaves every entity and stored matrix as it was.
			if (CurrentPoint != cursorPoint) {
				CurrentPoint = cursorPoint;

				// Rotates about the world base point around Z by the total angle; the angle is not
				// the step since the last sample.
				var MouvementMatrix = Matrix3d.Rotation(DrawingSettings.angle, Vector3d.ZAxis, Origine);
				for (var i = 0; i < Entities.Length; i++) {
					if (Entities[i] != null) {

						Entities[i].TransformBy(DeplacementMatrix);
						Entities[i].TransformBy(RotationMatrix);
						Entities[i].TransformBy(MouvementMatrix);

					}
				}
				RotationMatrix = MouvementMatrix.Inverse();


				// With ScaleF 2, every point's distance from the base point doubles.
				var ScaleMatrix = Matrix3d.Scaling(DrawingSettings.ScaleF, Origine);
				for (var i = 0; i < Entities.Length; i++) {
					if (Entities[i] != null) {

						Entities[i].TransformBy(ModifMatrix);
						Entities[i].TransformBy(ScaleMatrix);

					}
				}
				ModifMatrix = ScaleMatrix.Inverse();


				if (DrawingSettings.UseMiror) {
					// The axis runs 100 units along the UCS Y axis from the base point, so the
					// mirror flips across a vertical line.
					var axisPoint = new Point3d(BasePoint.X, BasePoint.Y + 100, BasePoint.Z).TransformBy(matrix);
					var mirroring = Matrix3d.Mirroring(new Line3d(Origine, axisPoint));
					for (var i = 0; i < Entities.Length; i++) {
						if (Entities[i] != null) {

							Entities[i].TransformBy(MirorMatrix);
							Entities[i].TransformBy(mirroring);

						}
					}
					MirorMatrix = mirroring.Inverse();
				}
				else {
					// With the flag off, the pending inverse mirror is applied once and then
					// cleared to Identity, so the next sample applies nothing for it.
					for (var i = 0; i < Entities.Length; i++) {
						if (Entities[i] != null) {
							Entities[i].TransformBy(MirorMatrix);
						}
					}
					MirorMatrix = Matrix3d.Identity;
				}
				if (DrawingSettings.UseMiroh) {
					var axisPoint = new Point3d(BasePoint.X + 100, BasePoint.Y, BasePoint.Z).TransformBy(matrix);
					var mirroring = Matrix3d.Mirroring(new Line3d(Origine, axisPoint));
					for (var i = 0; i < Entities.Length; i++) {
						if (Entities[i] != null) {

							Entities[i].TransformBy(MirohMatrix);
							Entities[i].TransformBy(mirroring);

						}
					}
					MirohMatrix = mirroring.Inverse();
				}
				else {
					for (var i = 0; i < Entities.Length; i++) {
						if (Entities[i] != null) {
							Entities[i].TransformBy(MirohMatrix);
						}
					}
					MirohMatrix = Matrix3d.Identity;
				}
				//follow the Drewing
				var MovingMatrix = Matrix3d.Displacement(CurrentPoint - Origine);
				for (var i = 0; i < Entities.Length; i++) {
					if (Entities[i] != null) {

						Entities[i].TransformBy(MovingMatrix);

					}
				}
				DeplacementMatrix = MovingMatrix.Inverse();
			}

			session.End();
			return SamplerStatus.OK;
		}
		/// <summary>
		/// Every element of HighlightedEntities must be non-null here.
		/// </summary>
		public void UnhighlightAll() {
			for (int i = 0; i < HighlightedEntities.Length; i++) {

				HighlightedEntities[i].Unhighlight();
			}
		}

		/// <summary>
		/// Draws the entities as the last sample left them; null slots are skipped.
		/// </summary>
		protected override bool WorldDraw(WorldDraw draw) {
			for (int i = 0; i < Entities.Length; i++) {
				if (Entities[i] != null) {
					draw.Geometry.Draw(Entities[i]);
				}
			}
			return true;
		}

	}
}
