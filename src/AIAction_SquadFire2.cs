public class AIAction_SquadFire2 : AIAction_SquadFire
{
}
