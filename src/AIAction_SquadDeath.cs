public class AIAction_SquadDeath : AIAction_SquadMember
{
}
