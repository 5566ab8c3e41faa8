/*
 * Smoke test: the lobby opens on Tables with 1000 chips, Table 1 moves 500 off the bankroll, and a
 * new hand deals hole cards and shows the stack.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheLobbyOpensAndATableDealsItsFirstHand()
    {
        Harness.StartLobby();
        Assert.Equal("Tables", SceneManager.GetActiveScene().name);
        Assert.Contains("Bankroll: 1000 chips", Harness.Look());

        Harness.Tap("Table 1");
        Harness.Steps(5);
        Assert.Equal("GameBoard", SceneManager.GetActiveScene().name);
        Assert.Equal("500", UnityEngine.PlayerPrefs.GetString("BANKROLL_STRING"));

        Harness.Tap("New Hand");
        Harness.Run(6);
        Assert.NotEqual(0, Game.singleton.holeCards[0, 0]);
        Assert.Contains("\"Stack: $", Harness.Look());
        Harness.NoErrors();
    }
}
