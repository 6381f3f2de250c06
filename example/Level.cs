// The level scene ("Level1".."Level5", one layout): the persistent managers, the UI, then the world that
// takes the UI's prefabs — in that order, all before anything wakes (as a scene file loads).

public static class Level
{
    public static void Build()
    {
        Scenes.Persistent();
        LevelWorld.Build(LevelUI.Build());
    }
}
