/*
 * Carries a level-up's current level, target level and whether the menu mode is changing.
 */
using System;

public class LevelUpEventArgs : EventArgs
{
    public LevelUpEventArgs()
    {
    }

    public int Level
    {
        get;
        set;
    }

    public int TargetLevel
    {
        get;
        set;
    }

    public bool MenuModeChanging
    {
        get;
        set;
    }
}
