/// <summary>
/// Moves a brain along its route handler while the handler is active and no run-on is driving it:
/// the move speed eases towards its target and the owner steps along the route each frame.
/// </summary>
public class AIAction_RouteFollow : AIAction
{
	protected override int EvaluateWeight()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler == null || !routeHandler.Active || routeHandler.RunOnActive || ownerBrain.isDead())
		{
			return 0;
		}

		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler == null || !routeHandler.Active || routeHandler.RunOnActive)
		{
			return;
		}

		routeHandler.UpdateAnimMoveSpeed();
		routeHandler.UpdateRoute(ownerBrain.ownerObject, ownerBrain.ownerAnim);

		bool moving = routeHandler.AnimMoveSpeed > 0f || routeHandler.RouteMoveSpeed > 0f;
		ownerBrain.SetMovementMode(moving ? AIAction_MoveTo.MovementMode.Walk : AIAction_MoveTo.MovementMode.Idle);
	}

	public override string ActionName()
	{
		return "AIAction_RouteFollow";
	}

	public override string ActionTokenName()
	{
		return "routefollow";
	}
}
