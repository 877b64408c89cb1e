public class AIAction_Fire2 : AIAction
{
}
