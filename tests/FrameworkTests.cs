/*
 * Exercises the scene library directly, with no Revit host. The test builds a scene with a
 * material, a group node and two child nodes that share one geometry, saves it through C3DIo and
 * checks the text lines written. FillQuad and Translation build the inputs, and Save writes to a
 * random temp file and returns its lines.
 */
using System.IO;
using System.Linq;
using DalnoRo.Framework.MathLib;
using DalnoRo.Framework.Mootools;
using Xunit;

public class FrameworkTests
{
    // A triangle pair (one quad) with UVs and a material, built as MeshExporter.FillGeometry does.
    static void FillQuad(C3DGeomObject geom, int materialId)
    {
        C3DPointList points = geom.GetPointList();
        points.SetSize(4);
        CUVWChannel uvw = geom.CreateUVWChannel(0);
        CUVWPointList uvs = uvw.GetUVWPointList();
        uvs.SetSize(4);
        for (int i = 0; i < 4; i++)
        {
            // The points run (0,0), (1,0), (0,1), (1,1), with x from i % 2 and y from i / 2; the
            // UV v value is negated, so the second row sits at v = -1.
            points.SetElementAt(i, i % 2, i / 2, 0f);
            uvs.SetElementAt(i, i % 2, -(i / 2), 0f);
        }
        C3DFaceList faces = geom.GetFaceList();
        CUVWFaceList uvFaces = uvw.GetUVWFaceList();
        faces.SetSize(2, 3);
        uvFaces.SetSize(2, 3);
        // The two triangles split the square along the diagonal from corner 1 to corner 2. Each
        // face takes the material id, and the UV faces reuse the same corner indices.
        int[][] triangles = { new[] { 0, 1, 2 }, new[] { 1, 3, 2 } };
        for (int f = 0; f < 2; f++)
        {
            faces.SetPolySize(f, 3, triangles[f], materialId);
            uvFaces.SetPolySize(f, 3, triangles[f]);
        }
        geom.Clean();
    }

    static Matrix Translation(float x)
    {
        Matrix m = Matrix.Identity;
        // Column 3 holds the translation, so in the saved tm an x offset of 5 appears as the 13th
        // of the 16 values, giving the ending 5,0,0,1.
        m.set_Columns(3, new Vector4(x, 0f, 0f, 1f));
        return m;
    }

    static string[] Save(C3DScene scene)
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fbx");
        C3DIo io = new C3DIo(path, default(C3DIo.FileParserFlags));
        // A return value of 1 from Save is required, and io is disposed before the file is read
        // back.
        Assert.Equal(1, io.Save(scene, new CSceneExportOptions(default(CSceneExportOptions.SceneExportFlags))));
        io.Dispose();
        return File.ReadAllLines(path);
    }

    [Fact]
    public void SavedSceneHoldsNodesGeometryMaterialsAndSharedInstances()
    {
        C3DScene scene = C3DScene.CreateScene();
        C3DMaterial brick = scene.CreateMaterial();
        brick.SetName("Brick");
        brick.SetDiffuseColor(0u, 200f, 100f, 50f);
        brick.SetTransparencyFactor(0u, 0.25f);
        C3DSceneNode group = scene.CreateChildNode(scene.GetRoot());
        group.SetName("Walls");
        group.Create3DGroupObject();
        C3DSceneNode first = scene.CreateChildNode(group);
        first.SetName("Wall_1");
        // Wall_1 gets a GUID built from the group's object GUID and 42; only 42 is checked in the
        // output.
        first.SetObjectGUID(group.GetObjectGUID(), 42L, false);
        C3DGeomObject geom = first.Create3DGeomObject();
        FillQuad(geom, brick.GetMaterialID());
        C3DSceneNode second = scene.CreateChildNode(group);
        second.SetName("Wall_2");
        second.SetNodeLocalTM(0, Translation(5f));
        // Wall_2 is attached to Wall_1's geometry instead of getting its own, so the file holds
        // one geometry line and both nodes name it.
        scene.CreateObjectInstance(geom, second);

        string[] lines = Save(scene);

        string[] nodes = lines.Where(l => l.StartsWith("node ")).ToArray();
        Assert.Contains(nodes, l => l.Contains("name=\"Walls\"") && l.Contains("object=group"));
        string wall1 = nodes.Single(l => l.Contains("name=\"Wall_1\""));
        string wall2 = nodes.Single(l => l.Contains("name=\"Wall_2\""));
        Assert.Contains("guid=42", wall1);
        Assert.Contains("tm=1,0,0,0,0,1,0,0,0,0,1,0,5,0,0,1", wall2);
        string geometryOf1 = wall1.Split(' ').Single(w => w.StartsWith("geometry="));
        Assert.Equal(geometryOf1, wall2.Split(' ').Single(w => w.StartsWith("geometry=")));
        Assert.Single(lines, l => l.StartsWith("geometry "));
        Assert.Contains("geometry 1 points=4 faces=2 uvs=4", lines);
        // The second triangle keeps its corner order 1,3,2 and material 0, the id written for
        // Brick, the only material created.
        Assert.Contains("f 1,3,2 m=0", lines);
        Assert.Contains(lines, l => l.StartsWith("material 0 name=\"Brick\" diffuse=200,100,50 transparency=0.25"));
    }
}
