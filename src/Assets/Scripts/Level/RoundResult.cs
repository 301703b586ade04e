using System;

// The outcome of one round of play.
[Serializable]
public class RoundResult
{
    // Win/UseHint and GoalSolved/GoalSolvedHintUsed are two snapshots' names for the same outcomes.
    public enum EndResult
    {
        Undecided = 0,
        Win,
        Lose,
        Draw,
        Quit,
        Skip,
        UseHint,
        GoalSolved = Win,
        GoalSolvedHintUsed = UseHint
    }

    public string sessionId;
    public EndResult endResult = EndResult.Undecided;
    public TileObject destroyer;
    public int attempt;
    public float time;
    public bool hintUsed;
}

public enum ReplayState
{
    None,
    Recording,
    Playing
}
