/*
 * Registers AutoCAD commands that rename layers, move entities or block references onto other
 * layers, and derive target layers from parts of existing layer names. Each command first asks
 * ResourceStringReader whether its feature number is blocked and returns at once if it is. It then
 * takes the active document's database and editor. All prompt and message text comes from numbered
 * resource strings. The work runs in transactions over the layer table, the block table or model
 * space, each committed before the next step starts. Helpers in DialogHelper, EntityStyler,
 * EntityEditor and DatabaseHelper do the picking, prompting and per-entity or per-layer changes.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using App.Resources;
using core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace App.LayerTools
{
    public static partial class DimensionHelpers
    {
        //關閉圖層的TC功能
        [CommandMethod("ETXCSHCH", CommandFlags.UsePickSet)]
        public static void TurnOffSelectedLayersInBlocks()
        {
            // Feature gate: when number 180 is blocked the command ends before touching the
            // document. Every command below opens the same way with its own number.
            if (ResourceStringReader.IsFeatureBlocked(180))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // Reads the pickfirst selection made before the command started, which the UsePickSet
            // flag keeps available. If nothing was preselected, the status is not OK, so the
            // command only writes a message and stops.
            var psr = ed.SelectImplied();
            // Names and ids are gathered in parallel, one entry per selected entity, so repeats
            // are kept. Five entities on two layers give five entries, and the later loops run
            // once per entry.
            List<string> selectedLayerNames = new List<string>();
            List<ObjectId> selectedLayerIds = new List<ObjectId>();
            if (psr.Status == PromptStatus.OK)
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ss = psr.Value;
                    foreach (ObjectId id in ss.GetObjectIds())
                    {
                        Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        selectedLayerNames.Add(entity.Layer);
                        selectedLayerIds.Add( entity.LayerId);

                    }
                    // Committing closes this read-only pass. The lists stay usable afterwards
                    // because they hold plain names and ids, not opened objects.
                    tr.Commit();
                }
            }
            else
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1076));
                return;
            }
            // Unlocks the selected layers before the entity passes, in its own committed
            // transaction, so the later passes see those layers unlocked. Every layer record is
            // opened for write whether or not it is changed.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                foreach (ObjectId layer in lt)
                {
                    // layer.GetObject opens through the transaction that is currently on top,
                    // which is tr here.
                    LayerTableRecord ltr = (LayerTableRecord)layer.GetObject(OpenMode.ForWrite);
                    foreach (ObjectId selectedId in selectedLayerIds)
                    {
                        // Only locked layers are touched, so an already unlocked layer keeps its
                        // state.
                        if ((selectedId == layer)&&ltr.IsLocked) 
                        {
                            ltr.IsLocked = false;
                        }
                    }

                }
                tr.Commit();
            }
            // Walks every block table record, which includes model space, the layouts and the
            // block definitions. Each entity on a selected layer is handed to
            // EntityEditor.TurnOffFreezeLayer together with that layer name.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                foreach (var btrId in bt)
                {
                    BlockTableRecord btr = tr.GetObject(btrId, OpenMode.ForWrite) as BlockTableRecord;
                    foreach (ObjectId id in btr)
                    {
                        Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        // Because the names list can repeat, an entity whose layer came from three
                        // selected entities is passed three times.
                        foreach (string layer in selectedLayerNames)
                        {
                            if (ent.Layer == layer)
                            {
                                EntityEditor.TurnOffFreezeLayer(ent, layer);
                            }
                        }
                    }
                }
                tr.Commit();
            }
            // A second pass limited to model space. For each block reference it reopens the
            // referenced definition and applies the same call to that definition's entities, so a
            // definition inserted twice is processed twice more on top of the pass above.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                BlockTable bt =(BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead );
                // ObjectClass is checked on the id before opening, so model-space entities that
                // are not block references are never opened.
                foreach (var item in modelSpace)
                {
                    //判斷符號類別是否是參考符號
                    if (item.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                    {
                        BlockReference br = item.GetObject(OpenMode.ForRead) as BlockReference;
                        BlockTableRecord btr =(BlockTableRecord) tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
                        foreach (var id in btr)
                        {
                            Entity e = tr.GetObject(id, OpenMode.ForRead) as Entity;
                            foreach (string layer in selectedLayerNames)
                            {
                                if (e.Layer == layer)
                                {
                                    EntityEditor.TurnOffFreezeLayer(e, layer);
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }
            // Finishes by sending two editor commands taken from resource strings, the first with
            // the argument 1000. They run after all the transactions above have been committed.
            ed.Command(ResourceStringReader.DecryptString(1068), 1000);
            ed.Command(ResourceStringReader.DecryptString(904));
        }
        //----------------------------------------------------------------------------------
        //圖層更名
        //----------------------------------------------------------------------------------
        [CommandMethod("ETTCGM")]
        public static void RenameLayer()
        {
            if (ResourceStringReader.IsFeatureBlocked(184))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            //選取圖層名稱
            ObjectId id = DialogHelper.PickLayer(ResourceStringReader.DecryptString(1088));
            //判斷名稱的有選取圖層名稱
            if (id == ObjectId.Null)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1092));
                return;
            }
            // The picked id is turned back into a layer name, which is what the loop below matches
            // on.
            string layerName = EntityStyler.GetEntityLayerName(id);
            string newName = DialogHelper.InputText(ResourceStringReader.DecryptString(1096), ResourceStringReader.DecryptString(1100), false);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                //取得所有資料庫的圖層
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                //判斷條件下對圖層名稱進行修改
                foreach (ObjectId layer in lt)
                {
                    //修改圖層名稱要寫入模式
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(layer, OpenMode.ForWrite);
                    // Case-sensitive string comparison. Because layer names in a table are unique,
                    // at most one record matches and is renamed.
                    if (ltr.Name == layerName)
                    {
                        ltr.Name = newName;
                        // The message joins resource fragments around the old name and ltr.Name.
                        // ltr.Name is read back after the assignment, so the message shows the
                        // name actually stored.
                        ed.WriteMessage(ResourceStringReader.DecryptString(1104) + layerName + ResourceStringReader.DecryptString(1108) + ltr.Name + ResourceStringReader.DecryptString(1112));
                    }

                }
                tr.Commit();
            }
        }
        //----------------------------------------------------------------------------------
        //圖層前綴
        //----------------------------------------------------------------------------------
        [CommandMethod("ETTCQZH")]
        public static void PrefixLayerNames()
        {

            if (ResourceStringReader.IsFeatureBlocked(188))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            //選取圖層名稱
            ObjectId id = DialogHelper.PickLayer(ResourceStringReader.DecryptString(1088));
            //判斷名稱的有選取圖層名稱
            if (id == ObjectId.Null)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1092));
                return;
            }
            // The picked layer's name is captured before the transaction, and the new name is
            // built from it rather than from the record.
            string layerName = EntityStyler.GetEntityLayerName(id);
            string prefix = DialogHelper.InputText(ResourceStringReader.DecryptString(1116), ResourceStringReader.DecryptString(1120), false);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                //取得所有資料庫的圖層
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                //判斷條件下對圖層名稱進行修改
                foreach (ObjectId layer in lt)
                {
                    //修改圖層名稱要寫入模式
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(layer, OpenMode.ForWrite);
                    if (ltr.Name == layerName)
                    {
                        // Prepends the typed text: prefix P- on layer WALL gives P-WALL. An empty
                        // prefix reassigns the same name.
                        ltr.Name = prefix + layerName;
                        ed.WriteMessage(ResourceStringReader.DecryptString(1104) + layerName + ResourceStringReader.DecryptString(1108) + ltr.Name + ResourceStringReader.DecryptString(1112));
                    }

                }
                tr.Commit();
            }
        }
        //----------------------------------------------------------------------------------
        //圖層後綴
        //----------------------------------------------------------------------------------
        [CommandMethod("ETTCHZH")]
        public static void SuffixLayerNames()
        {

            if (ResourceStringReader.IsFeatureBlocked(192))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            //選取圖層名稱
            ObjectId id = DialogHelper.PickLayer(ResourceStringReader.DecryptString(1088));
            //判斷名稱的有選取圖層名稱
            if (id == ObjectId.Null)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1092));
                return;
            }
            // As in ETTCQZH, the matched name is fixed before the loop starts.
            string layerName = EntityStyler.GetEntityLayerName(id);
            string suffix = DialogHelper.InputText(ResourceStringReader.DecryptString(1124), ResourceStringReader.DecryptString(1128), false);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                //取得所有資料庫的圖層
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                //判斷條件下對圖層名稱進行修改
                foreach (ObjectId layer in lt)
                {
                    //修改圖層名稱要寫入模式
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(layer, OpenMode.ForWrite);
                    if (ltr.Name == layerName)
                    {
                        // Appends the typed text: WALL with suffix -OLD becomes WALL-OLD.
                        ltr.Name = layerName + suffix;
                        ed.WriteMessage(ResourceStringReader.DecryptString(1104) + layerName + ResourceStringReader.DecryptString(1108) + ltr.Name + ResourceStringReader.DecryptString(1112));
                    }

                }
                tr.Commit();
            }
        }
        //----------------------------------------------------------------------------------
        //選取實體更名圖層功能
        //----------------------------------------------------------------------------------
        [CommandMethod("ETTCHB")]
        public static void MoveSelectionToLayer()
        {
            if (ResourceStringReader.IsFeatureBlocked(196))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // The picked layer is the destination. Its name is read next and applied to each
            // qualifying selected entity.
            ObjectId id = DialogHelper.PickLayer(ResourceStringReader.DecryptString(1132));
            if (id == ObjectId.Null)
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1092));
                return;
            }
            //取得圖層名稱
            string newLayerName = EntityStyler.GetEntityLayerName(id);
            // A regular selection prompt, unlike ETXCSHCH, which reads the pickfirst set.
            PromptSelectionResult res = ed.GetSelection();
            if (res.Status==PromptStatus.OK)
            {
                SelectionSet ss = res.Value;
               using (Transaction tr=doc.TransactionManager.StartTransaction())
               {
                    foreach (ObjectId eId in ss.GetObjectIds())
                    {
                        //取得實體的圖層名稱
                        string entityLayerName = EntityStyler.GetEntityLayerName(eId);
                        // An entity is moved only if DatabaseHelper.ExistedLayer finds its current
                        // layer name in the database. The destination name is not checked here.
                        if (DatabaseHelper.ExistedLayer(db, entityLayerName))
                        {
                            EntityStyler.SetEntityLayer(eId, newLayerName);
                        }
                    }
                    tr.Commit();
               }
            }
            else if (res.Status==PromptStatus.Cancel)
            {
                // Cancel and any other non-OK result write different messages. Neither branch
                // changes anything.
                ed.WriteMessage(ResourceStringReader.DecryptString(1136));
                return;
            }
            else
            {
                ed.WriteMessage(ResourceStringReader.DecryptString(1140));
            }
        }
        //----------------------------------------------------------------------------------
        //運用圖層對應設定文字圖層
        //----------------------------------------------------------------------------------
       
        [CommandMethod("ETXFTC1")]
        public static void SetTextLayersFromLayerNames()
        {
            if (ResourceStringReader.IsFeatureBlocked(200))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // Offers three keywords. The first two each pick a separator string from resources,
            // while the third leaves the separator empty.
            PromptKeywordOptions pko = new PromptKeywordOptions(ResourceStringReader.DecryptString(1144));
            pko.Keywords.Add(ResourceStringReader.DecryptString(1148), ResourceStringReader.DecryptString(1148), ResourceStringReader.DecryptString(1152), true, true);
            pko.Keywords.Add(ResourceStringReader.DecryptString(940), ResourceStringReader.DecryptString(940), ResourceStringReader.DecryptString(1156), true, true);
            pko.Keywords.Add(ResourceStringReader.DecryptString(1160), ResourceStringReader.DecryptString(1160), ResourceStringReader.DecryptString(1164), true, true);
            
            PromptResult res = ed.GetKeywords(pko);
            if (res.Status==PromptStatus.OK)
            {
                // With the separator left empty, Contains("") is true for every layer. Split with
                // an empty char array then splits on whitespace, so each layer maps to its last
                // whitespace-separated word: "FLOOR TEXT" maps to "TEXT", and a one-word name maps
                // to itself.
                string separator = "";
                string keyword = res.StringResult;
                if (keyword==ResourceStringReader.DecryptString(1148))
                {
                    separator = ResourceStringReader.DecryptString(1168);
                }
                else if (keyword==ResourceStringReader.DecryptString(940))
                {
                    separator = ResourceStringReader.DecryptString(1172);
                }
                Dictionary<string, string> map = new Dictionary<string, string>();
                using (Transaction tr=db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                    foreach (ObjectId lobj in lt)
                    {
                        LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(lobj, OpenMode.ForRead);
                        string layerName = ltr.Name;
                        if (layerName.Contains(separator))
                        {
                            // Splits on each character of the separator separately, not on the
                            // whole string, and takes the last piece. A name made of three
                            // separator-delimited parts maps to its third part. The name is
                            // trimmed first, so trailing spaces do not leave a blank last piece.
                            string[] items = layerName.Trim().Split(separator.ToCharArray());
                            // Keys are trimmed names, so two layers that differ only by
                            // surrounding spaces give one entry, and the first one seen wins.
                            if (!map.Keys.Contains(layerName.Trim()))
                            {
                                ed.WriteMessage(ResourceStringReader.DecryptString(868) + layerName.Trim() + ResourceStringReader.DecryptString(1176) + items[items.Length - 1]);
                                map.Add(layerName.Trim(), items[items.Length-1]);
                            }
                        }
                    }
                    tr.Commit();
                }
                // The mapping is applied only after the layer transaction commits.
                // DatabaseHelper.AdjustTextLayer receives each source layer name with its derived
                // target.
                foreach (var l in map)
                {
                    DatabaseHelper.AdjustTextLayer(db, l.Key, l.Value);
                }
            }
        }
        //----------------------------------------------------------------------------------
        //圖層轉寫
        //----------------------------------------------------------------------------------

        [CommandMethod("ETCZHTC")]
        public static void AssignBlockReferenceLayers()
        {
            if (ResourceStringReader.IsFeatureBlocked(204))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // The string returned by DialogHelper.ChooseKeyword is compared with resource strings
            // below. If it matches neither branch, no reference is changed and the empty
            // transaction is still committed.
            string choice = DialogHelper.ChooseKeyword(ResourceStringReader.DecryptString(1180), ResourceStringReader.DecryptString(1184), ResourceStringReader.DecryptString(992), true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                if (choice == ResourceStringReader.DecryptString(992))
                {
                    //取得塊表,但都是有索引值存取型態
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    //取得塊表記錄
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    // Only direct model-space block references are handled. References nested
                    // inside definitions or placed on layouts are not visited.
                    foreach (ObjectId entityId in btr)
                    {
                        if (entityId.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                        {
                            // Opened for write through the top transaction, tr, which is committed
                            // at the end of the method.
                            BlockReference br = entityId.GetObject(OpenMode.ForWrite) as BlockReference;
                            BlockTableRecord nbtr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
                            // The target layer name is a resource-string prefix followed by the
                            // block definition's name, so all references to the same definition
                            // get the same layer name.
                            EntityEditor.AssignLayer(br, ResourceStringReader.DecryptString(1188) + nbtr.Name);


                        }
                    }
                }
                else if(choice == ResourceStringReader.DecryptString(1192))
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId entityId in btr)
                    {

                        if (entityId.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                        {

                            BlockReference br = entityId.GetObject(OpenMode.ForWrite) as BlockReference;
                            // This branch puts every model-space block reference on one fixed
                            // layer named by a resource string, whatever its definition.
                            EntityEditor.AssignLayer(br, ResourceStringReader.DecryptString(596));

                        }
                    }
                }
                tr.Commit();
            }
        }
        //----------------------------------------------------------------------------------
        //轉寫圖層
        //----------------------------------------------------------------------------------
        [CommandMethod("ETXFCZHTC")]
        public static void ProcessLayerBarNames()
        {
            if (ResourceStringReader.IsFeatureBlocked(208))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // CollectXrefBlocks runs before the layer table is read, outside the transaction
            // below.
            CollectXrefBlocks();
            using (Transaction tr=db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                foreach (ObjectId id in lt)
                {
                    LayerTableRecord ltrsym = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    string layerName = ltrsym.Name;
                    // Layers are picked by containing a resource string. The target is then the
                    // second piece when splitting on the literal '|': REF|WALL gives WALL, and
                    // A|B|C gives B.
                    if (layerName.Contains(ResourceStringReader.DecryptString(1168)))
                    {
                        string targetLayer = layerName.Split('|')[1];
                        // The full layer name is passed as the source and the derived piece as the
                        // target, with all four flags set to true.
                        DatabaseHelper.TransferLayer(db, targetLayer, layerName, true, true, true, true);
                    }
                }
                tr.Commit();
            }
            ed.WriteMessage(ResourceStringReader.DecryptString(1196));
        }
        /// <summary>
        /// Runs the same steps as ETXFCZHTC under its own feature number and differs only in the
        /// closing message.
        /// </summary>
        [CommandMethod("ETXFCZHTC2")]
        public static void ProcessLayerBarNamesVerbose()
        {
            if (ResourceStringReader.IsFeatureBlocked(212))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            CollectXrefBlocks();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                foreach (ObjectId id in lt)
                {
                    LayerTableRecord ltrsym = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    string layerName = ltrsym.Name;
                    if (layerName.Contains(ResourceStringReader.DecryptString(1168)))
                    {
                        string targetLayer = layerName.Split('|')[1];
                        DatabaseHelper.TransferLayer(db, targetLayer, layerName, true, true, true, true);
                    }
                }
                tr.Commit();
            }
            ed.WriteMessage(ResourceStringReader.DecryptString(1200));
            
        }
        [CommandMethod("ETXFBDTC")]
        public static void ProcessDollarLayerNames()
        {
            if (ResourceStringReader.IsFeatureBlocked(216))
                return;
            var doc = core.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // Same order as the two commands above: CollectXrefBlocks first, then one pass over
            // the layer table.
            CollectXrefBlocks();
            using (Transaction tr=db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                foreach (ObjectId id in lt)
                {
                    LayerTableRecord ltrsym = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    string layerName = ltrsym.Name;
                    if (layerName.Contains(ResourceStringReader.DecryptString(1172)))
                    {
                        // Splits on the literal '$' and keeps the last piece, so X$0$WALL gives
                        // WALL, whereas ETXFCZHTC keeps the second piece.
                        string[] items = layerName.Split('$');
                        string targetLayer = items[items.Length - 1];
                        DatabaseHelper.TransferLayer(db, targetLayer, layerName, true, true, true, true);
                    }
                }
                tr.Commit();
            }
            // Written once after the commit for the whole run, not once per layer.
            ed.WriteMessage(ResourceStringReader.DecryptString(1204));
        }
    }      
    
}
