public class SquadFiring
{
}
