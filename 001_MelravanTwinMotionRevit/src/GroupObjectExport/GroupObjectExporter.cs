/*
 * Declares a scene node whose base object is a 3D group object, created by asking the given scene
 * node for one.
 */
using DocumentModel;
using ExportBase;

namespace GroupObjectExport
{
    internal class GroupObjectExporter : SceneNode
    {
        internal GroupObjectExporter(SceneExporter exporter, long id, string name, string uniqueId):
            base(exporter, id, name, uniqueId)
        { }

        protected override DalnoRo.Framework.Mootools.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Mootools.C3DSceneNode node) { return node.Create3DGroupObject(); }
    }

}
