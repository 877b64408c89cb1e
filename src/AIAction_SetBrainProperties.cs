public class AIAction_SetBrainProperties : AIAction
{
}
