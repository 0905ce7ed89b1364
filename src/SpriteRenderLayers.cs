/// <summary>
/// The sorting layer a mesh is drawn in.
/// </summary>
public enum SpriteRenderLayers
{
    BACKGROUND,
    FOREGROUND
}
