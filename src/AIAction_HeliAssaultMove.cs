public class AIAction_HeliAssaultMove : AIAction
{
}
