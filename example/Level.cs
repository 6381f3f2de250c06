// The level scene ("Level1".."Level5", one layout): the persistent managers, the UI, the world, then the
// UI fields that need the robot — in that order, all before anything wakes (as a scene file loads).

public static class Level
{
    public static void Build()
    {
        Scenes.Persistent();
        LevelUI.Parts ui = LevelUI.Build();
        PlayerCharacterController player = LevelWorld.Build(ui);
        LevelUI.Wire(ui, player);
    }
}
