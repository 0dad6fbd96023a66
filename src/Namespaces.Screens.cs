// Namespaces the screens import although they use nothing from them.
namespace DebugTools
{
}

namespace Magic.Game.Common.User.Purchase
{
}

namespace Magic.Game.Common.Xml
{
}
