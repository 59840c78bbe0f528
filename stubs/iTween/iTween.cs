// Stand-in for the iTween animation plug-in (the global iTween class). Working where the game's
// geometry rests on it: PointOnPath and PathLength compute a Catmull-Rom spline through the path
// points, the ends extended by mirroring their neighbours. The camera fades are plain: no screen is
// drawn, so they keep the last fade asked for and do nothing else.
using System.Collections;
using UnityEngine;

public class iTween
{
    // Line segments per path point used to measure a path's length
    private const int lengthSegmentsPerPoint = 20;

    public static Hashtable lastCameraFade;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hashtable = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hashtable[args[i]] = args[i + 1];
        }
        return hashtable;
    }

    public static void CameraFadeTo(Hashtable args)
    {
        lastCameraFade = args;
    }

    public static void CameraFadeFrom(Hashtable args)
    {
        lastCameraFade = args;
    }

    /// <summary>
    /// The point at percent (0..1) along the spline through the path's points.
    /// </summary>
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        Vector3[] points = ControlPoints(path);
        int sections = points.Length - 3;
        int section = Mathf.Clamp((int)System.Math.Floor(percent * sections), 0, sections - 1);
        float t = percent * sections - section;

        Vector3 a = points[section];
        Vector3 b = points[section + 1];
        Vector3 c = points[section + 2];
        Vector3 d = points[section + 3];

        return 0.5f * ((3f * b - a - 3f * c + d) * (t * t * t) +
                       (2f * a - 5f * b + 4f * c - d) * (t * t) +
                       (c - a) * t +
                       2f * b);
    }

    /// <summary>
    /// The length of the spline through the path's points, measured along short straight steps.
    /// </summary>
    public static float PathLength(Vector3[] path)
    {
        int steps = path.Length * lengthSegmentsPerPoint;
        float length = 0f;
        Vector3 last = PointOnPath(path, 0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = PointOnPath(path, (float)i / steps);
            length += Vector3.Distance(last, next);
            last = next;
        }
        return length;
    }

    private static Vector3[] ControlPoints(Vector3[] path)
    {
        Vector3[] points = new Vector3[path.Length + 2];
        System.Array.Copy(path, 0, points, 1, path.Length);
        points[0] = path[0] + (path[0] - path[1]);
        points[points.Length - 1] = path[path.Length - 1] + (path[path.Length - 1] - path[path.Length - 2]);

        // A closed path (last point on the first) runs smoothly through its start.
        if (points[1] == points[points.Length - 2])
        {
            points[0] = points[points.Length - 3];
            points[points.Length - 1] = points[2];
        }
        return points;
    }
}
