public class ALM_SquadFire : AIActionLogicMode
{
}
