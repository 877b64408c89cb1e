public class MenuMode_PickSquadMember : MenuMode
{
}
