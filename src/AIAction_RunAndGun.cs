public class AIAction_RunAndGun : AIAction
{
}
