// Replacement for LitJson (outside code, not served): src/ only imports the namespace.
namespace FuzzNetJson.LitJson
{
    // Empty: the one `using FuzzNetJson.LitJson;` in src/ needs the namespace to exist, and no line calls a member.
    public static class JsonMapper
    {
    }
}
