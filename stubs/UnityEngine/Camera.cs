// Stand-in for the Unity engine's Camera. Nothing is rendered; the camera keeps its projection values
// and converts points between screen and world space for real, over the whole Screen (Screen.width x
// Screen.height pixels), for an orthographic camera (orthographicSize) and a perspective one
// (fieldOfView), placed and turned by its transform. Camera.main is the first enabled camera tagged
// "MainCamera", or the first enabled camera when none is tagged.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        static List<Camera> Enabled()
        {
            s_Cameras.RemoveAll(c => c == null);
            return s_Cameras.FindAll(c => c.isActiveAndEnabled);
        }

        public static Camera main
        {
            get
            {
                List<Camera> cams = Enabled();
                foreach (Camera c in cams)
                    if (c.CompareTag("MainCamera")) return c;
                return cams.Count > 0 ? cams[0] : null;
            }
        }

        public static Camera[] allCameras
        {
            get { return Enabled().ToArray(); }
        }

        float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        // Half the view's height in world units at a distance in front of the camera.
        float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * halfW, (position.y / Screen.height * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        // The result's z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            return new Vector3((local.x / halfW + 1f) * 0.5f * Screen.width, (local.y / halfH + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
