/*
 * Pools the slash ray effects and the warning dashlines. Init creates four inactive rays of the
 * default type and two inactive dashlines under rootFxContainer, and it must run before either
 * Show method because it creates the lists. Rays stay in their list, and an inactive ray of the
 * requested type is reactivated, or a new one is made and added. A dashline that is handed out is
 * taken off its list and moved under the shape's fxContainer. It comes back to the list and
 * rootFxContainer only through OnDashlineAnimDidFinish.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using iSlash;

public class SlashLineController : MonoBehaviour {

    List<SlashRay> rays;
    List<SlashDashline> dashlines;

    [Header("Linked Objects")]
    public Transform rootFxContainer;

    [Header("Prefabs")]
    public GameObject normalSlashPrefab;
    public GameObject powerSlashPrefab;

    [Header("Materials")]
    public Material dashlineMaterial;

    const int rayGenerateCount = 4;
    private const int dashlineGenerateCount = 2;

    public void Init(SlashType defaultSlashType)
    {
        rays = new List<SlashRay>(rayGenerateCount);
        for(int i = 0; i < rayGenerateCount; i++)
        {
            SlashRay ray = CreateSlashRay(defaultSlashType);
            ray.gameObject.SetActive(false);
            rays.Add(ray);
        }

        dashlines = new List<SlashDashline>(dashlineGenerateCount);
        for(int i = 0; i < dashlineGenerateCount; i++)
        {
            SlashDashline dashline = CreateDashline();
            GameObject dashlineObj = dashline.gameObject;
            dashlineObj.transform.parent = rootFxContainer;
            dashlineObj.SetActive(false);
            dashlines.Add(dashline);
        }
    }

	public void ShowSlashRay(SlashType type, Vector2 point1, Vector2 point2, float z)
    {
        SlashRay ray = GetSlashRay(type);
        ray.z = z;
        ray.Init(point1, point2);
    }

    SlashRay GetSlashRay(SlashType type)
    {
        foreach(SlashRay ray in rays)
        {
            GameObject rayObj = ray.gameObject;

            // The type must match, so a PowerSlash request with only NormalSlash rays free creates
            // a new ray.
            if(!rayObj.activeSelf && ray.type == type)
            {
                rayObj.SetActive(true);
                return ray;
            }
        }

        SlashRay newSlashRay = CreateSlashRay(type);
        // The new ray joins the pool and can be picked again once it is inactive.
        rays.Add(newSlashRay);

        return newSlashRay;
    }

    SlashRay CreateSlashRay(SlashType type)
    {
		GameObject slashRayPrefab = null;
		// Only these two types map to a prefab.
		if (type == SlashType.NormalSlash) 
		{
			slashRayPrefab = normalSlashPrefab;
		} 
		else if (type == SlashType.PowerSlash)
		{
			slashRayPrefab = powerSlashPrefab;
		}

        GameObject slashRayObj = Instantiate(slashRayPrefab);
        slashRayObj.name = "Slash Fx - " + type;

        slashRayObj.transform.parent = rootFxContainer;

        SlashRay slashRay = slashRayObj.GetComponent<SlashRay>();

        return slashRay;
    }

    public void ShowWarningLine(BoundaryShape boundaryShape, Vector2 point1, Vector2 point2)
    {
        SlashDashline dashline = GetSlashDashline();

        Transform dashlineTransform     = dashline.gameObject.transform;
        // Placed at the container's local origin; it goes back under rootFxContainer when its
        // blink ends.
        dashlineTransform.parent            = boundaryShape.fxContainer;
        dashlineTransform.localPosition     = Vector3.zero;

        // After SetZ's offset, the line sits at -0.16.
        dashline.SetZ(-0.01f);
        dashline.Warning(point1, point2);
    }

    SlashDashline GetSlashDashline()
    {
        foreach(SlashDashline dashline in dashlines)
        {
            GameObject dashlineObj = dashline.gameObject;

            if(!dashlineObj.activeSelf)
            {
                dashlineObj.SetActive(true);

                // Returning right after the removal ends the foreach before the modified list is
                // enumerated again.
                dashlines.Remove(dashline);

                return dashline;
            }
        }

        // A new dashline is not put on the list here; it joins the pool only when its animation
        // finishes, so the pool grows with overlapping warnings.
        SlashDashline newDashline = CreateDashline();

        return newDashline;
    }

    SlashDashline CreateDashline()
    {
        SlashDashline dashline  = new SlashDashline(this, dashlineMaterial);
        GameObject dashlineObj  = dashline.gameObject;
        dashlineObj.name        = "Slash Dashline";

        return dashline;
    }

    public void OnDashlineAnimDidFinish(SlashDashline dashline)
    {
        // By now the dashline is inactive, so putting it back on the list makes it available to
        // GetSlashDashline.
        dashline.gameObject.transform.parent = rootFxContainer;
        dashlines.Add(dashline);
    }
}
