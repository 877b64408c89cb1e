public class AIAction_SquadFire3 : AIAction_SquadFire
{
}
