/// <summary>
/// Plot with no content; binds to the grid without a prefab.
/// </summary>
public sealed class UIPlotUndefined : UIPlotBase
{
    public UIPlotUndefined()
    {
    }

    public override void Bind(ArchGrid grid)
    {
        base.Bind(grid, null);
    }
}
