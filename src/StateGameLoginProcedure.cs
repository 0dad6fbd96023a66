/*
 * Extends the base login by adding three request groups to its batch: achievement messages, a
 * challenge count and a world leaders operation (only when one is created). When the batch
 * returns, it parses them. After login finishes, it registers a queue callback and sets a flag.
 * UpdateOrdered then waits until the shared network transfer no longer shows a child state, and
 * shows the next menu once.
 */
using System.Collections.Generic;
using Magic.Gui.Unity;
using UnityEngine;


/// <summary>
/// StateGameLoginProcedure extends the login procedure by the achievement, challenge count and
/// world leader requests and shows the next menu once the login has finished.
/// </summary>

public class StateGameLoginProcedure : StateLoginProcedure
{
    /// <summary>
    /// Payload broadcast to other nodes when a valid challenge count arrives.
    /// </summary>
    public class GetChallengeResult
    {
        public int NewChallenges;
    }

    /// <summary>
    /// Set when login finishes and cleared when the next menu is shown, so ShowNextMenu runs only
    /// once per login.
    /// </summary>
    private bool m_wasInitialised;
    private StateNetworkTransfer m_networkThr;

    protected override void OnMessageSendAll(StateNetworkTransfer networkThr)
    {
        base.OnMessageSendAll(networkThr);

        // update achievements
        List<MessageWrapper> achievement = FindControlNode<AchievementManager>().GetAchievementsAsNetworkMessages();
        networkThr.Enqueue(achievement);

        networkThr.Enqueue(new GetChallengesCount(this));

        MessageWrapper worldLeadersOperation = FindControlNode<StateWorldLeaders>().CreateNetworkOperation();
        if (worldLeadersOperation != null)
        {
            networkThr.Enqueue(worldLeadersOperation);
        }
    }

    protected override void OnMessageReceivedAll(StateNetworkTransfer networkThr)
    {
        if (networkThr != null)
        {
            // update achievements
            FindControlNode<AchievementManager>().ParseAchievements(this, networkThr);

            FindControlNode<StateWorldLeaders>().ParseNetworkOperations(this, networkThr);

            // The challenge count is applied and broadcast only when the whole transfer had no
            // error and the reply is valid. Achievements and world leaders are parsed regardless.
            if (networkThr.HadError == false)
            {
                GetChallengesCount getChallengesResult = networkThr.GetResult<GetChallengesCount>();
                if (getChallengesResult != null)
                {
                    if (!getChallengesResult.IsRequestInvalid)
                    {
                        FindControlNode<StateGameMenuFriendDuel>().NewChallenges = getChallengesResult.Count;
                        ControlNode.Broadcast(new GetChallengeResult { NewChallenges = getChallengesResult.Count }, true);
                    }
                }
            }
        }
        // The base handler runs only after this state's results have been read.
        base.OnMessageReceivedAll(networkThr);
    }

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);

        // After the save game child closes, the base login completion runs directly instead of
        // this override, so no queue callback is registered and the flag stays unset.
        if (child is StateGameSaveGame)
        {
            base.OnLoginFinished();
        }
    }

    public override void Init()
    {
        // The transfer node is cached before base.Init, so UpdateOrdered can poll it.
        m_networkThr = FindControlNode<StateNetworkTransfer>();
        base.Init();
    }

    protected override void OnLoginFinished()
    {   
        FindControlNode<StateQueueManager>().AskQueue(this.OnShowQueueNodeAtEnd);
        m_wasInitialised = true;
    }


    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
  
        if (m_wasInitialised == true && m_networkThr != null && m_networkThr.isShowChildStateInUpdate() == false)
        {
            m_wasInitialised = false;
            
            StateGameMenuBar.ShowNextMenu(this);
        }
    }

    /// <summary>
    /// Queues the inventory reset state when the purchase manager reports it is showing a child
    /// state, then enqueues this same callback again.
    /// </summary>
    private void OnShowQueueNodeAtEnd(StateQueueManager stateQueueReference)
    {
        if (FindControlNode<IabManager>().isShowChildStateInUpdate())
        {
            FindControlNode<StateQueueManager>().Enqueue(FindControlNode<StateResetDefaultInventory>());
        }

        FindControlNode<StateQueueManager>().Enqueue(this.OnShowQueueNodeAtEnd);
    }
}
