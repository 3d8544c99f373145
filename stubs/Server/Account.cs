// Stand-in for the game's backend and its sign-in service: one account that can sign in.
namespace Server
{
    public sealed record Account(string Email, string Password);
}
