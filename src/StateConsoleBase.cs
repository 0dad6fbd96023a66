/// <summary>
/// Abstract State subclass that adds no members of its own.
/// </summary>
public abstract class StateConsoleBase : State
{
}
