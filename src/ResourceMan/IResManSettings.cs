// The maker's ResourceMan settings, that the game gives: the folder that holds the themes' Resources.
namespace ResourceMan
{
    public interface IResManSettings
    {
        string GetResourcesRoot();
    }
}
