/*
 * Scene node whose base object is a 3D dummy object created by the scene node passed in; the
 * constructor only forwards its arguments to SceneNode.
 */
using Melravan.TwinMotion.Revit;

#region Namespaces
#endregion

namespace DummyObjects
{
    internal class DummyObjectCreator : ExportBase.SceneNode
    {
        internal DummyObjectCreator(DocumentModel.SceneExporter exporter, long id, string name, string uniqueId) : base(exporter, id, name, uniqueId)
        {
        }


        protected override DalnoRo.Framework.Mootools.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Mootools.C3DSceneNode sceneNode)
        {
            return sceneNode.Create3DDummyObject();
        }
    }
}
