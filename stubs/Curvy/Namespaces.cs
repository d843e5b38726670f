// Stand-in for the namespaces Curvy, Curvy.Generator and Curvy.Controller: files import them and take nothing from them, and a namespace exists only with a type in it.
namespace Curvy
{
    public static class CurvyNamespace
    {
    }
}

namespace Curvy.Generator
{
    public static class GeneratorNamespace
    {
    }
}

namespace Curvy.Controller
{
    public static class ControllerNamespace
    {
    }
}
