// Stand-in for the MyGamez SDK (MyGamez.SDK, outside code, not served): src/ only imports the namespace.
namespace MyGamez.SDK
{
    // Empty: the one `using MyGamez.SDK;` in src/ needs the namespace to exist, and no line calls the SDK.
    public static class MyGamezSDK
    {
    }
}
