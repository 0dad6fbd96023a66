using Magic.Game.Common.Profile;

/// <summary>
/// Logs the current profile in: its Init sends the login (nickname, password) together with what
/// OnMessageSendAll adds, in one network transfer. When the transfer closes, OnMessageReceivedAll
/// reads the replies. A good login hands the server's clock to the time manager, then
/// OnLoginFinished ends the login; by default it closes this state. A refused login (or one with
/// no answer) shows the transfer's error, and closing that closes this state.
/// </summary>
public class StateLoginProcedure : State
{
    public override void Init()
    {
        base.Init();
        XmlPlayer player = Get<ProfileManager>().CurrentProfile.Player;
        StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
        transfer.Enqueue(new Login(this, player.Nickname, player.Password));
        OnMessageSendAll(transfer);
        ShowChildState<StateNetworkTransfer>();
    }

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);
        StateNetworkTransfer transfer = child as StateNetworkTransfer;
        Login login = transfer != null ? transfer.GetResult<Login>() : null;
        if (login != null)
        {
            OnMessageReceivedAll(transfer);
            if (login.IsRequestInvalid)
            {
                ShowChildState<StateError>().Text.Text = transfer.ToDetailedResultString();
                return;
            }
            Get<StateServerTimeManager>().OnReceivedConnectedResponseObtained(new SD_Connect.Response { UtcDateTimeNow = login.ServerTime.Value });
            OnLoginFinished();
        }
        else if (child is StateError)
        {
            Finish();
        }
    }

    /// <summary>Adds messages to the login's transfer.</summary>
    protected virtual void OnMessageSendAll(StateNetworkTransfer networkThr)
    {
    }

    /// <summary>Reads the replies of the login's transfer, whether or not it had an error.</summary>
    protected virtual void OnMessageReceivedAll(StateNetworkTransfer networkThr)
    {
    }

    protected virtual void OnLoginFinished()
    {
        Finish();
    }
}

/// <summary>The login of a player; the server refuses a wrong password.</summary>
public class Login : MessageWrapper
{
    public Login(State owner, string nickname, string password) : base(owner)
    {
        Field("nickname", nickname);
        Field("password", password);
    }
}

/// <summary>Saves the current profile, then closes; its closing ends a login that waits for it.</summary>
public class StateGameSaveGame : State
{
    public override void Init()
    {
        base.Init();
        Get<ProfileManager>().SaveLocal();
        Finish();
    }
}
