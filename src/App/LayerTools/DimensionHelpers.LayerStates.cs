/*
 * Adds interactive layer commands to the drawing editor. One draws a multi-segment polyline whose
 * layer and width follow a selectable line mode. Another batch-replaces layers through a mapping
 * dialog. The rest turn layers on or off, isolate, lock, unlock or make them current, based on the
 * objects in the pickfirst selection. Every method first passes a
 * ResourceStringReader.CheckPermission check and reads its prompts, messages and layer names
 * through ResourceStringReader.DecryptString. The line mode and width are kept in DrawingSettings
 * and carry over between DrawPolylines runs. Most selection-driven commands gather the selected
 * entities' layer ids, then walk the whole layer table in one transaction and change the matching
 * records.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Resources;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App.LayerTools
{
    public static partial class DimensionHelpers
    {
        /// <summary>
        /// Draws one polyline vertex by vertex in model space. The first segment creates the
        /// polyline and stores its id in objId. Each later point reopens it by that id in a fresh
        /// transaction and appends a vertex, so the drawing is updated after every click. Keywords
        /// at the vertex prompt either switch the line mode, which changes the layer and width from
        /// then on, or close the polyline and end the command.
        /// </summary>
        [CommandMethod("ETDDX")]
        public static void DrawPolylines()// 多段线
        {
            // The whole command runs only when the permission check for index 140 passes;
            // otherwise it returns silently.
            if (ResourceStringReader.CheckPermission(140))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // Default layer, kept when DrawingSettings.LineMode matches none of the modes
                // tested below.
                string layername = ResourceStringReader.DecryptString(128);
                // Maps the mode remembered from the last run to its layer; one mode uses the
                // drawing's current layer instead of a fixed name. DrawingSettings.LineWidth is
                // not reset here, so a restarted command keeps the width of the previous mode.
                if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(940))
                {
                    layername = DatabaseHelper.GetCurrentLayerName(db);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(768))
                {
                    layername = ResourceStringReader.DecryptString(132);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(16))
                {
                    layername = ResourceStringReader.DecryptString(128);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(964))
                {
                    layername = ResourceStringReader.DecryptString(124);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(968))
                {
                    layername = ResourceStringReader.DecryptString(972);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(976))
                {
                    layername = ResourceStringReader.DecryptString(140);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(980))
                {
                    layername = ResourceStringReader.DecryptString(136);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(1032))
                {
                    layername = ResourceStringReader.DecryptString(148);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(996))
                {
                    layername = ResourceStringReader.DecryptString(116);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(1000))
                {
                    layername = ResourceStringReader.DecryptString(120);
                }
                else if (DrawingSettings.LineMode == ResourceStringReader.DecryptString(1004))
                {
                    layername = ResourceStringReader.DecryptString(80);
                }



                // objId stays null until the first segment exists, which the close keyword checks.
                // vertCounter is the vertex count the polyline will have after the next point: 2
                // for the first segment, then 3, 4 and so on.
                ObjectId objId = ObjectId.Null;
                int vertCounter = 2;
                PromptPointOptions opts = new PromptPointOptions(ResourceStringReader.DecryptString(1008) + DrawingSettings.LineMode + ResourceStringReader.DecryptString(1012));
                // AllowNone lets Enter at the first prompt end the command, since any status other
                // than OK returns.
                opts.AllowNone = true;
                PromptPointResult ppr = ed.GetPoint(opts);
                if (ppr.Status != PromptStatus.OK)
                    return;
                Point3d pt1 = ppr.Value;
                // From the second point on, the prompt offers the mode keywords and the close
                // keyword, and rubber-bands from the last point through BasePoint.
                opts.SetMessageAndKeywords(ResourceStringReader.DecryptString(1016) + DrawingSettings.LineMode + ResourceStringReader.DecryptString(1036), ResourceStringReader.DecryptString(1040));
                opts.UseBasePoint = true;
                opts.BasePoint = pt1;
                ppr = ed.GetPoint(opts);
                // Only Cancel returns here; Enter gives None, which fails the loop condition and
                // ends the command without drawing anything.
                if (ppr.Status == PromptStatus.Cancel)
                    return;
                // Each pass handles one prompt result; the loop ends when a prompt returns neither
                // a point nor a keyword, for example on Enter.
                while (ppr.Status == PromptStatus.OK || ppr.Status == PromptStatus.Keyword)
                {
                    Point3d pt2 = new Point3d();
                    if (ppr.Status == PromptStatus.Keyword)
                    {
                        // Each mode keyword sets the layer, stores the mode in
                        // DrawingSettings.LineMode so later runs start in it, and sets LineWidth:
                        // 16 and 30 for two of the modes, 0 for the rest.
                        if (ppr.StringResult == ResourceStringReader.DecryptString(940)) { layername = DatabaseHelper.GetCurrentLayerName(db); DrawingSettings.LineMode = ResourceStringReader.DecryptString(940); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(768)) { layername = ResourceStringReader.DecryptString(132); DrawingSettings.LineMode = ResourceStringReader.DecryptString(768); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(16)) { layername = ResourceStringReader.DecryptString(128); DrawingSettings.LineMode = ResourceStringReader.DecryptString(16); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(964)) { layername = ResourceStringReader.DecryptString(124); DrawingSettings.LineMode = ResourceStringReader.DecryptString(964); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(968)) { layername = ResourceStringReader.DecryptString(972); DrawingSettings.LineMode = ResourceStringReader.DecryptString(968); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(976)) { layername = ResourceStringReader.DecryptString(140); DrawingSettings.LineMode = ResourceStringReader.DecryptString(976); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(980)) { layername = ResourceStringReader.DecryptString(136); DrawingSettings.LineMode = ResourceStringReader.DecryptString(980); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(1032)) { layername = ResourceStringReader.DecryptString(148); DrawingSettings.LineMode = ResourceStringReader.DecryptString(1032); DrawingSettings.LineWidth = 16; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(996)) { layername = ResourceStringReader.DecryptString(116); DrawingSettings.LineMode = ResourceStringReader.DecryptString(996); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(1000)) { layername = ResourceStringReader.DecryptString(120); DrawingSettings.LineMode = ResourceStringReader.DecryptString(1000); DrawingSettings.LineWidth = 30; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(1004)) { layername = ResourceStringReader.DecryptString(80); DrawingSettings.LineMode = ResourceStringReader.DecryptString(1004); DrawingSettings.LineWidth = 0; }
                        else if (ppr.StringResult == ResourceStringReader.DecryptString(776))//闭合
                        {
                            // Close with no segment drawn yet returns without changes, since there
                            // is no polyline to reopen.
                            if (objId.IsNull)
                                return;
                            using (Transaction myT = db.TransactionManager.StartTransaction())
                            {
                                Polyline pline = myT.GetObject(objId, OpenMode.ForWrite) as Polyline;
                                // Closing adds the segment back to the first vertex, and the
                                // command ends instead of prompting again.
                                pline.Closed = true;
                                myT.Commit();
                            }
                            return;
                        }
                        // After a mode switch the next point is prompted at once. A non-point
                        // result skips to the loop test: another keyword is handled on the next
                        // pass, while Enter or Cancel ends the loop.
                        ppr = ed.GetPoint(opts);
                        if (ppr.Status != PromptStatus.OK)
                        {
                            continue;
                        }
                        pt2 = ppr.Value;
                        // When no segment exists yet, the first two vertices are created here the
                        // same way as in the plain-point branch below.
                        if (vertCounter == 2)
                        {
                            Point2d actualPt1 = new Point2d(pt1.X, pt1.Y);
                            Point2d actualPt2 = new Point2d(pt2.X, pt2.Y);

                            Polyline pline = new Polyline();
                            pline.AddVertexAt(0, actualPt1, 0, DrawingSettings.LineWidth, DrawingSettings.LineWidth);
                            pline.AddVertexAt(1, actualPt2, 0, DrawingSettings.LineWidth, DrawingSettings.LineWidth);

                            EntityEditor.SetLayer(pline, layername);
                            // The id returned by AddToModelSpace is the only link to the polyline
                            // for later vertices and for closing.
                            objId = DatabaseHelper.AddToModelSpace(db, pline);
                            
                        }
                        else
                        {
                            // Later vertices reopen the stored polyline for write in their own
                            // transaction, so each appended vertex is committed at once.
                            using (Transaction myT = db.TransactionManager.StartTransaction())
                            {
                                Polyline pline = myT.GetObject(objId, OpenMode.ForWrite) as Polyline;
                                if (pline != null)
                                {

                                    Point2d actualPt2 = new Point2d(pt2.X, pt2.Y);
                                    // Inserting at vertCounter - 1 appends at the end: with
                                    // vertCounter 3 the polyline holds vertices 0 and 1, so the
                                    // new point goes to index 2.
                                    pline.AddVertexAt(vertCounter - 1, actualPt2, 0, 0, 0);
                                    // Layer and width are reapplied to the whole polyline, so a
                                    // mode switch mid-drawing moves all earlier segments to the
                                    // new layer. ConstantWidth replaces the per-vertex widths
                                    // passed to AddVertexAt, so every segment takes the latest
                                    // LineWidth.
                                    EntityEditor.SetLayer(pline, layername);
                                    pline.ConstantWidth = DrawingSettings.LineWidth;

                                }
                                myT.Commit();
                            }
                        }
                        vertCounter++;
                    }
                    else//否则绘制
                    {
                        // A plain point follows the same create-or-append steps as the keyword
                        // branch, with the layer and width already in effect.
                        pt2 = ppr.Value;
                        if (vertCounter == 2)
                        {
                            Point2d actualPt1 = new Point2d(pt1.X, pt1.Y);
                            Point2d actualPt2 = new Point2d(pt2.X, pt2.Y);

                            Polyline pline = new Polyline();
                            pline.AddVertexAt(0, actualPt1, 0, DrawingSettings.LineWidth, DrawingSettings.LineWidth);
                            pline.AddVertexAt(1, actualPt2, 0, DrawingSettings.LineWidth, DrawingSettings.LineWidth);

                            EntityEditor.SetLayer(pline, layername);

                            objId = DatabaseHelper.AddToModelSpace(db, pline);
                        }
                        else
                        {
                            using (Transaction myT = db.TransactionManager.StartTransaction())
                            {
                                Polyline pline = myT.GetObject(objId, OpenMode.ForWrite) as Polyline;
                                if (pline != null)
                                {
                                    Point2d actualPt2 = new Point2d(pt2.X, pt2.Y);
                                    // The per-vertex widths given here are overwritten right after
                                    // by ConstantWidth, which applies LineWidth to every segment.
                                    pline.AddVertexAt(vertCounter - 1, actualPt2, 0, DrawingSettings.LineWidth, DrawingSettings.LineWidth);
                                    
                                    EntityEditor.SetLayer(pline, layername);
                                    pline.ConstantWidth = DrawingSettings.LineWidth;
                                }
                                myT.Commit();
                            }
                        }

                        vertCounter++;
                    }
                    // The new point becomes the base for rubber-banding and the start of the next
                    // segment.
                    pt1 = pt2;
                    opts.BasePoint = pt1;

                    ppr = ed.GetPoint(opts);
                    // Only Cancel returns directly; Enter leaves through the loop condition.
                    // Either way the polyline stays as drawn so far.
                    if (ppr.Status == PromptStatus.Cancel)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Shows the mapping dialog modally, then pairs DrawingSettings.SourceLayerNames with
        /// TargetLayerNames by index. It calls DatabaseHelper.ReplaceLayer for each pair and echoes
        /// each pair to the command line.
        /// </summary>
        [CommandMethod("ETTCZHH")]//ETTCZHH 图层转换
        public static void RunSettingsDialogAndApply()
        //图层转换，批量替换图层
        {
            if (!ResourceStringReader.CheckPermission(144))
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            LayerMappingDialog form = new LayerMappingDialog();
            // The title is built from two resource strings plus DrawingSettings.AppName and
            // AppVersion.
            form.Text = ResourceStringReader.DecryptString(1044) + DrawingSettings.AppName + ResourceStringReader.DecryptString(1048) + DrawingSettings.AppVersion.ToString();
            form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;//设置窗口位置到中间
            // ShowModalDialog blocks until the dialog closes, so Confirmed below reflects the
            // user's choice.
            Application.ShowModalDialog(form);
            form.ActiveControl = null;
            // Closing the dialog without confirming writes a message and applies nothing.
            if (!form.Confirmed)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1052));
                return;
            }

            // Only index-aligned pairs are used: with 5 source names and 3 target names, pairs 0
            // to 2 are replaced and the last two sources are ignored. Zero names on either side
            // gives a message instead.
            int min = Math.Min(DrawingSettings.SourceLayerNames.Count, DrawingSettings.TargetLayerNames.Count);
            if (min == 0)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1056));
            }
            else
            {
                // Called once, before the first replacement.
                PrepareLayerMappings();
                for (int i = 0; i < min; i++)
                {
                    DatabaseHelper.ReplaceLayer(db, DrawingSettings.SourceLayerNames[i], DrawingSettings.TargetLayerNames[i]);
                    
                        // Written after each ReplaceLayer call returns, one line per pair.
                        ed.WriteMessage(ResourceStringReader.DecryptString(1060) + DrawingSettings.SourceLayerNames[i] + ResourceStringReader.DecryptString(1064) + DrawingSettings.TargetLayerNames[i] + ResourceStringReader.DecryptString(612));
                   
                }
            }
        }
        /// <summary>
        /// Carries no command attribute here, so it runs only when called from other code. It
        /// resolves xrefs and looks for at least one graph node whose block table record passes
        /// EntityStyler.IsXrefResolved. Only in that case does it run two editor commands.
        /// </summary>
        public static void CollectXrefBlocks()
        {
            if (ResourceStringReader.CheckPermission(148))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                // Resolving first, on a single thread and for new xrefs only, lets the graph built
                // next reflect the current load state.
                db.ResolveXrefs(false, true);

                ObjectIdCollection xrefIds = new ObjectIdCollection();
                // Passing true includes ghost nodes in the graph, so every node is tested by the
                // loop below.
                XrefGraph xGraph = db.GetHostDwgXrefGraph(true);
                for (int i = 0; i < xGraph.NumNodes; i++)
                {
                    XrefGraphNode xNode = xGraph.GetXrefNode(i);
                    if (EntityStyler.IsXrefResolved(xNode.BlockTableRecordId))
                    {
                        xrefIds.Add(xNode.BlockTableRecordId);
                    }
                }
                // The collected ids are only counted; an empty collection ends the method before
                // any command runs.
                if (xrefIds.Count == 0)
                {
                    return;
                }
                // Editor.Command runs the two commands synchronously, in this order, inside the
                // calling command.
                ed.Command(ResourceStringReader.DecryptString(1068), 1000);
                ed.Command(ResourceStringReader.DecryptString(904));
            }
        }
        /// <summary>
        /// Turns every layer on and unlocks it, and thaws all but the current layer, all in one
        /// transaction, then reports completion.
        /// </summary>
        [CommandMethod("ETTCQK")]//ETTCQK 图层全开
        public static void TurnOnAllLayers()//图层全开
        {

            if (ResourceStringReader.CheckPermission(152))
            {

                Document doc = Application.DocumentManager.MdiActiveDocument;

                Database db = doc.Database;

                Editor ed = doc.Editor;

                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    foreach (ObjectId layerId in lyrtb)
                    {


                        // layerId.GetObject opens each record through the top transaction started
                        // above, so all changes commit together at trans.Commit.
                        LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                        ltr.IsOff = false;//打开图层
                        ltr.IsLocked = false;//解锁

                        // The current layer is left out of thawing; a current layer cannot be
                        // frozen in the first place.
                        if (layerId != db.Clayer)//除去当前图层

                            ltr.IsFrozen = false; // 解冻

                    }

                    trans.Commit();

                }

                ed.WriteMessage(ResourceStringReader.DecryptString(1072));



            }

        }
        /// <summary>
        /// Turns off and freezes the layers of the objects in the pickfirst selection. Only the
        /// implied selection is read, so objects must be selected before the command starts; with
        /// none, a message is written and nothing changes.
        /// </summary>
        [CommandMethod("ETXCGB", CommandFlags.UsePickSet)]//ETXCGB 关闭
        public static void TurnOffSelectedLayers()//图层关闭
        {
            if (!ResourceStringReader.CheckPermission(156))
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptSelectionResult sel = ed.SelectImplied();
            if (sel.Status == PromptStatus.OK)
            {
                // Holds one entry per selected object, so a layer with several selected objects
                // appears several times; matching it again repeats the same settings.
                List<ObjectId> selectedLayerIds = new List<ObjectId>();
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    SelectionSet selSet = sel.Value;
                    foreach (ObjectId id in selSet.GetObjectIds())
                    {
                        Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        selectedLayerIds.Add(entity.LayerId);
                    }

                    LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    foreach (ObjectId layerId in lyrtb)
                    {
                        LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                        foreach (ObjectId id in selectedLayerIds)
                        {
                            if (id == layerId)
                            {
                                // Selected layers are also unlocked, in addition to being turned
                                // off and frozen.
                                if (ltr.IsLocked)
                                    ltr.IsLocked = false;
                                // The current layer cannot be frozen, so when it is among the
                                // selected layers, a fixed resource-named layer is made current
                                // before this one is frozen.
                                if (layerId == db.Clayer)
                                {
                                    DatabaseHelper.SetCurrentLayer(db, ResourceStringReader.DecryptString(596));
                                }
                                ltr.IsOff = true;
                                ltr.IsFrozen = true;
                            }
                        }

                    }
                    trans.Commit();
                }
            }
            else
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1076));
            }
        }
        /// <summary>
        /// Isolates the layers of the pickfirst selection: every layer is turned off, then the
        /// selected objects' layers are turned on and thawed. Without a selection it instead turns
        /// on and thaws every layer except the current one. Either way it then runs two editor
        /// commands.
        /// </summary>
        [CommandMethod("ETXCXSH", CommandFlags.UsePickSet)]//ETXCXSH 显示
        public static void IsolateSelectedLayers()
        {
            if (ResourceStringReader.CheckPermission(160))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                PromptSelectionResult sel = ed.SelectImplied();
                if (sel.Status == PromptStatus.OK)
                {
                    List<ObjectId> selectedLayerIds = new List<ObjectId>();
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        SelectionSet selSet = sel.Value;
                        foreach (ObjectId id in selSet.GetObjectIds())
                        {
                            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            selectedLayerIds.Add(entity.LayerId);
                        }
                        LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (ObjectId layerId in lyrtb)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                            // Each layer is turned off first and back on if matched, so afterwards
                            // only the selected layers are on. Frozen states of the other layers
                            // are untouched, and the current layer is turned off too when none of
                            // its objects were selected.
                            ltr.IsOff = true;
                            foreach (ObjectId id in selectedLayerIds)
                            {
                                if (id == layerId)
                                {
                                    ltr.IsOff = false;
                                    ltr.IsFrozen = false;
                                }
                            }
                        }
                        trans.Commit();
                    }
                }
                else
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (ObjectId layerId in lyrtb)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                            // Each property has its own try block. A failure on one layer shows a
                            // message box with that layer's name, and the loop goes on to the
                            // other property and the remaining layers.
                            try
                            {
                                // In this branch the current layer's on/off state is left as it
                                // was.
                                if (layerId != db.Clayer)
                                    ltr.IsOff = false;
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message + ResourceStringReader.DecryptString(1080) + ltr.Name);
                            }
                            try
                            {
                                if (layerId != db.Clayer)
                                    ltr.IsFrozen = false;
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message + ResourceStringReader.DecryptString(1084) + ltr.Name);
                            }

                        }
                        trans.Commit();
                    }
                }
                // Runs after both branches. These are the same two commands CollectXrefBlocks
                // runs, here in the opposite order.
                ed.Command(ResourceStringReader.DecryptString(904));//执行系统命令
                ed.Command(ResourceStringReader.DecryptString(1068), 1000);
            }

        }
        /// <summary>
        /// Locks the layers of the pickfirst selection, leaving every other layer's lock state
        /// unchanged. With no selection, a message is written and nothing changes.
        /// </summary>
        [CommandMethod("ETXCSD", CommandFlags.UsePickSet)]//ETXCSD 锁定
        public static void LockSelectedLayers()
        {
            if (ResourceStringReader.CheckPermission(164))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                PromptSelectionResult sel = ed.SelectImplied();
                if (sel.Status == PromptStatus.OK)
                {
                    List<ObjectId> selectedLayerIds = new List<ObjectId>();
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        SelectionSet selSet = sel.Value;
                        foreach (ObjectId id in selSet.GetObjectIds())
                        {
                            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            selectedLayerIds.Add(entity.LayerId);
                        }
                        LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (ObjectId layerId in lyrtb)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                            foreach (ObjectId id in selectedLayerIds)
                            {
                                if (id == layerId)
                                {
                                    ltr.IsLocked = true;
                                }
                            }
                        }
                        trans.Commit();
                    }
                }
                else
                {
                    ed.WriteMessage(ResourceStringReader.DecryptString(1076));
                }
            }
        }
        /// <summary>
        /// Unlocks the layers of the pickfirst selection, leaving every other layer's lock state
        /// unchanged. The same message as the lock command is written when nothing is preselected.
        /// </summary>
        [CommandMethod("ETXCJS", CommandFlags.UsePickSet)]//ETXCJS 解锁
        public static void UnlockSelectedLayers()
        {
            if (ResourceStringReader.CheckPermission(168))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                PromptSelectionResult sel = ed.SelectImplied();
                if (sel.Status == PromptStatus.OK)
                {
                    List<ObjectId> selectedLayerIds = new List<ObjectId>();
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        SelectionSet selSet = sel.Value;
                        foreach (ObjectId id in selSet.GetObjectIds())
                        {
                            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            selectedLayerIds.Add(entity.LayerId);
                        }
                        LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (ObjectId layerId in lyrtb)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                            foreach (ObjectId id in selectedLayerIds)
                            {
                                if (id == layerId)
                                {
                                    ltr.IsLocked = false;
                                }
                            }
                        }
                        trans.Commit();
                    }
                }
                else
                {
                    ed.WriteMessage(ResourceStringReader.DecryptString(1076));
                }
            }
        }
        /// <summary>
        /// Locks every layer except those of the pickfirst selection; an empty selection writes the
        /// same message as the other selection commands.
        /// </summary>
        [CommandMethod("ETXCFS", CommandFlags.UsePickSet)]
        public static void LockUnselectedLayers()
        {
            if (!ResourceStringReader.CheckPermission(172))
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptSelectionResult sel = ed.SelectImplied();
            if (sel.Status == PromptStatus.OK)
            {
                List<ObjectId> selectedLayerIds = new List<ObjectId>();
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    SelectionSet selSet = sel.Value;
                    foreach (ObjectId id in selSet.GetObjectIds())
                    {
                        Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        selectedLayerIds.Add(entity.LayerId);
                    }
                    LayerTable lyrtb = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    foreach (ObjectId layerId in lyrtb)
                    {
                        LayerTableRecord ltr = (LayerTableRecord)layerId.GetObject(OpenMode.ForWrite);
                        // Lock first, then unlock on match: with layers A, B and C and a selected
                        // object on B, A and C end locked and B unlocked, whatever their earlier
                        // state.
                        ltr.IsLocked = true;
                        foreach (ObjectId id in selectedLayerIds)
                        {
                            if (id == layerId)
                            {
                                ltr.IsLocked = false;
                            }
                        }
                    }
                    trans.Commit();
                }
            }
            else
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1076));
            }
        }
        /// <summary>
        /// Makes a selected object's layer current. With no pickfirst selection, it switches to the
        /// same fixed resource-named layer that TurnOffSelectedLayers falls back to.
        /// </summary>
        [CommandMethod("ETXCDQ", CommandFlags.UsePickSet)]//ETXCDQ 当前
        public static void SetCurrentLayerFromSelection()
        {
            if (!ResourceStringReader.CheckPermission(176))
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptSelectionResult sel = ed.SelectImplied();
            if (sel.Status == PromptStatus.OK)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    SelectionSet selSet = sel.Value;
                    // Every selected object sets the current layer in turn, so the last one in
                    // selection order wins: objects on A then B leave B current.
                    foreach (ObjectId id in selSet.GetObjectIds())
                    {
                        Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        DatabaseHelper.SetCurrentLayer(db, entity.Layer);
                    }
                    trans.Commit();
                }
            }
            else
            {
                DatabaseHelper.SetCurrentLayer(db, ResourceStringReader.DecryptString(596));
            }
        }
    }
}
