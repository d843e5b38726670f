// Stand-in for UnityEngine.Assertions.Assert (Unity engine): src/ only imports the namespace.
namespace UnityEngine.Assertions
{
    // Empty: no line of src/ calls a member.
    public static class Assert
    {
    }
}
