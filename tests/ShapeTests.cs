using System;
using System.Collections.Generic;
using System.Reflection;
using iSlash;
using UnityEngine;
using Xunit;

/// <summary>
/// Slicing through BoundaryShape and the shape classes under it. No scene or
/// prefab exists here, so each test builds what the game scene would hold for a shape: the game
/// controller, the asset registry (no assets in it), the quality level and a theme with mesh
/// settings; the shape itself is made from level data, as GameController.AddShape does.
/// </summary>
public class ShapeTests : IDisposable
{
    public ShapeTests()
    {
        FrameLoop.Reset();
    }

    public void Dispose()
    {
        FrameLoop.Reset();
    }

    [Fact]
    public void SquareCutThroughGivesTwoPartsThatAddUpAndKeepsTheShareOfTheKeptPart()
    {
        BoundaryShape shape = BuildSquareShape(Vector2.zero);

        List<IntersectionPoint> hits = new List<IntersectionPoint>();
        shape.GetSegmentIntersectionPoints(new Vector2(-2, 0.5f), new Vector2(2, 0.5f), ref hits);
        Assert.Equal(2, hits.Count);

        ShapePoint[] part1, part2;
        bool firstIsToTheRight;
        Assert.True(shape.GetSlices(hits[0], hits[1], out part1, out part2, out firstIsToTheRight));

        float area1 = iSlash.Math.ShapeArea(part1);
        float area2 = iSlash.Math.ShapeArea(part2);
        Assert.Equal(4f, area1 + area2, 4);

        // The larger part stays, as GameController decides for a cut like this one.
        bool firstRemains = area1 > area2;
        ShapePoint[] kept = firstRemains ? part1 : part2;
        ShapePoint[] cutOff = firstRemains ? part2 : part1;

        RemovedShape removed = shape.CreateSlice(hits[0].ToVector2(), hits[1].ToVector2(), ref kept, ref cutOff, firstRemains,
                                                 Vector3.zero, Vector3.zero, Vector3.zero, new Plane[1], firstRemains, firstIsToTheRight);

        Assert.Equal(3f, shape.currentArea, 4);
        Assert.Equal(0.75f, shape.areaPercentage, 4);
        Assert.Equal(1f, iSlash.Math.ShapeArea(removed.shapePoints), 4);

        // Both meshes are built; the kept one now has a cut face.
        Assert.NotEmpty(removed.meshFilter.sharedMesh.triangles);
        Assert.Contains(MeshCreator.MCMaterialType.Cut, shape.meshCreator.materialTypes);
    }

    [Fact]
    public void SegmentThatMissesOrOnlyTouchesTheShapeCrossesItLessThanTwice()
    {
        BoundaryShape shape = BuildSquareShape(Vector2.zero);
        List<IntersectionPoint> hits = new List<IntersectionPoint>();

        shape.GetSegmentIntersectionPoints(new Vector2(-3, -3), new Vector2(-2, 3), ref hits);
        Assert.Empty(hits);

        // Ends on the left edge.
        shape.GetSegmentIntersectionPoints(new Vector2(-2, 0), new Vector2(-1, 0), ref hits);
        Assert.Single(hits);
        hits.Clear();

        // Passes through the top-left corner only.
        shape.GetSegmentIntersectionPoints(new Vector2(-2, 0), new Vector2(0, 2), ref hits);
        Assert.Single(hits);
    }

    [Fact]
    public void PointsInsideAndOutsideAndShapeToWorldRoundTrip()
    {
        BoundaryShape shape = BuildSquareShape(new Vector2(3, 4));
        shape.transform.localRotation = Quaternion.Euler(0, 0, 90);

        Assert.True(shape.PointIsInside(new Vector2(0.9f, -0.9f)));
        Assert.False(shape.PointIsInside(new Vector2(1.1f, 0)));

        Vector3 world = shape.ShapeToWorldPoint(new Vector2(1, 0));
        Assert.Equal(3f, world.x, 4);
        Assert.Equal(5f, world.y, 4);

        Vector2 back = shape.WorldToShapePoint(world);
        Assert.Equal(1f, back.x, 4);
        Assert.Equal(0f, back.y, 4);
    }

    [Fact]
    public void ShatteredPiecesArePushedToAlternateSidesEachWithTheForceGiven()
    {
        // An obstacle's model with its shatter tool and piece handler, as on the obstacle's prefab.
        GameObject model = new GameObject("Obstacle Model");
        Mesh mesh = new Mesh { vertices = new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) } };
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        ShatterTool shatter = model.AddComponent<ShatterTool>();
        shatter.SendPostSplitMessage = true;
        shatter.Cuts = 3;
        GameObject[] pieces = null;
        model.AddComponent<ShatteredObjectPiece>().onObjectsCreated = objects => pieces = objects;

        shatter.Shatter(Vector3.zero);

        // force is (-2, 1.5, 1), each piece's x and y within 20% of it.
        Assert.True(pieces.Length >= 3);
        for (int i = 0; i < pieces.Length; i++)
        {
            Vector3 push = pieces[i].GetComponent<Rigidbody>().velocity;
            Assert.InRange(Mathf.Abs(push.x), 1.6f, 2.4f);
            Assert.InRange(push.y, 1.2f, 1.8f);
            if (i > 0)
                Assert.NotEqual(push.x > 0, pieces[i - 1].GetComponent<Rigidbody>().velocity.x > 0);
        }
    }

    /// <summary>
    /// A 2 x 2 square around the shape's position, as a level gives it.
    /// </summary>
    static BoundaryShape BuildSquareShape(Vector2 position)
    {
        TestData.NewPersistentFolder();
        QualityManager.SetQuality("High");

        ThemeManager.Instance.SetSettings(TestData.Xml(
            "<theme id=\"theme_default\"><name>Default</name><shape><mesh><upperHeight>0.1</upperHeight>" +
            "<upperInset>0.05</upperInset><baseHeight>0.2</baseHeight></mesh></shape></theme>"));
        ThemeManager.Instance.SelectTheme("theme_default");

        // The registry's lists are filled in the scene; here it holds none.
        AssetManager assets = new GameObject("Assets").AddComponent<AssetManager>();
        foreach (string listName in new[] { "gameObjects", "materials", "stars", "obstacles" })
        {
            FieldInfo field = typeof(AssetManager).GetField(listName, BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(assets, Activator.CreateInstance(field.FieldType));
        }

        // The scene has no transparent shape material, so cut pieces are not faded (the debug
        // panel's switch).
        GameController game = new GameObject("Game").AddComponent<GameController>();
        game.reduceAlphaForRemovingPiece = false;

        LevelShapeData shapeData = new LevelShapeData();
        shapeData.position = position;
        foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
        {
            shapeData.boundaryShape.points.Add(new LevelShapePointData(corner));
        }

        GameObject container = new GameObject("Shape #0");
        return container.AddComponent<BoundaryShape>().Init(game, shapeData, 1, null);
    }
}
