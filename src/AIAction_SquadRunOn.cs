public class AIAction_SquadRunOn : AIAction_SquadMember
{
}
