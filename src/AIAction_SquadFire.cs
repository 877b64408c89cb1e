public class AIAction_SquadFire : AIAction_SquadMember
{
}
