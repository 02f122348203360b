using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the features rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void FloodFillTakesLinkedFourNeighboursOfTheNextValue()
    {
        // The tapped 2 at column 2, row 2 has one 3 beside it; the other 3s are diagonal, and the
        // 2 beside it is its own value: a miss.
        Scene s = Play.Start("12345 33512 52234 23451 45123");
        s.Tap(2, 2);
        Assert.Equal(4, Play.Lives(s));
        Assert.Equal(3, Play.Board(s)[12]);

        // A second 3 linked through the first makes three, the tapped 2 among them.
        s = Play.Start("12345 34512 51233 23451 45123");
        s.Tap(2, 2);
        Assert.Equal(5, Play.Lives(s));
        Assert.Equal("60", s.game.scoreText.text);
        Assert.Equal(4, Play.Board(s)[12]);
    }

    [Fact]
    public void ChainMergeGivesBackALifeButNeverAboveFive()
    {
        // After the tap the 3s of row 1 fall beside the raised block: a chain merge, and the
        // falls after it make another of 5s.
        string chain = "12245 43312 51234 23451 45123";
        Scene s = Play.Start(chain, 2);
        s.Tap(0, 0);
        Assert.Equal(4, Play.Lives(s));
        Assert.Equal(4, Play.Board(s)[0]);

        s = Play.Start(chain, 5);
        s.Tap(0, 0);
        Assert.Equal(5, Play.Lives(s));
    }

    [Fact]
    public void FifthMergeOfAChainCountsAFiveCombo()
    {
        Scene s = Play.Start("12231 31313 54545 54545 54545");
        s.Tap(0, 0);
        Assert.Equal(1, s.game.curCombo5);
        Assert.Equal(1, s.game.historyCombo5);
        Assert.Equal(0, s.game.curCombo10);
        Assert.Contains("当前5连消次数:1", s.game.recordListPause.text);

        s.controller.ShowGameUI();
        s.Settle();
        Assert.Equal(0, s.game.curCombo5);
        Assert.Contains("历史最高5连消次数:1", s.game.recordListPause.text);
        Assert.DoesNotContain("当前5连消次数", s.game.recordListPause.text);
    }

    [Fact]
    public void GameOverCountsValueGroupsFromTheLowestUp()
    {
        Scene s = Play.Start(Play.Plain, 1);
        s.Click(0, 0);
        List<string> scores = new List<string>();
        while (!s.controller.GameOverUI.activeSelf) {
            s.Run(Scene.Frame);
            if (scores.LastOrDefault() != s.game.scoreText.text) {
                scores.Add(s.game.scoreText.text);
            }
        }
        // The tapped 1 rose to 2: four 1s, six 2s, five each of 3, 4 and 5.
        Assert.Equal(new[] { "0", "40", "160", "310", "510", "760" }, scores);
    }

    [Fact]
    public void MissingSaveKeysTakeTheLoadDefaults()
    {
        Scene s = Play.Start(Play.Plain, new (string, object)[0]);
        Assert.Equal(1, Play.Lives(s));
        Assert.Equal(5, Scene.Number(s.game.bestScoreBlkVal.sprite));
        Assert.Equal("0", s.game.gameoverUI.score.text);
        Assert.True(s.controller.GameOverUI.activeSelf);
        Assert.True(GameController.isSoundPlay);
    }

    [Fact]
    public void BlockValueStopsAt99()
    {
        Scene s = Play.Start(Play.Plain, ("hpnum", 5), ("isGameing", true), ("BlksData_12", 99));
        s.Tap(2, 2);
        Assert.Equal(99, Play.Board(s)[12]);
        Assert.Equal(4, Play.Lives(s));
        Assert.Equal(99, Scene.Number(s.game.bestScoreBlkVal.sprite));
    }
}
