/*
 * Holds one mesh as linked lists of vertices and triangle indices plus a material key, and writes
 * it into a geometry object. Callers fill Vertices and Indices and may set the key through
 * SetMaterialIndex before calling FillGeometry. FillGeometry sizes the point, UVW and face lists,
 * copies positions, texture coordinates and triangles, looks up the face material in the
 * exporter's material table, then cleans the object. ComputeBounds reads the same vertex list to
 * give an axis-aligned box. The static helpers each wrap a single library call.
 */
using System.Collections.Generic;
using DocumentModel;
using MaterialImport;

namespace MeshExport
{
    internal class MeshExporter
    {
        long id;

        int sortIndex;

        DalnoRo.Framework.Mootools.C3DGeomObject geomObject;

        DalnoRo.Framework.Mootools.C3DSceneNode sceneNode;

        string name;

        SceneExporter                   exporter;
        /// <summary>
        /// Key into the exporter's material table; the constructor sets -1, and FillGeometry falls
        /// back to material ID 0 whenever the table has no entry for the key.
        /// </summary>
        int                             materialId;
        LinkedList<MeshVertex>          vertices;
        /// <summary>
        /// Positions in Vertices, read three at a time as one triangle; one or two trailing indices
        /// form no face.
        /// </summary>
        LinkedList<uint>                indices;

        internal long        Id { get { return id; } private set { id = value; } }
        internal int         SortIndex { get { return sortIndex; } set { sortIndex = value; } }
        internal DalnoRo.Framework.Mootools.C3DGeomObject GeomObject { get { return geomObject; } set { geomObject = value; } }
        internal DalnoRo.Framework.Mootools.C3DSceneNode SceneNode { get { return sceneNode; } set { sceneNode = value; } }
        internal string      Name { get { return name; } set { name = value; } }
                 SceneExporter                   Exporter { get { return exporter; } set { exporter = value; } }
        internal int                             MaterialId { get { return materialId; } set { materialId = value; } }
        internal LinkedList<MeshVertex>          Vertices { get { return vertices; } set { vertices = value; } }
        internal LinkedList<uint>                Indices { get { return indices; } set { indices = value; } }

        public MeshExporter(SceneExporter exporter, long id, string name)
        {
            MaterialId = -1;
            Vertices = new LinkedList<MeshVertex>();

            Indices = new LinkedList<uint>();
            Exporter = exporter;
            Id = id;
            Name = name;
        }

        internal void SetMaterialIndex(int index)
        {
            MaterialId = index;
        }

        /// <summary>
        /// Scans every vertex for the per-axis minimum and maximum, writes them to min and max, and
        /// always returns 0. With no vertices the loop never runs, so min comes back as
        /// double.MaxValue and max as double.MinValue on each axis. Example: positions (1,5,2) and
        /// (3,0,4) give min (1,0,2) and max (3,5,4).
        /// </summary>
        internal int ComputeBounds(ref Autodesk.Revit.DB.XYZ min, ref Autodesk.Revit.DB.XYZ max)
        {
            double 
                minX = double.MaxValue, 
                minY = double.MaxValue, 
                minZ = double.MaxValue, 
                maxX = double.MinValue, 
                maxY = double.MinValue, 
                maxZ = double.MinValue;

            foreach (var vertex in Vertices)
            {
                var position = vertex.Position;

                if (position.X > maxX) { maxX = position.X; }
                if (position.Y > maxY) { maxY = GetY(position); }
                if (position.Z > maxZ) { maxZ = position.Z; }

                if (position.X < minX) { minX = position.X; }
                if (GetY(position) < minY) { minY = position.Y; }
                if (position.Z < minZ) { minZ = GetZ(position); }
            }

            min = new Autodesk.Revit.DB.XYZ(minX, minY, minZ);
            max = new Autodesk.Revit.DB.XYZ(maxX, maxY, maxZ);
            return 0;
        }

