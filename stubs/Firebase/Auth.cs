// Stand-in for the sign-in service: a signed-in user.
namespace Firebase.Auth
{
    public class FirebaseUser
    {
        public string UserId { get; private set; }
        public string DisplayName { get; private set; }

        // The stand-in's own constructor.
        public FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }
    }
}
