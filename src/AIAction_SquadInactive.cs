public class AIAction_SquadInactive : AIAction_SquadMember
{
}
