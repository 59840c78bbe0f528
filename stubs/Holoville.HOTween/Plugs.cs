// Stand-in for the HOTween tween library: the eases and the reflection that reads and writes the
// tweened member (float, int, Vector2, Vector3, Color or Quaternion field or property).
using System;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween.Core
{
    /// <summary>
    /// Computes eased progress and reads, writes and blends a target's tweened member by
    /// reflection, walking its dotted path again on each access, so that a Tweener can set every
    /// member from its start and end values at the eased fraction of its loop.
    /// </summary>
    internal static class Ease
    {
        const float HalfPi = (float)(Math.PI / 2);

        /// <summary>Eased progress for linear progress `t` (0..1); Back eases pass the ends by `s`.</summary>
        public static float Evaluate(EaseType type, float t, float s)
        {
            switch (type)
            {
                case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * HalfPi);
                case EaseType.EaseOutSine: return (float)Math.Sin(t * HalfPi);
                case EaseType.EaseInOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return -t * (t - 2f);
                case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case EaseType.EaseInBack: return t * t * ((s + 1f) * t - s);
                case EaseType.EaseOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                // Ease types with no case above, bounce and elastic ones among them, move linearly
                // in this stub, unlike HOTween, which gives each of them its own curve.
                default: return t;
            }
        }
    }

    /// <summary>One tweened member of a target. The path ("a.b.c") is walked again on every read and write.</summary>
    internal class PropTween
    {
        public readonly string name;
        readonly object target;
        readonly string[] path;
        public readonly object given;
        public object start, end;

        PropTween(object target, string name, object given)
        {
            this.target = target;
            this.name = name;
            path = name.Split('.');
            this.given = given;
        }

        /// <summary>Null (with a warning) when the member is missing or of a type that cannot be tweened.</summary>
        public static PropTween Create(object target, string name, object value)
        {
            Type t = target.GetType();
            MemberInfo m = null;
            foreach (string part in name.Split('.'))
            {
                m = Find(t, part);
                if (m == null) break;
                t = MemberType(m);
            }
            if (m == null || !(t == typeof(float) || t == typeof(int) || t == typeof(Vector2) || t == typeof(Vector3)
                || t == typeof(Color) || t == typeof(Quaternion)))
            {
                Debug.LogWarning("HOTween: " + target.GetType().Name + " has no tweenable member \"" + name + "\"");
                return null;
            }
            if (value != null && value.GetType() != t && value is IConvertible) value = Convert.ChangeType(value, t);
            return new PropTween(target, name, value);
        }

        public object Get()
        {
            object o = target;
            foreach (string part in path) o = GetMember(o, part);
            return o;
        }

        public void Set(object value) { SetAt(target, 0, value); }

        // Value types on the way (a struct holding the member) are written back up the path.
        void SetAt(object owner, int index, object value)
        {
            if (index == path.Length - 1) { SetMember(owner, path[index], value); return; }
            object inner = GetMember(owner, path[index]);
            SetAt(inner, index + 1, value);
            if (inner != null && inner.GetType().IsValueType) SetMember(owner, path[index], inner);
        }

        public static object Interpolate(object a, object b, float k)
        {
            if (a is float) return (float)a + ((float)b - (float)a) * k;
            if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)k);
            if (a is Vector2) { Vector2 u = (Vector2)a, v = (Vector2)b; return new Vector2(u.x + (v.x - u.x) * k, u.y + (v.y - u.y) * k); }
            if (a is Vector3)
            {
                Vector3 u = (Vector3)a, v = (Vector3)b;
                return new Vector3(u.x + (v.x - u.x) * k, u.y + (v.y - u.y) * k, u.z + (v.z - u.z) * k);
            }
            if (a is Color)
            {
                Color u = (Color)a, v = (Color)b;
                return new Color(u.r + (v.r - u.r) * k, u.g + (v.g - u.g) * k, u.b + (v.b - u.b) * k, u.a + (v.a - u.a) * k);
            }
            return Slerp((Quaternion)a, (Quaternion)b, k);
        }

        // Shortest-way spherical interpolation; k beyond 0..1 carries on past the ends.
        static Quaternion Slerp(Quaternion a, Quaternion b, float k)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            double wa, wb;
            if (dot > 0.9995) { wa = 1 - k; wb = k; }
            else
            {
                double angle = Math.Acos(dot), sin = Math.Sin(angle);
                wa = Math.Sin((1 - k) * angle) / sin;
                wb = Math.Sin(k * angle) / sin;
            }
            var q = new Quaternion((float)(a.x * wa + b.x * wb), (float)(a.y * wa + b.y * wb), (float)(a.z * wa + b.z * wb), (float)(a.w * wa + b.w * wb));
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static MemberInfo Find(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
                if (p != null) return p;
                FieldInfo f = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static Type MemberType(MemberInfo m)
        {
            var p = m as PropertyInfo;
            return p != null ? p.PropertyType : ((FieldInfo)m).FieldType;
        }

        static object GetMember(object o, string name)
        {
            MemberInfo m = Find(o.GetType(), name);
            var p = m as PropertyInfo;
            return p != null ? p.GetValue(o, null) : ((FieldInfo)m).GetValue(o);
        }

        static void SetMember(object o, string name, object value)
        {
            MemberInfo m = Find(o.GetType(), name);
            var p = m as PropertyInfo;
            if (p != null) p.SetValue(o, value, null);
            else ((FieldInfo)m).SetValue(o, value);
        }
    }
}
