// Namespaces that scripts import although they use no type of them here
// (App.Achievements is also declared by the profile files).
namespace DebugTools
{
}

namespace App.Achievements
{
}
