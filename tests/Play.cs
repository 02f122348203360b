using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the scene as the player does, in a temporary data folder, after writing a save file.
/// Boards are written as rows from the bottom up, one digit a cell, so "12245 ..." is row 0.
/// </summary>
static class Play
{
    // No two neighbours equal: (column + 2 * row) % 5 + 1.
    public const string Plain = "12345 34512 51234 23451 45123";

    public static string SavePath { get { return Path.Combine(Application.persistentDataPath, "GameData.uml"); } }

    public static Scene Start(string rows, int lives = 5)
    {
        return Start(rows, ("hpnum", lives), ("isGameing", true));
    }

    public static Scene Start(string rows, params (string key, object value)[] keys)
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        if (rows != null) {
            SaveData sd = new SaveData();
            string cells = rows.Replace(" ", "");
            for (int i = 0; i < cells.Length; i++) {
                sd["BlksData_" + i] = cells[i] - '0';
            }
            foreach (var (key, value) in keys) {
                sd[key] = value;
            }
            sd.Save(SavePath);
        }
        GameController.isSoundPlay = true;
        return Resume();
    }

    /// <summary>
    /// Quits and starts again on the same data folder.
    /// </summary>
    public static Scene Resume()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(7);
        Scene scene = new Scene();
        scene.Settle();
        return scene;
    }

    public static int[] Board(Scene s)
    {
        return Scene.Values(s.game.board, 25);
    }

    public static int Lives(Scene s)
    {
        return s.game.hpBar.childCount;
    }

    /// <summary>
    /// Objects with such a component that are active in the scene.
    /// </summary>
    public static int Count<T>()
    {
        return GameObject.all.Count(g => g.activeInHierarchy && g.GetComponent<T>() != null);
    }
}
