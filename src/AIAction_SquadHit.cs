public class AIAction_SquadHit : AIAction_SquadMember
{
}
