using System;

namespace Magic.Gui.Unity.Reader
{
    /// <summary>
    /// Marks a state's control field that its layout may lack; GuiReader then leaves it null. The
    /// platforms named (none in this game) do not narrow it: it is optional everywhere.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OptionalFieldAttribute : Attribute
    {
        public OptionalFieldAttribute(params MagicPlatform[] platforms)
        {
        }
    }
}
