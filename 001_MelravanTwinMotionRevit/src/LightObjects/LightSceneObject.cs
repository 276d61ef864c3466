using DalnoRo.Framework.Mootools;
using System.Runtime.CompilerServices;

namespace LightObjects
{
  internal class LightSceneObject : SAQoWtlkVyJigG2txF.SceneObjectFactoryBase
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal LightSceneObject(Wn9RlOudfLij4gGxNv.SceneContext context, long handle, string name, string uniqueId) : base(context, handle, name, uniqueId)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override C3DBaseObject ConvertSceneNode(C3DSceneNode node)
    {
      return (C3DBaseObject)CreateLightObject(node);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateLightObject(object node)
    {
      return ((C3DSceneNode)node).Create3DLightObject();
    }
  }
}
