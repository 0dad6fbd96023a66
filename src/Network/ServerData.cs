using System;

/// <summary>The server's answer to a connect: it carries the server time.</summary>
public class SD_Connect
{
    public class Response
    {
        public DateTime UtcDateTimeNow;
    }
}

/// <summary>The server's answer to a server-time request.</summary>
public class SD_GetServerTime
{
    public class Response
    {
        public DateTime UtcDateTimeNow;
    }
}
