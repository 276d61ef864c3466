/*
 * Builds and reads 64-bit handles that pack an element id into bits 32 to 63, a kind into bits 27
 * to 31 and an index into bits 16 to 26, and keeps a two-way map between integer groups and
 * handles. Callers share one instance from GetInstance. The Is...Kind checks read only the 5 kind
 * bits, so they work on any handle built by BuildHandle or PackHandle. RegisterItem fills both
 * maps, which GetItemsInGroup and GetGroupOfItem then query.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace ObjectHandles
{
  internal partial class GuidFactory
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected GuidFactory()
    {
      this.itemsByGroup = new Dictionary<int, HashSet<long>>();
      this.groupByItem = new Dictionary<long, int>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool IsPrimaryKind(long handle)
    {
      // Worked example: BuildHandle(Mesh, 1, 0) gives 36 shifted left by 27; shifting that right
      // by 27 and masking with 31 gives 36 & 31 = 4, which is Mesh.
      GuidFactory.GuidKind kind = (GuidFactory.GuidKind)(handle >> 27 & 31L);
      // Since Element shares the value of Mesh, Element handles also count as primary.
      return kind == GuidFactory.GuidKind.Mesh || kind == GuidFactory.GuidKind.MeshInstance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool IsGroupKind(long handle)
    {
      return (GuidFactory.GuidKind)(handle >> 27 & 31L) == GuidFactory.GuidKind.revit_root_element;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool IsMeshKind(long handle)
    {
      return (GuidFactory.GuidKind)(handle >> 27 & 31L) == GuidFactory.GuidKind.Mesh;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RegisterItem(int group, long item)
    {
      HashSet<long> hashSet;
      // A group's set is created on the first item registered to it.
      if (!this.itemsByGroup.TryGetValue(group, out hashSet))
      {
        hashSet = new HashSet<long>();
        this.itemsByGroup.Add(group, hashSet);
      }
      hashSet.Add(item);
      // An item can sit in several groups' sets, but the reverse map keeps only the first group it
      // was registered with.
      if (!this.groupByItem.ContainsKey(item))
      {
        this.groupByItem.Add(item, group);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal HashSet<long> GetItemsInGroup(int group)
    {
      HashSet<long> result;
      if (!this.itemsByGroup.TryGetValue(group, out result))
      {
        // An unknown group gets a fresh empty set that is not stored, so adding to it changes
        // nothing here; a known group returns the live set.
        result = new HashSet<long>();
      }
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int GetGroupOfItem(long item)
    {
      int result = 0;
      if (this.groupByItem.TryGetValue(item, out result))
      {
        return result;
      }
      // Unknown items return 0, which cannot be told apart from an item registered in group 0.
      return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long BuildHandle(GuidFactory.GuidKind kind, int id, int index)
    {
      // The id is masked to 32 bits, the kind to 5 and the index to 11 (0 to 2047); the final
      // shift leaves the low 16 bits zero.
      return (((0L | (long)id & 4294967295L) << 5 | (long)kind & 31L) << 11 | (long)index & 2047L) << 16;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static GuidFactory GetInstance()
    {
      // The instance is created on the first call and reused afterwards.
      if (GuidFactory.instance == null)
      {
        GuidFactory.instance = new GuidFactory();
      }
      return GuidFactory.instance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static long ComputeNameHash(string name)
    {
      long hash = 0L;
      if (!string.IsNullOrEmpty(name))
      {
        byte[] bytes = Encoding.Unicode.GetBytes(name);
        // The digest is the SHA-256 of the UTF-16 bytes; the 8-byte words at offsets 0, 8 and 24
        // are XORed, and bytes 16 to 23 are not used. A null or empty name gives 0.
        byte[] digest = new SHA256CryptoServiceProvider().ComputeHash(bytes);
        long part1 = BitConverter.ToInt64(digest, 0);
        long part2 = BitConverter.ToInt64(digest, 8);
        long part3 = BitConverter.ToInt64(digest, 24);
        hash = (part1 ^ part2 ^ part3);
      }
      return hash;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<long> BuildMeshHandles(List<int> elementIds)
    {
      // The result has the same count and order as elementIds, each with index 0.
      List<long> list = new List<long>(elementIds.Count);
      foreach (int elementId in elementIds)
      {
        list.Add(this.BuildHandle(GuidFactory.GuidKind.Mesh, elementId, 0));
      }
      return list;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long BuildMeshHandle(int elementId)
    {
      return this.BuildHandle(GuidFactory.GuidKind.Mesh, elementId, 0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long PackHandle(GuidFactory.GuidKind kind, long source, long flags, int index)
    {
      // Keeps the upper 32 bits of source as the id and replaces its kind; the flags mask keeps
      // bits 16 to 26 of flags, and the index fills the low 16 bits.
      return ((source >> 32 & 4294967295L) << 5 | (long)kind & 31L) << 27 | (flags & 134152192L | (long)index & 65535L);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetUnicodeEncoding()
    {
      return Encoding.Unicode;
    }

    // 5 bits of a handle: the kind of object it stands for.
    internal enum GuidKind
    {
      INTEXT_ID_GENERAL = 1,
      INTEXT_ID_MATERIAL = 2,
      INTEXT_ID_INSTANCE = 3,
      Mesh = 4,
      /// <summary>
      /// Element has the same value as Mesh, so any check for one also matches the other; the other
      /// aliases pair the same way.
      /// </summary>
      Element = 4,
      INTEXT_ID_LINK = 5,
      Link = 5,
      revit_root_element = 6,
      revit_display_element = 7,
      INTEXT_ID_LIGHT = 8,
      Light = 8,
      INTEXT_ID_RPC = 9,
      Rpc = 9,
      INTEXT_ID_TIMELINE_ANIMATION = 10,
      View = 10,
      MeshInstance = 11,
      collection_info = 12,
      Geometry = 13,
    }

    private static GuidFactory instance;

    private Dictionary<int, HashSet<long>> itemsByGroup;

    private Dictionary<long, int> groupByItem;
  }
}
