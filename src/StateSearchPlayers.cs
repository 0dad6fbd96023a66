/*
 * Lets the player pick another player found by a server search. Init reads the layout, hides the
 * row template and the no-result label, queues a SearchPlayers message and shows the network
 * transfer. When that transfer closes, OnChildClose filters the found players and adds one cloned,
 * clickable row per player to the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Searches the server for players whose nickname contains Pattern and lists them, leaving out
/// ExistingNicks. Picking one closes the search with SelectedPlayer; Cancel closes it without.
/// </summary>
public class StateSearchPlayers : State
{
    public class FoundPlayer
    {
        public string Nickname;

        public int ProfileID;
    }

    public List<string> ExistingNicks = new List<string>();

    public string Pattern;

    public FoundPlayer SelectedPlayer;

    public Canvas CanvasPlayers;

    /// <summary>The row template, one button per player found.</summary>
    public Button ButtonPlayer;

    public Button ButtonCancel;

    public Label LabelNoResult;

    public override void Init()
    {
        base.Init();
        SelectedPlayer = null;
        Init(GuiReader.GetRootControl(this, "StateSearchPlayers"));
        // Only clones of the template are shown; the template itself stays hidden.
        ButtonPlayer.IsVisible = false;
        LabelNoResult.IsVisible = false;
        ButtonCancel.Clicked = button => Finish();
        Get<StateNetworkTransfer>().Enqueue(new SearchPlayers(this, Pattern));
        ShowChildState<StateNetworkTransfer>();
    }

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);
        SearchPlayers search = (child as StateNetworkTransfer)?.GetResult<SearchPlayers>();
        if (search == null)
        {
            return;
        }
        // Nicknames are checked against ExistingNicks ignoring case under the current culture, so
        // "Bob" there hides "bob".
        List<FoundPlayer> found = search.Found.Where(p => !ExistingNicks.Contains(p.Nickname, StringComparer.CurrentCultureIgnoreCase)).ToList();
        foreach (FoundPlayer player in found)
        {
            Button row = (Button)ButtonPlayer.Clone(true);
            row.Text = player.Nickname;
            // Rows stack downward: the player at index 2 sits two row heights below the template.
            row.area.y += found.IndexOf(player) * row.area.height;
            row.IsVisible = true;
            // Each row's click captures its own player, since the foreach variable is fresh on
            // every iteration.
            row.Clicked = button =>
            {
                SelectedPlayer = player;
                Finish();
            };
            CanvasPlayers.AddControl(row);
        }
        LabelNoResult.IsVisible = found.Count == 0;
    }
}

/// <summary>Asks for the players whose nickname contains the pattern, any case.</summary>
public class SearchPlayers : PlayerMessage
{
    public List<StateSearchPlayers.FoundPlayer> Found = new List<StateSearchPlayers.FoundPlayer>();

    public SearchPlayers(State owner, string pattern) : base(owner)
    {
        Field("pattern", pattern);
    }

    /// <summary>"players": id:nickname entries.</summary>
    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        // Part 0 of each entry becomes the profile id and part 1 the nickname; an id that is not a
        // number makes int.Parse throw.
        Found = Entries(Value(reply, "players")).Select(p => new StateSearchPlayers.FoundPlayer { ProfileID = int.Parse(p[0]), Nickname = p[1] }).ToList();
    }
}
