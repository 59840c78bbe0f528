// Stand-in for the Vectrosity line plug-in (Vectrosity.VectorLine, LineType and the line manager
// reached through VectorLine.lineManager). Plain: a line keeps its points, colour, width, material and
// layer on a game object holding a mesh renderer, as the plug-in's line object does; drawing does
// nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous
    }

    public class VectorLine
    {
        // The manager that keeps the lines drawn by Draw3DAuto.
        public static LineManager lineManager
        {
            get { return _lineManager; }
        }
        static readonly LineManager _lineManager = new LineManager();

        // The caller's array is kept, not copied: changing its points and drawing again redraws them.
        Vector3[] _points3;
        Color _color = Color.white;
        float _lineWidth;
        LineType _lineType;
        Material _material;
        GameObject _vectorObject;

        public float textureScale;

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
            : this(name, points, Color.white, material, width, lineType)
        {
        }

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType)
        {
            _points3 = points;
            _color = color;
            _lineWidth = width;
            _lineType = lineType;
            _material = material;

            _vectorObject = new GameObject(name);
            MeshRenderer meshRenderer = _vectorObject.AddComponent<MeshRenderer>();
            if (material != null)
                meshRenderer.material = material;
        }

        // The object the line is drawn on.
        public GameObject vectorObject
        {
            get { return _vectorObject; }
        }

        // The material the line was made with (its renderer draws with it).
        public Material material
        {
            get { return _material; }
        }

        public int layer
        {
            get { return _vectorObject.layer; }
            set { _vectorObject.layer = value; }
        }

        // Puts the points on a circle of the given radius around origin in the x-y plane; the last
        // point closes the circle onto the first.
        public void MakeCircle(Vector3 origin, float radius)
        {
            int segments = _points3.Length - 1;
            for (int i = 0; i <= segments; i++)
            {
                float angle = segments > 0 ? i * 2f * Mathf.PI / segments : 0f;
                _points3[i] = origin + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
            }
        }

        public void Draw3D()
        {
        }

        // Draws the line now and every frame from now on, until the line manager removes it.
        public void Draw3DAuto()
        {
            _lineManager.AddLine(this);
            Draw3D();
        }
    }

    public class LineManager
    {
        readonly List<VectorLine> _lines = new List<VectorLine>();

        internal void AddLine(VectorLine line)
        {
            if (!_lines.Contains(line))
                _lines.Add(line);
        }

        // Stops drawing the line and destroys its object.
        public void RemoveLine(VectorLine line)
        {
            _lines.Remove(line);
            if (line.vectorObject != null)
                Object.Destroy(line.vectorObject);
        }
    }
}
