using UnityEngine;

public static class Extensions
{
    //Time as shown on the race HUD (mm:ss:ff).
    public static string TimeFormat(float seconds)
    {
        string timeCounter;
        IRDSStatistics.Instance.timeFormat(seconds, out timeCounter);
        return timeCounter;
    }

    public static Vector3 RotateAroundPoint(Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return IRDSWheel.RotatePointAroundPivot(point, pivot, rotation.eulerAngles);
    }

    //World bounds of the renderers of the transforms and their children (their positions when they have no renderer).
    public static Bounds GetTransformsRenderersBound(Transform[] transforms)
    {
        Bounds bounds = new Bounds(transforms[0].position, Vector3.zero);
        bool found = false;
        foreach (Transform t in transforms)
        {
            foreach (Renderer render in t.GetComponentsInChildren<Renderer>())
            {
                if (found)
                    bounds.Encapsulate(render.bounds);
                else
                    bounds = render.bounds;
                found = true;
            }
        }
        if (!found)
        {
            foreach (Transform t in transforms)
                bounds.Encapsulate(new Bounds(t.position, Vector3.zero));
        }
        return bounds;
    }
}
