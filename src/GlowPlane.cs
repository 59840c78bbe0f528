/*
 * Tints this object's renderer through the material's "_TintColor" property. Awake caches the
 * material and seeds the working color from glowColor, so it must run before any setter. SetColor
 * replaces the whole color, SetAlpha changes only its alpha, and SetGlow maps a ratio onto an
 * alpha between minGlow and maxGlow. The gizmo methods draw a flat editor preview.
 */
using UnityEngine;

public class GlowPlane : MonoBehaviour {
    public float maxGlow = 1f;
    public Color glowColor = Color.white;
    public float minGlow;

    private Material mat;
    private Color color;

    private void Awake()
    {
        // Renderer.material returns a per-object material instance, so tinting here leaves other
        // objects that share the asset unchanged.
        mat = GetComponent<Renderer>().material;
        color = glowColor;
        mat.SetColor("_TintColor", glowColor);
    }

    public void SetColor(Color c)
    {
        color = c;
        mat.SetColor("_TintColor", color);
    }

    public void SetAlpha(float alpha)
    {
        color.a = alpha;
        mat.SetColor("_TintColor", color);
    }

    public void SetGlow(float ratio)
    {
        // The ratio is not clamped. With minGlow 0.2 and maxGlow 1, a ratio of 0.5 gives alpha
        // 0.6, and a ratio of 2 gives 1.8.
        SetAlpha(minGlow + (maxGlow - minGlow) * ratio);
    }

    void OnDrawGizmos()
    {
        Color c = glowColor;
        c.a = (maxGlow * 0.1f);
        Gizmos.color = c;

        Gizmos.matrix = this.transform.localToWorldMatrix;
        // Scaling by (1,0,1) gives a unit square with no height in local space, drawn at the
        // object's transform.
        Vector3 halfSize = Vector3.Scale(Vector3.one, new Vector3(1f, 0f, 1f));
        Gizmos.DrawCube(Vector3.zero, halfSize);
        Gizmos.matrix = Matrix4x4.identity;
    }

    void OnDrawGizmosSelected()
    {
        Color c = glowColor;
        // A selected object gets a stronger preview, at alpha maxGlow*0.25 rather than 0.1.
        c.a = (maxGlow * 0.25f);
        Gizmos.color = c;

        Gizmos.matrix = this.transform.localToWorldMatrix;
        Vector3 halfSize = Vector3.Scale(Vector3.one, new Vector3(1f, 0f, 1f));
        Gizmos.DrawCube(Vector3.zero, halfSize);
        Gizmos.matrix = Matrix4x4.identity;
    }

}
