/*
 * Scene object for a light element whose CreateLightObject asks the scene node to create a 3D
 * light object in place of the base object.
 */
using DalnoRo.Framework.Mootools;
using Autodesk.Revit.DB;

namespace SceneLights
{
    class LightSceneObject : ExportBase.SceneObjectBase
    {
        internal LightSceneObject(DocumentModel.DisplayMode displayMode, long elementId, string name, string path) : base(displayMode, elementId, name, path) { }

        protected override C3DBaseObject CreateLightObject(C3DSceneNode node)
        {
            return node.Create3DLightObject();
        }
    }
}
