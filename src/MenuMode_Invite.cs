public class MenuMode_Invite : MenuMode
{
}
