/// <summary>
/// The gun squad game's input manager, created with the other game managers by
/// ProjectGlobals.CreateManagers. The squad's actions read touches and the pointer themselves
/// (AIBrain.Press, AIBrain.PressPosition, Input), so it holds no state of its own.
/// </summary>
public class GunSquadInputController : MonoSingletonAuto<GunSquadInputController>
{
}
