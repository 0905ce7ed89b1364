using UnityEngine;

/// <summary>
/// Component that switches a mesh renderer through a set of textures, and swaps back to the first texture when it has gone through the array.
/// </summary>
public class TextureAnimation : MonoBehaviour
{

    public Texture[] textures;                      // Collection of textures that should alternate

    public Renderer rend;                           // The mesh renderer for the object or text mesh

    public float changeInterval = 0.33F;            // Time in seconds before texture is swapped


    private int currIndex = 0;                      // Internal index for the texture array



    void OnEnable()
    {
        currIndex = 0;
        // currIndex is reset, then the first tick advances it to 1, so texture 0 shows only until
        // that first tick.
        InvokeRepeating("ChangeTexture", 0f, changeInterval);
    }

    void OnDisable()
    {
        CancelInvoke("ChangeTexture");
    }

    void ChangeTexture()
    {
        // While the renderer is off screen the index does not advance, so the cycle pauses.
        if (rend.isVisible)
        {
            currIndex = (currIndex + 1) % textures.Length;          // Increment index, and go back to start of array if size is exceeded
            // Renderer.material gives this renderer its own material instance.
            rend.material.mainTexture = textures[currIndex];        // Set new texture
        }
    }

}
