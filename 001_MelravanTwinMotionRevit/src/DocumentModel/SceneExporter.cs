/*
 * Holds the state of one scene export (materials, node items, material names, custom data) and
 * drives a scene builder and an exchange object to either save a whole scene or synchronize it.
 * The constructor creates the builder and the exchange. SaveScene and RunSync both call
 * ExportToScene to apply materials and export items, then InstanceGeometries to share geometry
 * between nodes, and then hand the scene to the exchange. Both then delete the builder's scene and
 * set it to null, even when an exception was caught. BeginSync sets the sync state and export mode
 * before RunSync, and EndSync closes the sync. Material names are keyed by a group id and an
 * object id packed into one long by RegisterMaterial.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using DalnoRo.Framework.Mootools;

#endregion


namespace DocumentModel
{
    internal partial class SceneExporter
    {
        /// <summary>
        /// Filter id passed to every collapse call in this class: CollapseSceneByFilter, and
        /// CollapseNode in both SaveScene and InstanceGeometries.
        /// </summary>
        public static readonly uint CollapseFilterId = 1380275785;

        internal enum SyncState
        {
            Initial,
            FullResync,
            Synchronized,
            /// <summary>
            /// Alias with the same underlying value as Synchronized, so a check against either name
            /// matches the same state.
            /// </summary>
            ONLY_MODIFIED = Synchronized,
        }

        /// <summary>
        /// Called by the constructor so a new instance starts with an empty id map.
        /// </summary>
        private static void InitializeInstance(SceneExporter exporter)
        {
            exporter.SetIdMap(new Dictionary<int, int>());
        }

        private SyncState syncState;

        private string sourcePath;

        private Dictionary<int, MaterialImport.MaterialRecord> materials;

        private Dictionary<int, List<MeshExport.MeshExporter>> nodeItems;

        private Dictionary<int, int> idMap;

        private SceneExport.SceneBuilder document;
        private Dictionary<string, string> customData;
        /// <summary>
        /// Keys come from RegisterMaterial, which packs the group id into the high 32 bits and the
        /// object id into the low 32 bits; the first name registered for a key is kept.
        /// </summary>
        private Dictionary<long, string> materialNames;

        private C3DIo exchange;
        /// <summary>
        /// Static, so every instance shares it; RunSync overwrites it with the value returned by
        /// ExportToScene.
        /// </summary>
        internal static int lastResult;

        internal SyncState GetSyncState()
        {
            return syncState;
        }

        internal string GetSourcePath()
        {
            return sourcePath;
        }

        internal void SetSourcePath(string value)
        {
            sourcePath = value;
        }

        internal Dictionary<int, MaterialImport.MaterialRecord> GetMaterials()
        {
            return materials;
        }

        internal void SetMaterials(Dictionary<int, MaterialImport.MaterialRecord> value)
        {
            materials = value;
        }

        internal Dictionary<int, List<MeshExport.MeshExporter>> GetNodeItems()
        {
            return nodeItems;
        }

        internal void SetNodeItems(Dictionary<int, List<MeshExport.MeshExporter>> value)
        {
            nodeItems = value;
        }

        internal Dictionary<int, int> GetIdMap()
        {
            return idMap;
        }

        internal void SetIdMap(Dictionary<int, int> value)
        {
            idMap = value;
        }

        internal SceneExport.SceneBuilder GetDocument()
        {
            return document;
        }

        internal Dictionary<string, string> GetCustomData()
        {
            return customData;
        }

        internal void SetCustomData(Dictionary<string, string> value)
        {
            customData = value;
        }

        public SceneExporter(string filePath)
        {
            syncState = SyncState.Initial;
            InitializeInstance(this);
            this.document = new SceneExport.SceneBuilder(this, "1", "Revit_scene");
            SetNodeItems(new Dictionary<int, List<MeshExport.MeshExporter>>());
            SetMaterials(new Dictionary<int, MaterialImport.MaterialRecord>());
            SetCustomData(new Dictionary<string, string>());
            materialNames = new Dictionary<long, string>();
            SetSourcePath(filePath);

            // An empty path leaves the working directory alone; otherwise the process-wide current
            // directory moves to the file's folder, which changes how relative paths resolve for
            // the whole process.
            if (filePath != "")
            {
                Directory.SetCurrentDirectory(new FileInfo(filePath).Directory.FullName);
            }

            exchange = new C3DIo(filePath, default(C3DIo.FileParserFlags));
        }

        internal void AddCustomData(string key, string value)
        {
            // A duplicate key is ignored, so the first value stored for a key wins.
            if (!GetCustomData().ContainsKey(key))
                GetCustomData().Add(key, value);
        }

        internal int SaveScene(bool embedCustomData, Melravan.TwinMotion.Revit.ExportSettings.CollapseOption collapseOption, bool forceExport, bool optimise)
        {
            // ExportToScene collapses nodes only for the AllPerParameter and Normal options; the
            // other options are handled after export in the branches below.
            var collapseNodes = collapseOption == Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.AllPerParameter
                                || collapseOption == Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Normal;
            ExportToScene(collapseNodes, forceExport);
            // Returned unchanged when ValidateItems returns true, which skips the save, or when an
            // exception is caught before Save assigns a result.
            var result = 2;

            var options = new CSceneExportOptions(default(CSceneExportOptions.SceneExportFlags));
            options.SetEmbeddedCustomData(embedCustomData);

            try
            {
                if (!GetDocument().ValidateItems())
                {
                    InstanceGeometries();

                    if (optimise)
                    {
                        GetDocument().GetScene().DoOptimisation();
                    }

                    if (collapseOption == Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.AllByMaterial)
                    {
                        GetDocument().GetScene().CollapseByMaterial();
                    }
                    else if (collapseOption == Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.AllByObject)
                    {
                        // Each material name key holds the group id in its high half; the mask
                        // keeps only the object id. Keys (1<<32)|7 and (2<<32)|7 both give 7, so
                        // only the first of them met in the loop adds a name.
                        var ids = new List<int>(materialNames.Count);
                        var names = new List<string>(materialNames.Count);
                        var seen = new HashSet<int>();
                        foreach (var pair in materialNames)
                        {
                            int id = (int) (pair.Key & 0xFFFFFFFF);
                            if (seen.Contains(id))
                            {
                                continue;
                            }

                            seen.Add(id);
                            ids.Add(id);
                            names.Add(pair.Value);
                        }

                        GetDocument().GetScene().CollapseSceneByFilter(CollapseFilterId, ids.ToArray(), names.ToArray());
                    }
                    else if (collapseOption == Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.AllPerParameter)
                    {
                        foreach (var pair in document.sceneNodes)
                        {
                            var node = pair.Value;
                            GetDocument().GetScene().CollapseNode(node, false, CollapseFilterId);
                        }
                    }

                    // Hidden nodes are made visible for a full save, while RunSync passes false
                    // before synchronizing.
                    GetDocument().GetScene().ShowHiddenNodes(true);

                    result = exchange.Save(GetDocument().GetScene(), options);
                }
            }
            catch (Exception exception) { Diagnostics2.Logger.LogException("Save", exception); }

            // Runs after the try block, so the scene is deleted and cleared whether the save
            // succeeded, was skipped or threw.
            GetDocument().GetScene().Delete();
            GetDocument().SetScene(null);
            return result;
        }

        /// <summary>
        /// Passes the collapse option as an int together with the constant 2019. A returned status
        /// of 3 selects FullResync and any other status selects Synchronized. The export mode is
        /// set even when the call returns an error.
        /// </summary>
        internal C3DIo.ExchangeError BeginSync(bool reset, ref int status, ref long[] firstIds, ref long[] secondIds, long sessionId,
            Melravan.TwinMotion.Revit.ExportSettings.CollapseOption collapseOption, int options, bool extended)
        {
            var error = exchange.BeginSynch(sessionId, reset, ref firstIds, ref secondIds, (int) collapseOption, 2019, ref status, options, extended);
            if (status == 3)
            {
                syncState = SyncState.FullResync;
            }
            else
            {
                syncState = SyncState.Synchronized;
            }

            GetDocument().SetExportMode(collapseOption);
            return error;
        }

        internal C3DIo.ExchangeError EndSync()
        {
            return exchange.EndSynch();
        }

        internal int RunSync(bool forceExport, bool incremental, bool force, long[] ids)
        {
            var result = 2;
            lastResult = 0;
            // ExportToScene always collapses nodes here, unlike SaveScene, where only two collapse
            // options enable it.
            lastResult = ExportToScene(true, forceExport);

            GetDocument().GetScene().ShowHiddenNodes(false);
            try
            {
                InstanceGeometries();
                result = exchange.Synch(GetDocument().GetScene(), incremental, force, ids);
            }
            catch (Exception exception)
            {
                Diagnostics2.Logger.LogException("Synch", exception);
                // A failed sync returns 0, while a failed save in SaveScene keeps its default of
                // 2.
                result = 0;
            }

            GetDocument().GetScene().Delete();
            GetDocument().SetScene(null);

            return result;
        }

        /// <summary>
        /// For each item node, shifts the local transform to the parent and collapses the node. It
        /// skips the node when the collapse returns null, the shift returned false, pair.Key has no
        /// children, or the first child's index is 0 or less. The first node seen for an index
        /// registers its own geometry object under a handle built from that index; later nodes with
        /// the same index get an instance of that geometry instead. Every node that is not skipped
        /// receives the handle as its instance GUID.
        /// </summary>
        private void InstanceGeometries()
        {
            var geometries = new Dictionary<long, C3DGeomObject>();
            foreach (var pair in GetDocument().itemNodes)
            {
                var node = pair.Value;
                var shifted = GetDocument().GetScene().ShiftLocalTMToParent(node);
                node = GetDocument().GetScene().CollapseNode(node, shifted, CollapseFilterId);
                if (node == null || !shifted)
                {
                    continue;
                }

                if (pair.Key.GetChildCount() <= 0)
                {
                    continue;
                }

                int index = pair.Key.GetChild(0).GetIndex();
                if (index <= 0)
                {
                    continue;
                }

                var key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.Geometry, index, 0);
                if (!geometries.TryGetValue(key, out var geomObject))
                {
                    geomObject = node.GetGeomObject(0);
                    geometries.Add(key, geomObject);
                }
                else
                {
                    GetDocument().GetScene().CreateObjectInstance(geomObject, node);
                }

                node.SetInstanceGUID(key);
            }
        }

        internal void CloseExchange()
        {
            // The exchange becomes null here, so SaveScene, BeginSync, EndSync or RunSync called
            // later on this instance would throw a NullReferenceException.
            exchange.Dispose();
            exchange = null;
        }

        private int ExportToScene(bool collapseNodes, bool forceExport)
        {
            // Materials are applied to the scene before the builder exports its items.
            foreach (var material in GetMaterials().Values)
            {
                material.ApplyMaterial(this, GetDocument().GetScene());
            }

            var sceneBuilder = GetDocument();
            return sceneBuilder.ExportItems(this, forceExport, collapseNodes);
        }

        internal long RegisterMaterial(int groupId, int objectId, string name)
        {
            // The uint casts prevent sign extension: a negative id fills only its own 32 bits
            // instead of the whole long. For example, groupId 2 and objectId 5 give (2<<32)|5 =
            // 8589934597.
            long key = (uint) groupId;
            key <<= 32;
            key |= (uint) objectId;

            // An existing key keeps its first name, but the key is still returned, so callers get
            // the same handle for a repeated pair.
            if (!materialNames.TryGetValue(key, out _))
            {
                materialNames.Add(key, name);
            }

            return key;
        }

        internal string GetMaterialName(long key)
        {
            string name = string.Empty;
            if (!materialNames.TryGetValue(key, out name))
                return "Default";
            return name;
        }
    }
}
