// Stand-in for the game's backend and its sign-in service: one account (email, password, the user id derived from
// the email).
namespace Server
{
    public sealed record Account(string Email, string Password, string UserId);
}
