public class AIAction_RouteFollow : AIAction
{
}
