public class MenuMode_Options_Legal : MenuMode
{
}
