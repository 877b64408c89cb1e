public class AIAction_FlyCharacterMove : AIAction
{
}
