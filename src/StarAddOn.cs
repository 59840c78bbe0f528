/*
 * Behaviour bound to a star: Init registers it with the star, Detach unregisters and destroys it,
 * and star detachment disables it.
 */
using UnityEngine;

public class StarAddOn : MonoBehaviour
{
	protected Star star;

	public void Init(Star aStar)
	{
		star = aStar;
		star.AddAddOn (this);
	}

	public virtual void Detach ()
	{
		star.RemoveAddOn (this);
		Destroy (this);
	}

	public virtual void OnStarDetached()
	{
		enabled = false;	
	}
}
