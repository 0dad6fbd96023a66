/*
 * Keeps the last server time received from the time or connect responses. It derives the current
 * server time by adding the device UTC time that has elapsed since that update. It also stores the
 * offset between the device's local clock and the received time in milliseconds. Each update sets
 * Received and then passes a new Command to ControlNode.Create.
 */
using System;
using UnityEngine;

public class StateServerTimeManager : State
{
    /// <summary>
    /// get valid server time local on server time update
    /// </summary>
    public bool Received;
    public DateTime ServerTimeLocal;
    public DateTime ServerTimeUtc;

    private DateTime? LastUpdateTime;
    public long ServerTimeDiffMs;

    public DateTime CurrentServerTimeUtc
    {
        get
        {
            long diff = 0;

            if(LastUpdateTime != null)
            {
                // Ticks are 100 ns each, so dividing by 10000 gives milliseconds: 25,000,000
                // elapsed ticks add 2500 ms. Before any update the stored time is returned
                // unchanged.
                diff = (DateTime.UtcNow.Ticks - LastUpdateTime.Value.Ticks) / 10000; // add to server time in milliseconds
            }

            var result = ServerTimeUtc.AddMilliseconds(diff);

            return result;
        }
    }

    public DateTime CurrentServerTime
    {
        get
        {
            long diff = 0;
            if (LastUpdateTime != null)
            {
                diff = (DateTime.UtcNow.Ticks - LastUpdateTime.Value.Ticks) / 10000; // add to server time in milliseconds
            }
            var result = ServerTimeLocal.AddMilliseconds(diff);
            return result;
        }
    }


    public void OnReceivedServerTimeResponseObtained(SD_GetServerTime.Response response)
    {
        OnServerTime(response.UtcDateTimeNow);
    }

    public void OnReceivedConnectedResponseObtained(SD_Connect.Response response)
    {
        OnServerTime(response.UtcDateTimeNow);
    }

    private void OnServerTime(DateTime serverTimeLocal)
    {
        ServerTimeLocal = serverTimeLocal;
        ServerTimeUtc = ServerTimeLocal.ToUniversalTime();

        // This is positive when the device clock is ahead of the received time; a device 1.5 s
        // ahead gives 1500.
        ServerTimeDiffMs = (DateTime.Now.Ticks - ServerTimeLocal.Ticks) / 10000; // add to server time in milliseconds

        LastUpdateTime = DateTime.UtcNow;
        Received = true;

        ControlNode.Create(new Command(), true);
    }

    public class Command
    {
        public Command()
        {
        }
    }
}