        internal bool FillGeometry(
            SceneExporter exporter, 
            DalnoRo.Framework.Mootools.C3DScene scene, 
            DalnoRo.Framework.Mootools.C3DGeomObject geomObject)
        {
            // Returns false without touching geomObject when either list is empty, so an empty
            // mesh gets no points or faces.
            if (Vertices.Count == 0) { return false; }

            if (Indices.Count == 0)
            {
                return false;
            }

            var localPoints = geomObject.GetPointList();
            // The point and UVW lists are both sized to the vertex count, so slot i in each holds
            // vertex i and one triangle index addresses both.
            localPoints.SetSize(CountVertices(Vertices));

            var uvwChannel = CreateUvwChannel(geomObject, 0);
            var uvwPoints = uvwChannel.GetUVWPointList();
            uvwPoints.SetSize(Vertices.Count);

            var index = 0;
            {
                foreach (var vertex in Vertices)
                {
                    var localPoint = vertex.Position;

                    localPoints.SetElementAt(
                        index,
                        (float)localPoint.X,
                        (float)GetY(localPoint),
                        (float)localPoint.Z
                    );
                    // A vertex without a texture coordinate leaves its UVW slot as the list set
                    // it; otherwise V is written negated and W is 0.
                    if (vertex.TexCoord != null)
                    {
                        uvwPoints.SetElementAt(
                            index,
                            (float)GetU(vertex.TexCoord),
                            -(float)vertex.TexCoord.V,
                            0f
                        );
                    }


                    index++;
                }
            }

            var faces = geomObject.GetFaceList();

            var uvwFaces = GetUvwFaceList(uvwChannel);
            uvwFaces.SetSize(Indices.Count / 3, 3);

            index = 0;
            var faceMaterialId = 0;

            MaterialRecord material = null;
            // With no entry for the key, material stays null and every face keeps ID 0; otherwise
            // the record's material ID goes on every face of this mesh.
            exporter.GetMaterials().TryGetValue(MaterialId, out material);
            if (material != null)
            {
                faceMaterialId = material.GetMaterial().GetMaterialID();
            }

            faces.SetSize(Indices.Count / 3, 3);

            var triangle = new int[3];

            // Fills triangle slot index % 3 and, after each third index, writes face index / 3 - 1
            // to both face lists. Example: six indices give face 0 after the third and face 1
            // after the sixth, matching lists sized 6 / 3 = 2.
            foreach (var vertexIndex in Indices)
            {
                triangle[index % 3] = (int)vertexIndex;
                index++;

                if (index % 3 != 0) { continue; }

                SetPolygon(faces, index / 3 - 1, 3, triangle, faceMaterialId);

                uvwFaces.SetPolySize(index / 3 - 1, 3, triangle);
            }

            // Runs only after every face has been written.
            CleanGeometry(geomObject);

            return true;
        }

        internal static int CountVertices(LinkedList<MeshVertex> vertices){ return vertices.Count; }
        internal static double GetY(Autodesk.Revit.DB.XYZ point){ return point.Y; }
        internal static double GetZ(Autodesk.Revit.DB.XYZ point){ return point.Z; }
        internal static DalnoRo.Framework.Mootools.CUVWChannel CreateUvwChannel(DalnoRo.Framework.Mootools.C3DGeomObject geomObject, int channel){ return geomObject.CreateUVWChannel(channel); }
        internal static double GetU(Autodesk.Revit.DB.UV uv){ return uv.U; }
        internal static DalnoRo.Framework.Mootools.CUVWFaceList GetUvwFaceList(DalnoRo.Framework.Mootools.CUVWChannel uvwChannel){ return uvwChannel.GetUVWFaceList(); }
        internal static void SetPolygon(DalnoRo.Framework.Mootools.C3DFaceList faces, int face, int size, int[] polygon, int materialId){ faces.SetPolySize(face, size, polygon, materialId); }
        internal static void CleanGeometry(DalnoRo.Framework.Mootools.C3DGeomObject geomObject){ geomObject.Clean(); }

        /// <summary>
        /// One mesh vertex; FillGeometry reads Position for points and TexCoord for UVW points.
        /// </summary>
        internal class MeshVertex
        {
            internal Autodesk.Revit.DB.XYZ Normal;

            internal Autodesk.Revit.DB.XYZ Position;

            internal Autodesk.Revit.DB.UV TexCoord;

            internal MeshVertex(Autodesk.Revit.DB.XYZ position, Autodesk.Revit.DB.XYZ normal, Autodesk.Revit.DB.UV texCoord)
            {
                Position = position;
                Normal = normal;
                TexCoord = texCoord;
            }
        }
    }

}
