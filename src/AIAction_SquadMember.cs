public class AIAction_SquadMember : AIAction
{
}
