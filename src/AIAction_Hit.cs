public class AIAction_Hit : AIAction
{
}
