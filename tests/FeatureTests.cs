/*
 * Exercises the game end to end through Play and Scene. Each test writes a save or none and builds
 * the scene. It then taps cells by column and row, calls button handlers or runs game time.
 * Finally it checks board values, the life bar's child count, the score texts and what a later
 * Resume brings back. The board index is column + 5 × row with row 0 at the bottom, so Tap(2, 2)
 * acts on Board[12].
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a feature, through the scene as the player builds it.
/// </summary>
public class FeatureTests
{
    /// <summary>
    /// No save means a new deal: every cell holds 1 to 5 and differs from its left and lower
    /// neighbours; i % 5 == 0 skips the left check in column 0 and i &lt; 5 skips the lower check
    /// in row 0.
    /// </summary>
    [Fact]
    public void StartWithoutSaveDealsANewGame()
    {
        Scene s = Play.Start(null);
        int[] b = Play.Board(s);
        for (int i = 0; i < 25; i++) {
            Assert.InRange(b[i], 1, 5);
            Assert.True(i % 5 == 0 || b[i] != b[i - 1], "equal to its left neighbour at " + i);
            Assert.True(i < 5 || b[i] != b[i - 5], "equal to its lower neighbour at " + i);
        }
        Assert.Equal(5, Play.Lives(s));
        Assert.Equal("0", s.game.scoreText.text);
        Assert.Equal("0", s.game.bestScoreText.text);
        Assert.Equal(5, Scene.Number(s.game.bestScoreBlkVal.sprite));
        Assert.Equal("1.0.0", s.controller.versionText.text);
        Assert.True(File.Exists(Play.SavePath));
    }

    [Fact]
    public void TapOnAMergeSlidesTheLinkedBlocksIn()
    {
        // Row 0 is 1 2 2 4 5; the tap at cell 0 leaves a 3 there, 4 and 5 in the next two cells,
        // no empty (-1) cell, 40 points and all five lives.
        Scene s = Play.Start("12245 34512 51234 23451 45123");
        Assert.True(s.Tap(0, 0));
        int[] b = Play.Board(s);
        Assert.Equal(3, b[0]);
        Assert.Equal(new[] { 4, 5 }, new[] { b[1], b[2] });
        Assert.DoesNotContain(-1, b);
        Assert.Equal("40", s.game.scoreText.text);
        Assert.Equal(5, Play.Lives(s));

        // TidyMove must report the block's own index, 7, as the callback's second argument within
        // one second of game time.
        Block block = Scene.Blocks(s.game.board).First(k => k.blockIdx == 7);
        block.movePath.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0) });
        int ended = -1;
        block.TidyMove((idx, bidx) => ended = bidx);
        s.Run(1f);
        Assert.Equal(7, ended);
    }

    [Fact]
    public void TapOnAMissCostsALifeAndRaisesTheBlock()
    {
        // Plain gives cell 12 the value (2 + 2·2) % 5 + 1 = 2; a tap with no match raises it to 3,
        // costs one life and scores nothing.
        Scene s = Play.Start(Play.Plain);
        s.Tap(2, 2);
        Assert.Equal(3, Play.Board(s)[12]);
        Assert.Equal(4, Play.Lives(s));
        Assert.Equal("0", s.game.scoreText.text);
        Assert.True(s.game.GetCanClick());
    }

    [Fact]
    public void LastLifeLostEndsTheGameWithItsTally()
    {
        Scene s = Play.Start(Play.Plain, 1);
        s.Tap(0, 0);
        // Value 1 is left four times, 2 six times, 3, 4 and 5 five times each.
        Assert.True(s.controller.GameOverUI.activeSelf);
        // The tally above gives 10 × (1·4 + 2·6 + 3·5 + 4·5 + 5·5) = 10 × 76 = 760, shown on both
        // score texts.
        Assert.Equal("760", s.game.gameoverUI.score.text);
        Assert.Equal(5, Scene.Number(s.game.gameoverUI.blkval.sprite));
        Assert.Equal("760", s.game.scoreText.text);

        // A new game from the game-over screen restores five lives, a zero score and input.
        s.controller.ShowGameUI();
        s.Settle();
        Assert.False(s.controller.GameOverUI.activeSelf);
        Assert.Equal(5, Play.Lives(s));
        Assert.Equal("0", s.game.scoreText.text);
        Assert.True(s.game.GetCanClick());
    }

    [Fact]
    public void BestScoreBestBlockAndRecordsFollowThePlay()
    {
        Scene s = Play.Start("12245 34512 51234 23451 45123");
        s.Tap(0, 0);
        s.Tap(4, 0);
        // The merge scores 40 and the tap at (4,0) raises the 5 there to 6, so these become the
        // best score and best block, also listed in the pause records.
        Assert.Equal("40", s.game.bestScoreText.text);
        Assert.Equal(6, Scene.Number(s.game.bestScoreBlkVal.sprite));
        s.game.OnGamePause();
        s.Settle();
        Assert.Contains("历史最高分:40", s.game.recordListPause.text);
        Assert.Contains("历史最高块值:6", s.game.recordListPause.text);

        // A new game resets the score but keeps the best score.
        s.controller.ShowGameUI();
        s.Settle();
        Assert.Equal("0", s.game.scoreText.text);
        Assert.Equal("40", s.game.bestScoreText.text);
    }

    [Fact]
    public void PauseIgnoresTapsAndPausesTheMusic()
    {
        Scene s = Play.Start(Play.Plain);
        s.game.OnGamePause();
        s.Settle();
        Assert.True(s.game.pauseUI.activeSelf);
        Assert.False(s.controller.audioTable.isPlaying);
        // While paused, a tap at cell 12 neither raises its 2 nor costs a life; after continuing,
        // the same tap raises it to 3.
        s.Tap(2, 2);
        Assert.Equal(2, Play.Board(s)[12]);
        Assert.Equal(5, Play.Lives(s));

        s.game.OnGameContinue();
        s.Settle();
        Assert.False(s.game.pauseUI.activeSelf);
        Assert.True(s.controller.audioTable.isPlaying);
        s.Tap(2, 2);
        Assert.Equal(3, Play.Board(s)[12]);
    }

    [Fact]
    public void QuitAndStartAgainResumesTheGame()
    {
        Scene s = Play.Start("12245 34512 51234 23451 45123");
        s.Tap(0, 0);
        s.Tap(4, 0);
        s.controller.OnSndBtnClick();
        s.Tap(4, 0);
        int[] board = Play.Board(s);

        // Resume rebuilds the scene on the same data folder, and the board, three lives, scores,
        // best block 7 and the mute must all come back.
        s = Play.Resume();
        Assert.Equal(board, Play.Board(s));
        Assert.Equal(3, Play.Lives(s));
        Assert.Equal("40", s.game.scoreText.text);
        Assert.Equal("40", s.game.bestScoreText.text);
        Assert.Equal(7, Scene.Number(s.game.bestScoreBlkVal.sprite));
        Assert.Equal(7, s.game.historyPureBlock);
        Assert.False(GameController.isSoundPlay);
        Assert.True(s.controller.audioTable.mute);
        Assert.True(s.game.GetCanClick());

        // After a refill, five misses at cell 12 end the game, and the game-over screen with its
        // score and blocked input survives a Resume.
        s.game.OnFullHp();
        for (int i = 0; i < 5; i++) {
            s.Tap(2, 2);
        }
        Assert.True(s.controller.GameOverUI.activeSelf);
        string score = s.game.scoreText.text;
        s = Play.Resume();
        Assert.True(s.controller.GameOverUI.activeSelf);
        Assert.Equal(score, s.game.gameoverUI.score.text);
        Assert.False(s.game.GetCanClick());
    }

    [Fact]
    public void GodModeTapsToggleItAndMakeMissesFree()
    {
        Scene s = Play.Start(Play.Plain);
        // This sequence of taps ends with the centre one switching god mode on; OnFullHp in
        // between refills the lives, so five are expected once it is on.
        s.Tap(1, 1);
        s.Tap(0, 4);
        s.Tap(4, 4);
        s.game.OnFullHp();
        s.Tap(0, 0);
        s.Tap(4, 0);
        Assert.False(s.game.godUI.activeSelf);
        s.Tap(2, 2);
        Assert.True(s.game.godUI.activeSelf);
        Assert.Equal(5, Play.Lives(s));
        s.Tap(3, 3);
        Assert.Equal(5, Play.Lives(s));

        // cell % 5 and cell / 5 give column and row, so this taps the four corners and then the
        // centre, which turns god mode off; after that a miss costs a life again.
        foreach (int cell in new[] { 20, 24, 0, 4, 12 }) {
            s.Tap(cell % 5, cell / 5);
        }
        Assert.False(s.game.godUI.activeSelf);
        int lives = Play.Lives(s);
        s.Tap(3, 3);
        Assert.Equal(lives - 1, Play.Lives(s));
    }

    [Fact]
    public void RandomBlockSpinsAwayAndScores()
    {
        Scene s = Play.Start(Play.Plain);
        s.game.DelRandomBlock();
        s.Run(0.1f);
        // After 0.1 s exactly one block is turned off the identity rotation (w != 1); the score
        // then shows ten times that block's value and no cell is left empty.
        Block spun = Scene.Blocks(s.game.board).Single(b => b.transform.rotation.w != 1);
        int value = spun.blockValue;
        s.Run(0.5f);
        Assert.Contains(Enumerable.Range(0, s.game.board.childCount), i => s.game.board.GetChild(i).GetComponent<FlyScore>() != null);
        s.Settle();
        Assert.Equal((value * 10).ToString(), s.game.scoreText.text);
        Assert.DoesNotContain(-1, Play.Board(s));
        Assert.True(s.game.GetCanClick());
    }

    [Fact]
    public void FullHpRefillsTheLives()
    {
        Scene s = Play.Start(Play.Plain, 2);
        s.game.OnFullHp();
        s.Settle();
        Assert.Equal(5, Play.Lives(s));
    }

    [Fact]
    public void HelpDemoPlaysAndGoesBackToTheSavedGame()
    {
        Scene s = Play.Start("12245 34512 51234 23451 45123");
        s.controller.ShowHelpUI();
        s.Settle();
        Assert.False(s.controller.GameTable.activeSelf);
        // The demo hides the game table and lays the first ten demo values on its own board, with
        // the finger hint shown.
        Assert.Equal(s.demo.demoBlockVal.Take(10), Scene.Values(s.demo.board, 10));
        Assert.True(s.demo.finger.activeSelf);

        s.Tap(1, 0);
        Assert.Equal(new[] { 3, 3, 4, 4, 5, 1, 2, 3, 5, 1 }, Scene.Values(s.demo.board, 10));
        Assert.True(s.demo.mask.enabled);

        // Leaving the demo restores the saved row 0 (1 2 2 4 5), so the same merge tap scores 40
        // as in the second test.
        s.controller.ShowGameUI(true);
        s.Settle();
        Assert.False(s.demo.gameObject.activeSelf);
        Assert.Equal(new[] { 1, 2, 2, 4, 5 }, Play.Board(s).Take(5));
        s.Tap(0, 0);
        Assert.Equal("40", s.game.scoreText.text);
    }

    [Fact]
    public void SoundButtonMutesEverythingAndIsRemembered()
    {
        Scene s = Play.Start(Play.Plain);
        s.Run(2.5f);
        // SoundPlayer objects from the start are gone after 2.5 s, so the count after the tap
        // shows whether that tap played a sound.
        Assert.Equal(0, Play.Count<SoundPlayer>());
        s.controller.OnSndBtnClick();
        Assert.Equal(s.controller.sndOn, s.controller.sndBtnPauseImg.sprite);
        Assert.True(s.controller.audioTable.mute && s.controller.audioTableDemo.mute);
        s.Tap(2, 2);
        Assert.Equal(0, Play.Count<SoundPlayer>());

        // The mute survives a Resume; unmuting lets taps play sounds and unmutes the demo's audio
        // table too.
        s = Play.Resume();
        Assert.Equal(s.controller.sndOn, s.controller.sndBtnPauseImg.sprite);
        Assert.True(s.controller.audioTable.mute);
        s.controller.OnSndBtnClick();
        s.Tap(2, 2);
        Assert.True(Play.Count<SoundPlayer>() > 0);
        Assert.False(s.controller.audioTableDemo.mute);
    }

    [Fact]
    public void BalloonsFlyUpAndArePooledForReuse()
    {
        Scene s = Play.Start(Play.Plain);
        Transform spawner = s.spawner.transform;
        HashSet<Balloon> seen = new HashSet<Balloon>(), pooled = new HashSet<Balloon>(), reused = new HashSet<Balloon>();
        for (int second = 0; second < 60; second++) {
            s.Run(1f);
            Assert.InRange(spawner.childCount, 1, s.spawner.BalloonMaxNum);
            for (int i = 0; i < spawner.childCount; i++) {
                Balloon b = spawner.GetChild(i).GetComponent<Balloon>();
                if (pooled.Remove(b)) {
                    reused.Add(b);
                }
                seen.Add(b);
            }
            // A balloon seen inactive must be unparented and parked at spawner y + MaxY; if it
            // later shows up under the spawner it counts as reused, and at most BalloonMaxNum
            // distinct balloons may ever appear.
            foreach (Balloon b in seen.Where(b => !b.gameObject.activeSelf)) {
                Assert.Null(b.transform.parent);
                Assert.Equal(spawner.position.y + s.spawner.MaxY, b.transform.position.y, 3);
                pooled.Add(b);
            }
        }
        Assert.NotEmpty(reused);
        Assert.InRange(seen.Count, 1, s.spawner.BalloonMaxNum);
        Assert.Contains(seen, b => b.GetComponent<Animator>().triggers.Contains("OnSwing"));
    }

    [Fact]
    public void PlaneFliesBothPathsAndStopsWhenDisabled()
    {
        Scene s = Play.Start(Play.Plain);
        Transform plane = s.mountain.biplano;
        // The plane starts at path1[0] and flies with x scale 0.4 until it reaches path1[1], then
        // leaves it with x scale 1.
        Assert.Equal(s.mountain.path1[0].position.x, plane.position.x);
        float x = plane.position.x;
        while (plane.position.x == x) {
            s.Run(1f);
        }
        Assert.Equal(0.4f, plane.localScale.x);
        while (plane.position.x != s.mountain.path1[1].position.x) {
            s.Run(1f);
        }
        while (plane.position.x == s.mountain.path1[1].position.x) {
            s.Run(1f);
        }
        Assert.Equal(1f, plane.localScale.x);
        Assert.Equal(2, s.mountain.left.GetComponent<Renderer>().sortingOrder);

        // Disabling the mountain freezes the plane for 60 s and clears the particles just emitted;
        // enabling it puts the plane back at path1[0], and it is moving again within 31 s.
        s.mountain.left.Emit(3);
        s.mountain.enabled = false;
        x = plane.position.x;
        s.Run(60f);
        Assert.Equal(x, plane.position.x);
        Assert.Equal(0, s.mountain.left.particleCount);

        s.mountain.enabled = true;
        Assert.Equal(s.mountain.path1[0].position.x, plane.position.x);
        s.Run(31f);
        Assert.NotEqual(s.mountain.path1[0].position.x, plane.position.x);
    }

    [Fact]
    public void NumbersAreDrawnAsDigitSprites()
    {
        Scene s = Play.Start(Play.Plain);
        GameObject fly = Object.Instantiate(s.game.flyScore, s.game.board);
        fly.GetComponent<FlyScore>().SetScore(120, new Color32(255, 255, 255, 255));
        Transform[] glyphs = Enumerable.Range(0, fly.transform.childCount).Select(i => fly.transform.GetChild(i)).ToArray();
        // 120 becomes glyphs whose sprites map to 0, 2, 1 and -1, with the first and last mirrored
        // about x = 0; within 1.5 s the FlyScore rises, fades and is destroyed, which the == null
        // check detects through the engine's null equality.
        Assert.Equal(new[] { 0, 2, 1, -1 }, glyphs.Select(g => Scene.Number(g.GetComponent<SpriteRenderer>().sprite)));
        Assert.Equal(glyphs[0].localPosition.x, -glyphs[3].localPosition.x, 3);
        float y = glyphs[0].position.y;
        s.Run(0.5f);
        Assert.True(glyphs[0].position.y > y);
        Assert.InRange(glyphs[0].GetComponent<SpriteRenderer>().color.a, 0.01f, 0.99f);
        s.Run(1f);
        Assert.True(fly == null);

        Score score = new GameObject("Score").AddComponent<Score>();
        score.scoreNumber = s.digit;
        score.SetScore(120);
        Transform first = score.transform.GetChild(0);
        // Going from 120 to 5 keeps the three digit objects, shows 5 on the first at x = 0 and
        // hides the other two.
        score.SetScore(5);
        Assert.Equal(3, score.transform.childCount);
        Assert.Same(first, score.transform.GetChild(0));
        Assert.Equal(5, Scene.Number(first.GetComponent<SpriteRenderer>().sprite));
        Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => score.transform.GetChild(i).gameObject.activeSelf));
        Assert.Equal(0f, first.position.x, 3);

        // A SoundPlayer destroys itself within 2.1 s.
        GameObject player = Object.Instantiate(s.game.soundPlayer);
        s.Run(2.1f);
        Assert.True(player == null);
    }
}
