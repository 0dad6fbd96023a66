using System.Collections.Generic;

/// <summary>The start of a new race; it keeps the ids of the tournaments that are already over.</summary>
public class StateGameRaceNewGame : State
{
    public List<int> TournamentsThatAreOver = new List<int>();
}
