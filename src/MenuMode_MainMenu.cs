public class MenuMode_MainMenu : MenuMode
{
}
