using System;

namespace e
{
    /// <summary>The load-error message: the loading phase failed; A is the cause, null on a timeout.</summary>
    public class eV : Exception
    {
        public eV(Exception cause) : base("loading failed", cause)
        {
        }

        public Exception A
        {
            get { return InnerException; }
        }
    }

    /// <summary>A network failure.</summary>
    public class j : Exception
    {
        public j(string message) : base(message)
        {
        }
    }

    /// <summary>A failure whose message is shown to the player.</summary>
    public class r : Exception
    {
        public r(string message) : base(message)
        {
        }
    }

    /// <summary>A failure shown in the exception popup.</summary>
    public class C : Exception
    {
    }

    /// <summary>The text of a popup.</summary>
    public class H
    {
        public readonly string Text;

        public H(string text)
        {
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

public static partial class Strings
{
    public static string CONNECTION_TIME_OUT
    {
        get { return InternationalManager.GetString("CONNECTION_TIME_OUT"); }
    }
}
