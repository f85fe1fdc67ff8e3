/*
 * Checks game behaviour headless with xUnit facts. The first pair covers the save component: a
 * graphics preset in slot four must survive SaveConfig followed by LoadConfig, a null slot must be
 * restored as null, and the slot must stay untouched when nothing was saved. Another fact checks a
 * bonus compatibility matrix built from a row of ints. The last checks the texture that newGrid
 * puts on a quad after two frames. Each fact builds its own GameObjects, and the save helper
 * passes _configFileName and config.dat to Set before any load or save.
 */
using UnityEngine;
using Xunit;

public class BuildTests : GameTest
{
    static GameSaveInterface SaveInterface()
    {
        var go = new GameObject("Save");
        return go.AddComponent<GameSaveInterface>().Set("_configFileName", "config.dat");
    }

    [Fact]
    public void GraphicSettingsRoundTripThroughTheFile()
    {
        GameSaveInterface save = SaveInterface();
        var custom = new GameSaveInterface.GameSave("custom", GraphicManager.VSync.Frame2, GraphicManager.GridResolution.High, GraphicManager.Antialiasing.AA4X);
        save.graphicConfig[4] = custom;
        save.SaveConfig();
        save.graphicConfig[4] = null;
        save.LoadConfig();
        Assert.True(save.graphicConfig[4] == custom);
        Assert.Equal("custom", save.graphicConfig[4].quality);

        // Saving the emptied slot and then loading over a non-null value shows that the file
        // records the empty slot instead of skipping it.
        save.graphicConfig[4] = null;
        save.SaveConfig();
        save.graphicConfig[4] = custom;
        save.LoadConfig();
        Assert.Null(save.graphicConfig[4]);
    }

    [Fact]
    public void WithoutAFileSlotFourKeepsItsValue()
    {
        GameSaveInterface save = SaveInterface();
        var kept = new GameSaveInterface.GameSave("high", GraphicManager.VSync.EveryFrame, GraphicManager.GridResolution.Low, GraphicManager.Antialiasing.AA2X);
        save.graphicConfig[4] = kept;
        // No SaveConfig runs in this fact, so the assert expects LoadConfig to leave the slot
        // holding the very same object.
        save.LoadConfig();
        Assert.Same(kept, save.graphicConfig[4]);
    }

    [Fact]
    public void BonusCompatibilityIsBitSecondOfRowFirst()
    {
        var matrix = new GameObject("Bonus").AddComponent<BonusCombinationMatrix>();
        // The value 5 is binary 101, so only bits 0 and 2 are set. The asserts expect the first
        // type to pick the entry holding 5 and the second to pick a bit, which is why the reversed
        // pair below gives false.
        matrix.matrix = new[] { 0, 0, 5, 0, 0, 0 };
        Assert.True(matrix.IsCompatible(BonusType.GigaLaser, BonusType.BouncingFire));
        Assert.False(matrix.IsCompatible(BonusType.GigaLaser, BonusType.DoubleFire));
        Assert.True(matrix.IsCompatible(BonusType.GigaLaser, BonusType.GigaLaser));
        Assert.False(matrix.IsCompatible(BonusType.BouncingFire, BonusType.GigaLaser));
    }

    [Fact]
    public void SpringGridTextureShowsLinesAtItsSpacing()
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
        plane.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        plane.AddComponent<newGrid>();
        // Two frames run before the material's mainTexture is read, and the cast expects newGrid
        // to have set it to a Texture2D.
        Runtime.Frames(2);
        var texture = (Texture2D)plane.GetComponent<Renderer>().sharedMaterial.mainTexture;
        // Pixels with x or y equal to 8 are expected on a white line, while (10, 10) and (6, 7)
        // are expected to fall in the black gaps.
        Assert.Equal(Color.white, texture.GetPixel(8, 10));
        Assert.Equal(Color.white, texture.GetPixel(10, 8));
        Assert.Equal(Color.black, texture.GetPixel(10, 10));
        Assert.Equal(Color.black, texture.GetPixel(6, 7));
    }
}
