/// <summary>
/// Makes the factory for the asset part of a game asset key, the text after the ':'.
/// </summary>
public interface IGameAssetFactoryCreator
{
    IGameAssetFactory Create(string data);
}
