/// <summary>
/// Runs the squad member on to its next cover point when the raid sets its route handler's run-on:
/// the member follows the route at runSpeed until the section's positioner is reached, then the
/// run-on ends.
/// </summary>
public class AIAction_SquadRunOn : AIAction_SquadMember
{
	public float runSpeed = 8f;

	protected override int EvaluateWeight()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler == null || !routeHandler.RunOnActive || ownerBrain.isDead())
		{
			return 0;
		}

		// A member swapped out, or swapping in, skips the run: it takes the position of the member
		// it replaces.
		if (!ownerBrain.iAmActive)
		{
			routeHandler.SectionBlend = 1f;
			routeHandler.RunOnActive = false;
			return 0;
		}

		return (int)ActionWeights.ROUTE_FOLLOW;
	}

	public override void BrainActiveUpdate()
	{
		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler == null || !routeHandler.RunOnActive)
		{
			return;
		}

		// The route speed drives the run, so the member arrives whatever its animation does.
		if (!routeHandler.Active)
		{
			routeHandler.Active = true;
			routeHandler.CanMove = true;
			routeHandler.AnimDrivesRouteStep = false;
			routeHandler.RouteMoveSpeed = runSpeed;
			routeHandler.RouteMoveSpeedTarget = runSpeed;
			ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Run);
			StopFiringWeapons();
		}

		routeHandler.UpdateRoute(ownerBrain.ownerObject, ownerBrain.ownerAnim);

		if (routeHandler.SectionBlend >= 1f)
		{
			routeHandler.RunOnActive = false;
			routeHandler.Active = false;
			routeHandler.CanMove = false;
			routeHandler.RouteMoveSpeed = 0f;
			routeHandler.RouteMoveSpeedTarget = 0f;
			ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Idle);
		}
	}

	public override string ActionName()
	{
		return "AIAction_SquadRunOn";
	}

	public override string ActionTokenName()
	{
		return "squadrunon";
	}
}
