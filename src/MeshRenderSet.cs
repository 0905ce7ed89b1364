/*
 * On Start, applies an inspector-chosen sorting layer and order to this object's MeshRenderer, and
 * to the renderer beside its ParticleSystem when each one exists. The settings are applied once,
 * so later changes to the fields have no effect.
 */
using UnityEngine;

public class MeshRenderSet : MonoBehaviour {
	public SpriteRenderLayers renderLayer;
	public int orderInLayer;
	MeshRenderer m_mRender;

	// Use this for initialization
	void Start () {
		m_mRender = gameObject.GetComponent<MeshRenderer>();
		if (m_mRender != null) {
			// FOREGROUND and BACKGROUND map to the project's sorting layer names. Any other enum
			// value falls back to Default.
			switch (renderLayer) {
			case SpriteRenderLayers.FOREGROUND:
				m_mRender.sortingLayerName = "ForeGround";
				break;
			case SpriteRenderLayers.BACKGROUND:
				m_mRender.sortingLayerName = "BackGround";
				break;
			default:
				m_mRender.sortingLayerName = "Default";
				break;
			}
			m_mRender.sortingOrder = orderInLayer;
		}
		if (GetComponent<ParticleSystem> () != null) {
			switch (renderLayer) {
			case SpriteRenderLayers.FOREGROUND:
				// GetComponent on the particle system finds the Renderer on the same GameObject.
				GetComponent<ParticleSystem>().GetComponent<Renderer> ().sortingLayerName = "ForeGround";
				break;
			case SpriteRenderLayers.BACKGROUND:
				GetComponent<ParticleSystem>().GetComponent<Renderer> ().sortingLayerName = "BackGround";
				break;
			default:
				GetComponent<ParticleSystem>().GetComponent<Renderer> ().sortingLayerName = "Default";
				break;
			}
			GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = orderInLayer;
		}
	}
}
