public class MenuMode_Squad : MenuMode
{
}
