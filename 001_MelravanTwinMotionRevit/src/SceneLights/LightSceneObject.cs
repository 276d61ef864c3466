using DalnoRo.Framework.Mootools;
using Autodesk.Revit.DB;

namespace SceneLights
{
    class LightSceneObject : yxy6ABNdsFT2A6lINj.SceneObjectBase
    {
        internal LightSceneObject(vcyqsEuRGc9yQfL7wY.DisplayMode displayMode, long elementId, string name, string path) : base(displayMode, elementId, name, path) { }

        protected override C3DBaseObject CreateLightObject(C3DSceneNode node)
        {
            return node.Create3DLightObject();
        }

        internal static bool AlwaysTrue() { return true; }
        internal static bool AlwaysFalse() { return false; }
    }
}
