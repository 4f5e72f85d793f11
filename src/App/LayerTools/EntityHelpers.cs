using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace App.LayerTools
{
	public static class EntityEditor
	{
		/// <summary>The width of a text line: each character as wide as the height times the width factor.</summary>
		public static double GetTextWidth(string text, double height, double widthFactor) => text.Length * height * widthFactor;

		/// <summary>Puts the entity on the layer, made first in the entity's drawing (or the active one) when missing.</summary>
		public static void SetLayer(Entity entity, string layer)
		{
			DatabaseHelper.EnsureLayer(entity.Database ?? Application.DocumentManager.MdiActiveDocument.Database, layer);
			entity.Layer = layer;
		}

		public static void AssignLayer(BlockReference reference, string layer) => SetLayer(reference, layer);

		/// <summary>Turns off the entity's layer and freezes it, unless it is the current layer.</summary>
		public static void TurnOffFreezeLayer(Entity entity, string layer)
		{
			Database db = entity.Database;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				ObjectId id = ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))[layer];
				LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
				ltr.IsOff = true;
				if (id != db.Clayer) ltr.IsFrozen = true;
				tr.Commit();
			}
		}
	}

	public static class EntityStyler
	{
		public static bool IsXrefResolved(ObjectId blockId)
		{
			if (blockId.IsNull) return false;
			BlockTableRecord btr = (BlockTableRecord)blockId.GetObject(OpenMode.ForRead);
			return btr.IsFromExternalReference && btr.XrefStatus == XrefStatus.Resolved;
		}

		public static string GetEntityLayerName(ObjectId id) => ((Entity)id.GetObject(OpenMode.ForRead)).Layer;

		public static void SetEntityLayer(ObjectId id, string layer) => EntityEditor.SetLayer((Entity)id.GetObject(OpenMode.ForWrite), layer);
	}

	public static class DialogHelper
	{
		private static Editor Editor => Application.DocumentManager.MdiActiveDocument.Editor;

		/// <summary>The entity the user picks, whose layer is meant; Null when none is picked.</summary>
		public static ObjectId PickLayer(string message)
		{
			PromptEntityResult result = Editor.GetEntity(new PromptEntityOptions(message));
			return result.Status == PromptStatus.OK ? result.ObjectId : ObjectId.Null;
		}

		/// <summary>The text typed, the default on Enter, "" on Esc.</summary>
		public static string InputText(string message, string defaultValue, bool allowSpaces)
		{
			PromptResult result = Editor.GetString(new PromptStringOptions(message) { AllowSpaces = allowSpaces, DefaultValue = defaultValue, UseDefaultValue = true });
			return result.Status == PromptStatus.OK ? result.StringResult : "";
		}

		/// <summary>One of the space-separated keywords, the default on Enter, "" on Esc.</summary>
		public static string ChooseKeyword(string message, string keywords, string defaultKeyword, bool allowNone)
		{
			PromptKeywordOptions options = new PromptKeywordOptions(message);
			options.SetMessageAndKeywords(message, keywords);
			options.Keywords.Default = defaultKeyword;
			options.AllowNone = allowNone;
			PromptResult result = Editor.GetKeywords(options);
			return result.Status == PromptStatus.OK ? result.StringResult : "";
		}
	}

	/// <summary>An edit of the active drawing: a transaction begun and committed.</summary>
	internal sealed class EditSession
	{
		private Transaction transaction;

		public void Begin() => transaction = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();

		public void End()
		{
			transaction.Commit();
			transaction.Dispose();
		}
	}

	public static partial class DimensionHelpers
	{
		/// <summary>Trims the mapped names and makes the target layers that the active drawing lacks.</summary>
		public static void PrepareLayerMappings()
		{
			Database db = Application.DocumentManager.MdiActiveDocument.Database;
			for (int i = 0; i < DrawingSettings.TargetLayerNames.Count; i++)
			{
				DrawingSettings.TargetLayerNames[i] = DrawingSettings.TargetLayerNames[i].Trim();
				DatabaseHelper.EnsureLayer(db, DrawingSettings.TargetLayerNames[i]);
			}
			for (int i = 0; i < DrawingSettings.SourceLayerNames.Count; i++)
			{
				DrawingSettings.SourceLayerNames[i] = DrawingSettings.SourceLayerNames[i].Trim();
			}
		}

		public partial class DimensionJig
		{
			protected override SamplerStatus Sampler(JigPrompts prompts) => SamplerStatus.NoChange;

			protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw) => true;
		}
	}
}
