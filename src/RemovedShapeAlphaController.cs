/*
 * Fades a removed shape's renderer materials to 48% opacity over 1.5 seconds. Before the first
 * fade the materials are replaced by instances of a transparent base material picked by the
 * current material quality, each keeping its original's color and texture; a flag keeps that swap
 * from running twice. Init must set the shape first, since every step reads it through _shape.
 */
using UnityEngine;
using Holoville.HOTween;

public class RemovedShapeAlphaController : MonoBehaviour
{
	private DynamicShape _shape;
	private bool usesTransparentMaterials = false;

	public void Init (GameController controller, DynamicShape shape)
	{
		_shape = shape;
		
		ChangeAlpha (0.48f, 1.5f, 0f);
	}

	private void ChangeAlpha (float alpha, float time = 0f, float delay = 0f)
	{
		ChangeMaterialsToTransparent ();

		// Read after the swap, so the tweens act on the transparent copies.
		Material[] materials = _shape.shape.GetComponent<Renderer>().materials;

		foreach (Material material in materials)
		{
			Color color = material.color;
			color.a = alpha;

			// Only alpha differs in the target color, so HOTween fades opacity while RGB stays
			// put.
			HOTween.To (material, time, new TweenParms ().Delay (delay).Prop ("color", color));
		}
	}

	private void ChangeMaterialsToTransparent ()
	{
		if (usesTransparentMaterials)
			return;

		AssetManager assetManager = AssetManager.Instance;

		Renderer shapeRenderer = _shape.shape.GetComponent<Renderer>();
		Material[] originalMaterials = shapeRenderer.materials;

		string textureSubFixForQuailtySettings = GetTextureSubFixForQuailtySettings ();
		Material transparentBaseMaterial = assetManager.GetMaterial (BoundaryShape.defaultShapeMaterialName + "-Transparent" + textureSubFixForQuailtySettings);

		int numMaterials = originalMaterials.Length;
		Material[] newMaterials = new Material[numMaterials];
		// Each of the first three slots, where present, gets its own instance of the transparent
		// base so color and texture can be set per slot; a renderer with two materials yields two
		// copies.
		if (numMaterials > 0)
		{
			newMaterials[0] = Instantiate (transparentBaseMaterial);
			newMaterials[0].color = originalMaterials[0].color;
			newMaterials[0].mainTexture = originalMaterials[0].mainTexture;
		}
		if (numMaterials > 1)
		{
			newMaterials[1] = Instantiate (transparentBaseMaterial);
			newMaterials[1].color = originalMaterials[1].color;
			newMaterials[1].mainTexture = originalMaterials[1].mainTexture;
		}
		if (numMaterials > 2)
		{
			newMaterials[2] = Instantiate (transparentBaseMaterial);
			newMaterials[2].color = originalMaterials[2].color;
			newMaterials[2].mainTexture = originalMaterials[2].mainTexture;
		}

		shapeRenderer.materials = newMaterials;
		usesTransparentMaterials = true;
	}

	public static string GetTextureSubFixForQuailtySettings ()
	{
		// Suffix for the transparent material name: none for High, "-Mid" for Medium, "-Low" for
		// any other level.
		if (QualityManager.qualitySettings.materialQuality == QualityManager.QualityLevel.High)
			return string.Empty;
		else if (QualityManager.qualitySettings.materialQuality == QualityManager.QualityLevel.Medium)
			return "-Mid";
		else
			return "-Low";
	}
}
