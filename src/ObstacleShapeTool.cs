/*
 * Builds a closed bar mesh and its 2D outline in one pass. The front quad b, c, d, g is copied
 * height lower as m, n, p, q, then shrunk by radiusWidth and lowered by radiusHeight as r, s, t, u
 * to bevel the far edge. Quads join each ring to the next, and r, s, t, u close the back. The
 * returned outline is the front quad as four Iron points indexed 0 to 3.
 */
using UnityEngine;
using Ixtefen;
using iSlash;

internal static class ObstacleShapeTool {

    public static void Make(float length, float width, float height, float radiusWidth, float radiusHeight, float leftAngle, float rightAngle, Vector3 pivot, out Mesh mesh, out ShapePoint[] shapePoints) {

        MeshBuilder builder = new MeshBuilder();

		// Convert from acute angle to full angle [0 - 360]
		// Acute {[-90, 90]:Boomerang} to Full {[0-360]:Boomerang}

       	if(leftAngle < 0f)
        	leftAngle = 180f + leftAngle;

        // Like the left angle, a negative right angle is folded by adding 180, e.g. -60 becomes
        // 120.
        if(rightAngle < 0f)
        	rightAngle = 180f + rightAngle;

        // Setup sizes
		float leftAngleRad = leftAngle * Mathf.Deg2Rad;
        float rightAngleRad = rightAngle * Mathf.Deg2Rad; 

        Vector3 a = new Vector3(-length * pivot.x, width * pivot.x, (height + radiusHeight) * pivot.z);
        Vector3 b = new Vector3(a.x, a.y, a.z);
        Vector3 c = new Vector3(a.x + length, a.y, a.z);
        // The lower corners shift along x by cot(angle) times width: at 90 degrees there is almost
        // no shift, and rightAngle 45 with width 1 puts d one unit left of c.
        Vector3 d = new Vector3(a.x + length - 1f / Mathf.Tan(rightAngleRad) * width, a.y - width, a.z);
        Vector3 g = new Vector3(a.x - 1f / Mathf.Tan(leftAngleRad) * width, a.y - width, a.z);

        Vector3 m = new Vector3(b.x, b.y, b.z - height);
        Vector3 n = new Vector3(c.x, c.y, c.z - height);
        Vector3 p = new Vector3(d.x, d.y, d.z - height);
        Vector3 q = new Vector3(g.x, g.y, g.z - height);

		// The bevel insets use half of each corner's angle, so the back corners move along the
		// bisectors; for a 90 degree corner the half angle is 45, cot is 1, and r sits radiusWidth
		// in from m on both x and y.
		float leftA = (180f - leftAngle) * 0.5f * Mathf.Deg2Rad;
        float rightA = rightAngleRad * 0.5f;
		float leftB = (180f - rightAngle) * 0.5f * Mathf.Deg2Rad;
        float rightB = leftAngleRad * 0.5f;

        Vector3 r = new Vector3(m.x + 1f / Mathf.Tan(leftA) * radiusWidth, m.y - radiusWidth, m.z - radiusHeight);
        Vector3 s = new Vector3(n.x - 1f / Mathf.Tan(rightA) * radiusWidth, n.y - radiusWidth, n.z - radiusHeight);
        Vector3 t = new Vector3(p.x - 1f / Mathf.Tan(leftB) * radiusWidth, p.y + radiusWidth, p.z - radiusHeight);
        Vector3 u = new Vector3(q.x + 1f / Mathf.Tan(rightB) * radiusWidth, q.y + radiusWidth, q.z - radiusHeight);

        // Build FRONT
        MeshTools.BuildQuad(builder, g, d, c, b);

        // Build TOP
        MeshTools.BuildQuad(builder, b, c, n, m);
        MeshTools.BuildQuad(builder, m, n, s, r);

        // Build RIGHT
        MeshTools.BuildQuad(builder, c, d, p, n);
        MeshTools.BuildQuad(builder, n, p, t, s);

        // Build BOTTOM
        MeshTools.BuildQuad(builder, d, g, q, p);
        MeshTools.BuildQuad(builder, p, q, u, t);

        // Build LEFT
        MeshTools.BuildQuad(builder, g, b, m, q);
        MeshTools.BuildQuad(builder, q, m, r, u);

        // Build BACK
        MeshTools.BuildQuad(builder, r, s, t, u);

        // Create shapePoints
        shapePoints = new ShapePoint[] {
            new ShapePoint(b.x, b.y, ShapePointType.Iron, 0, 0),
            new ShapePoint(c.x, c.y, ShapePointType.Iron, 1, 0),
            new ShapePoint(d.x, d.y, ShapePointType.Iron, 2, 0),
            new ShapePoint(g.x, g.y, ShapePointType.Iron, 3, 0)
        };

        mesh = builder.CreateMesh();
    }
}
