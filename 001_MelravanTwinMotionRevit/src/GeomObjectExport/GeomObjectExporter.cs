/*
 * Declares a scene node whose base object is a 3D geometry object, created by asking the given
 * scene node for one.
 */
using DocumentModel;
using ExportBase;

namespace GeomObjectExport
{
    internal class GeomObjectExporter : SceneNode
    {
        internal GeomObjectExporter(SceneExporter exporter, long id, string name, string uniqueId):
            base(exporter, id, name, uniqueId)
        { }

        protected override DalnoRo.Framework.Mootools.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Mootools.C3DSceneNode node) { return node.Create3DGeomObject(); }
    }

}
