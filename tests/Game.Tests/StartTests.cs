using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void FirstSceneBootsIntoTheTitleAndWritesTheSave()
    {
        BootFirstScene();
        Assert.True(File.Exists(Path.Combine(SaveFolder, "Save.txt")));
        Assert.True(AudioController.IsPlaying("music_splash_screen_loop"));
        Assert.Equal("privacy_policy", GameObject.Find("Start/Canvas/Privacy").GetComponent<TMPro.TextMeshProUGUI>().text.ToLower().Replace(" ", "_"));
    }
}
