// Stand-in for the PlayFab SDK's JSON helper (PlayFab.Json): only the namespace, which the game imports.
namespace PlayFab.Json
{
    public static class PlayFabSimpleJson
    {
    }
}
