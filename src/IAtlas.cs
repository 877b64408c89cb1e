/// <summary>
/// An element that draws from an atlas and can drop its atlas meshes and materials, so the atlas
/// textures can be unloaded (see MenuController.ReleaseAtlases); it draws them again when
/// invalidated.
/// </summary>
public interface IAtlas
{
	void ReleaseAtlasReferences();
}
