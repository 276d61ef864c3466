/*
 * Two scene node kinds that differ only in the object each creates for its node: MeshItem creates
 * a camera object and stores its active flag as integer custom data, while LineItem creates a
 * plain geometry object.
 */
using DocumentModel;
using ExportBase;

namespace SceneItems
{
    /// <summary>
    /// The item of a 3D view: a camera, the active one marked.
    /// </summary>
    internal class MeshItem : SceneNode
    {
        /// <summary>
        /// Custom-data channel under which the camera's active flag is written.
        /// </summary>
        internal static readonly uint ActiveCameraId = 1128353869;

        private bool active;

        internal MeshItem(SceneExporter exporter, long id, string name, string uniqueId) :
            base(exporter, id, name, uniqueId)
        { }

        internal void SetActive(bool value)
        {
            active = value;
        }

        protected override DalnoRo.Framework.Mootools.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Mootools.C3DSceneNode node)
        {
            DalnoRo.Framework.Mootools.C3DCameraObject camera = node.Create3DCameraObject();
            // The flag is read when the object is created, so SetActive only takes effect if it is
            // called before that; the flag is stored as 1 or 0.
            camera.SetIntCustomData(ActiveCameraId, active ? 1 : 0);
            return camera;
        }
    }

    internal class LineItem : SceneNode
    {
        internal LineItem(SceneExporter exporter, long id, string name, string uniqueId) :
            base(exporter, id, name, uniqueId)
        { }

        protected override DalnoRo.Framework.Mootools.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Mootools.C3DSceneNode node) { return node.Create3DGeomObject(); }
    }
}
