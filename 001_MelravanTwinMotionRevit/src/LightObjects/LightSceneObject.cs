/*
 * Turns scene nodes into 3D light objects: when the base factory converts a node it calls the
 * ConvertSceneNode override, which passes the node to CreateLightObject, and that method asks the
 * node itself to build the light.
 */
using DalnoRo.Framework.Mootools;
using System.Runtime.CompilerServices;

namespace LightObjects
{
  internal class LightSceneObject : ExportBase.SceneObjectFactoryBase
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal LightSceneObject(DocumentModel.SceneContext context, long handle, string name, string uniqueId) : base(context, handle, name, uniqueId)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override C3DBaseObject ConvertSceneNode(C3DSceneNode node)
    {
      return CreateLightObject(node);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static C3DBaseObject CreateLightObject(C3DSceneNode node)
    {
      return node.Create3DLightObject();
    }
  }
}
