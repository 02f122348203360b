// The host program: builds and starts the scene, reads typed commands from standard input,
// turns them into the taps and button clicks a player makes, and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Main builds a Scene, lets it settle, prints the first screen, then loops over input lines until
/// the input ends or a line is just "quit" (spaces around it allowed). Each line is split into
/// words and handed to Do, which turns it into a tap, a timed wait or one call on the game or the
/// controller. A true result reprints the screen through Screen; a false one prints Usage instead.
/// Screen only reads the scene's objects, and Grid lays out a board from the values that
/// Scene.Values gives.
/// </summary>
public static class Program
{
    /// <summary>
    /// Printed whenever Do returns false: an unknown word, a wrong word count, or a tap on a cell
    /// with no block.
    /// </summary>
    const string Usage = "commands: tap C R | play | back | help | pause | continue | sound | random | fullhp | wait S | quit";

    public static void Main()
    {
        Scene scene = new Scene();
        // Runs the opening frames until the board takes taps, so the first screen already shows a
        // playable board.
        scene.Settle();
        Console.Write(Screen(scene));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            // Empty entries are dropped, so repeated spaces don't count as words; a blank line
            // gives no words and ends in Usage.
            if (Do(scene, line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) {
                Console.Write(Screen(scene));
            } else {
                Console.WriteLine(Usage);
            }
        }
    }

    static bool Do(Scene scene, string[] words)
    {
        // Only the number format is checked here; Scene.Tap rejects a column outside the board and
        // a cell without a block.
        if (words.Length == 3 && words[0] == "tap" && int.TryParse(words[1], out int column) && int.TryParse(words[2], out int row)) {
            return scene.Tap(column, row);
        }
        // The invariant culture makes "0.5" parse with a dot in any locale; a wait only runs
        // frames and does not settle, so "wait 1" steps about 50 frames of Scene.Frame.
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) {
            scene.Run(seconds);
            return true;
        }
        // Any input that is not a single word maps to the empty string, which falls to default.
        switch (words.Length == 1 ? words[0] : "") {
            case "play": scene.controller.ShowGameUI(); break;
            case "back": scene.controller.ShowGameUI(true); break;
            case "help": scene.controller.ShowHelpUI(); break;
            case "pause": scene.game.OnGamePause(); break;
            case "continue": scene.game.OnGameContinue(); break;
            case "sound": scene.controller.OnSndBtnClick(); break;
            case "random": scene.game.DelRandomBlock(); break;
            case "fullhp": scene.game.OnFullHp(); break;
            default: return false;
        }
        // Settling after each call lets the printed screen show the state once the game takes
        // input again.
        scene.Settle();
        return true;
    }

    static string Screen(Scene scene)
    {
        HitUp game = scene.game;
        GameController ui = scene.controller;
        StringBuilder s = new StringBuilder();
        GameObject[] panels = { ui.GameTable, ui.PanelBtnGroup, ui.buttonPause, ui.buttonContinue, game.pauseUI, game.godUI, ui.GameOverUI, ui.GameDemoUI, ui.gameTableDemo };
        // Only objects active in the hierarchy are listed, so a button is left out while its panel
        // is hidden, even if its own flag is on.
        s.AppendLine("==== up: " + string.Join(", ", panels.Where(p => p.activeInHierarchy).Select(p => p.name)));
        if (ui.GameTable.activeSelf) {
            Grid(s, Scene.Values(game.board, game.boardSize * game.boardSize), game.boardSize);
            // Lives are counted as the children under the hp bar.
            s.AppendLine("lives " + game.hpBar.childCount + "   score " + game.scoreText.text + "   god mode " + (game.godUI.activeSelf ? "on" : "off"));
        }
        // Number gives -1 when the image does not hold a digit sprite, so an unset best block
        // prints as -1.
        s.AppendLine("best score " + game.bestScoreText.text + "   best block " + Scene.Number(game.bestScoreBlkVal.sprite) + "   version " + ui.versionText.text);
        s.AppendLine("sound button shows " + ui.sndBtnPauseImg.sprite.name + "   music " + (ui.audioTable.isPlaying ? "playing" : "stopped") + (ui.audioTable.mute ? ", muted" : ""));
        if (game.pauseUI.activeSelf) {
            // Strips rich-text tags and carriage returns so the record list prints as plain lines.
            s.AppendLine(Regex.Replace(game.recordListPause.text, "<[^>]*>|\r", "").Trim());
        }
        if (ui.GameOverUI.activeSelf) {
            s.AppendLine("GAME OVER   score " + game.gameoverUI.score.text + "   highest block " + Scene.Number(game.gameoverUI.blkval.sprite));
        }
        if (ui.gameTableDemo.activeSelf) {
            HitUpDemo demo = scene.demo;
            Grid(s, Scene.Values(demo.board, demo.boardHNum * demo.boardVNum), demo.boardHNum);
            s.AppendLine("help demo   finger " + (demo.finger.activeSelf ? "on" : "off") + "   mask " + (demo.mask.enabled ? "on: demo over" : "off"));
        }
        Transform balloons = scene.spawner.transform;
        s.Append("balloons in flight " + balloons.childCount + ":");
        for (int i = 0; i < balloons.childCount; i++) {
            s.Append(" " + balloons.GetChild(i).position);
        }
        s.AppendLine();
        s.AppendLine("plane at " + scene.mountain.biplano.position);
        return s.ToString();
    }

    /// <summary>
    /// Top row first, with row and column numbers.
    /// </summary>
    static void Grid(StringBuilder s, int[] values, int width)
    {
        s.AppendLine("     " + string.Concat(Enumerable.Range(0, width).Select(c => c.ToString().PadLeft(3))));
        // Starts at the top row: with width 5 and 25 values, rows print 4 down to 0, and column 2
        // of row 1 is values[7], matching the column and row that tap takes.
        for (int row = values.Length / width - 1; row >= 0; row--) {
            s.Append(row.ToString().PadLeft(3) + " |");
            for (int c = 0; c < width; c++) {
                int v = values[c + row * width];
                s.Append(v < 0 ? "  ." : v.ToString().PadLeft(3));
            }
            s.AppendLine();
        }
    }
}
