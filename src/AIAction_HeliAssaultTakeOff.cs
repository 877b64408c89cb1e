public class AIAction_HeliAssaultTakeOff : AIAction
{
}
