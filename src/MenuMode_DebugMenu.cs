/*
 * A menu mode with no members of its own beyond MenuMode.
 */
using UnityEngine;

public class MenuMode_DebugMenu : MenuMode
{
}
