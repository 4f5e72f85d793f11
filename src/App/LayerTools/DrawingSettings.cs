using System;
using System.Collections.Generic;
using App.Resources;
using Autodesk.AutoCAD.EditorInput;

namespace App.LayerTools
{
	/// <summary>Settings that the commands and EntityMoveJig read and set; they last while the plug-in is loaded.</summary>
	public static class DrawingSettings
	{
		public static string AppName = typeof(DrawingSettings).Assembly.GetName().Name;
		public static Version AppVersion = typeof(DrawingSettings).Assembly.GetName().Version;
		/// <summary>The drawing scale, 100 for 1:100; sizes are given for 1:100 and scaled by Scale / 100.</summary>
		public static double Scale = 100.0;
		public static double TextHeight = 300.0;
		public static string LabelText = "";
		public static string LineType = ResourceStringReader.DecryptString(16);
		public static string LineMode = ResourceStringReader.DecryptString(16);
		public static double LineWidth = 0.0;
		public static List<string> SourceLayerNames = new List<string>();
		public static List<string> TargetLayerNames = new List<string>();
		public static PromptPointResult jigPointResult;
		public static double angle = 0.0;
		public static double ScaleF = 1.0;
		public static bool UseMiror;
		public static bool UseMiroh;
		public static bool UseMiroW;
		public static bool UseAngle;
		public static bool UseScale;
		public static bool UseReferenceScale;
		public static bool UseScaleToExtremeEntities = true;
		public static bool UseLoop = true;
	}

	public static class ValueChecker
	{
		/// <summary>Whether the text holds a wide (double-byte) character, such as a CJK one.</summary>
		public static bool IsWideText(string text)
		{
			foreach (char c in text)
			{
				if (c > 0xFF) return true;
			}
			return false;
		}
	}
}
