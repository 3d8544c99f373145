// Stand-in for the game's backend and its sign-in service: the tokens one sign-in or token refresh hands out.
namespace Server
{
    public sealed record IssuedTokens(string IdToken, string RefreshToken);
}
