/// <summary>The in-app purchase manager; it shows a child state while a purchase is being handled.</summary>
public class IabManager : State
{
}
