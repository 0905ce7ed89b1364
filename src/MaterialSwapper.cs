/*
 * Switches the scene's renderers between three rendering setups. Each mode sets one shader on
 * their materials and adds, enables or destroys the snapping components. One mode puts
 * PixelSnapper on mesh renderers and SpriteSnapper on sprite renderers, one removes all snapping,
 * and one gives sprite renderers PixelPerfectSprite. Objects on layers 19, 25 and 26 are skipped
 * by every mode, and each mode logs its counts.
 */
using UnityEngine;

public class MaterialSwapper : MonoBehaviour
{
	// Swap materials on Meshes and Sprites. Add OnWillRenderObject pixel-snap based on options.
	//----------------------------------------------------------------------------------------------------------------------
	public void SetShaderWithPixelSnapper(Shader shader)
	{
		int         numShadersSwapped   = 0;
		int         numSnappersAdded    = 0;

		Material[]      mats;

		MeshRenderer[]  meshRenderers   = FindObjectsOfType<MeshRenderer>();
		int             numMeshRenderers = meshRenderers.Length;
		Debug.Log("Found " + numMeshRenderers + " meshrenderers");

		for (int i = 0; i < numMeshRenderers; i++)
		{
			MeshRenderer    mr = meshRenderers[i];
			GameObject      go = mr.gameObject;

			if ((go.layer == 19) || 
				(go.layer == 25) || 
				(go.layer == 26))
			{
				continue;
			}

			// Renderer.materials returns this renderer's own material instances, so the shader
			// change does not alter shared material assets.
			mats    = mr.materials;
			int     numMats = mats.Length;

			for (int j = 0; j < numMats; j++)
			{
				// Every material is counted here, even one that already used the shader, unlike
				// the other two modes.
				mats[j].shader  = shader;
				numShadersSwapped++;
			}

			// An existing snapper is re-enabled rather than duplicated.
			PixelSnapper	snapper	= go.GetComponent<PixelSnapper>();
			if (snapper == null)
			{
				go.AddComponent<PixelSnapper>();
				numSnappersAdded++;
			}
			else
			{
				snapper.enabled	= true;
			}

			PixelPerfectSprite    pps = go.GetComponent<PixelPerfectSprite>();
			if (pps != null)
			{
				// Destroy takes effect at the end of the frame, so the PixelPerfectSprite is gone
				// only after this call returns.
				Destroy(pps);
			}
		}

		// SpriteRenderer
		SpriteRenderer[]    spriteRenderers     = FindObjectsOfType<SpriteRenderer>();
		int                 numSpriteRenderers  = spriteRenderers.Length;
		Debug.Log("Found " + numSpriteRenderers + " spriteRenderers");

		for (int i = 0; i < numSpriteRenderers; i++)
		{
			SpriteRenderer    sr = spriteRenderers[i];
			GameObject          go = sr.gameObject;

			// Disabled sprite renderers and those without a sprite are skipped; SpriteSnapper
			// reads the sprite on every render.
			if ((go.layer == 19) || 
				(go.layer == 25) || 
				(go.layer == 26) || 
				!sr.enabled || 
				(sr.sprite == null))
			{
				continue;
			}

			mats    = sr.materials;
			int     numMats = mats.Length;

			for (int j = 0; j < numMats; j++)
			{
				mats[j].shader  = shader;
				numShadersSwapped++;
			}

			SpriteSnapper   snapper	= go.GetComponent<SpriteSnapper>();
			if (snapper == null)
			{
				go.AddComponent<SpriteSnapper>();
				numSnappersAdded++;
			}
			else
			{
				snapper.enabled	= true;
			}

			PixelPerfectSprite    pps = go.GetComponent<PixelPerfectSprite>();
			if (pps != null)
			{
				Destroy(pps);
			}
		}

		Debug.Log("Replaced " + numShadersSwapped + " shaders; added " + numSnappersAdded + " snappers");
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void SetShaderWithoutPixelSnapper(Shader shader)
	{
		int         numRenderers    = 0;
		// Covers every Renderer type, not just meshes and sprites.
		Renderer[]  renderers       = FindObjectsOfType<Renderer>();
		numRenderers                = renderers.Length;
		Debug.Log("Found " + numRenderers + " renderers");

		int     numShadersReplaced          = 0;
		int     numSnappersDisabled         = 0;

		for (int i = 0; i < numRenderers; i++)
		{
			Renderer r = renderers[i];

			GameObject  go  = r.gameObject;
			if ((go.layer == 19) || 
				(go.layer == 25) || 
				(go.layer == 26))
			{
				continue;
			}

			Material[]  mats    = r.materials;
			int         numMats = mats.Length;

			for (int j = 0; j < numMats; j++)
			{
				// Only materials whose shader differs are changed and counted.
				if (mats[j].shader != shader)
				{
					mats[j].shader = shader;
					numShadersReplaced++;
				}
			}

			PixelSnapper  snapper = go.GetComponent<PixelSnapper>();
			if (snapper != null)
			{
				Destroy(snapper);
				numSnappersDisabled++;
			}

			SpriteSnapper  spRenderer = go.GetComponent<SpriteSnapper>();
			if (spRenderer != null)
			{
				Destroy(spRenderer);
				numSnappersDisabled++;
			}

			// PixelPerfectSprite removals count toward the same total as the two snapper types.
			PixelPerfectSprite  pps = go.GetComponent<PixelPerfectSprite>();
			if (pps != null)
			{
				Destroy(pps);
				numSnappersDisabled++;
			}
		}

		Debug.Log("Replaced " + numShadersReplaced + " shaders; disabled " + numSnappersDisabled + " snappers/pixelPerfectSprites");
	}

	//----------------------------------------------------------------------------------------------------------------------
	public void SetPixelPerfect(Shader shader)
	{
		int         numRenderers    = 0;

		// Only sprite renderers are changed; mesh renderers keep whatever setup they already had.
		SpriteRenderer[]    renderers       = FindObjectsOfType<SpriteRenderer>();
		numRenderers                = renderers.Length;
		Debug.Log("Found " + numRenderers + " renderers");

		int     numShadersReplaced          = 0;
		int     numSnappersAdded         = 0;

		for (int i = 0; i < numRenderers; i++)
		{
			SpriteRenderer r = renderers[i];

			GameObject  go  = r.gameObject;
			if ((go.layer == 19) || 
				(go.layer == 25) || 
				(go.layer == 26) || 
				!r.enabled || 
				(r.sprite == null))
			{
				continue;
			}

			Material[]  mats    = r.materials;
			int         numMats = mats.Length;

			for (int j = 0; j < numMats; j++)
			{
				if (mats[j].shader != shader)
				{
					mats[j].shader = shader;
					numShadersReplaced++;
				}
			}

			// Both snapper types are destroyed, leaving PixelPerfectSprite as the only one of the
			// three on the object.
			PixelSnapper  snapper = go.GetComponent<PixelSnapper>();
			if (snapper != null)
			{
				Destroy(snapper);
			}

			SpriteSnapper  spRenderer = go.GetComponent<SpriteSnapper>();
			if (spRenderer != null)
			{
				Destroy(spRenderer);
			}

			PixelPerfectSprite  pps = go.GetComponent<PixelPerfectSprite>();
			if (pps == null)
			{
				go.AddComponent<PixelPerfectSprite>();
				numSnappersAdded++;
			}
			else
			{
				pps.enabled	= true;
			}
		}

		Debug.Log("Replaced " + numShadersReplaced + " shaders; added " + numSnappersAdded + " pixelPerfectSprites");
	}
}
