public class AIAction_HeliAssaultAttack : AIAction
{
}
