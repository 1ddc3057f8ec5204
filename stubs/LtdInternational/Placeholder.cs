// Replacement of LtdInternational: MainPage imports this namespace and uses nothing from it, so one
// empty placeholder type lets the import compile.
namespace LtdInternational
{
    internal class Placeholder
    {
    }
}
