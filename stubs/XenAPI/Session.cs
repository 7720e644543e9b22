// Stand-in for the XenServer SDK's XenAPI.Session: a plain stand-in of sign-in, which accepts any credentials.
namespace XenAPI
{
    public class Session
    {
        public Session(string url)
        {
        }

        /// <summary>
        /// Never fails, where the SDK throws on rejected credentials.
        /// </summary>
        public void login_with_password(string username, string password)
        {
        }
    }
}
