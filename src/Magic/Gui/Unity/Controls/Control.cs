namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Base GUI widget. It draws through UnityEngine.GUI.
    /// </summary>
    public class Control
    {
        public virtual void Draw()
        {
        }
    }
}
