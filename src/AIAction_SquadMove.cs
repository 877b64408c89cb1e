public class AIAction_SquadMove : AIAction_SquadMember
{
}
