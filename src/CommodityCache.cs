/// <summary>
/// Scene-placed manager whose presence turns on the commodity-dependent look of 3D shop models
/// (UIIslandPvPStars); it holds no state of its own.
/// </summary>
public class CommodityCache : MonoSingleton<CommodityCache>
{
}
