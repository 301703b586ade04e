using System;

namespace BravoNo.Networking
{
    /// The signed-in account, kept encrypted in the persistent "user" file by RemoteUserManager.
    [Serializable]
    public class Credential
    {
        public string username;
        public string email;
        public string password;
        public bool isAdmin;

        public Credential(string username, string email, string password, bool isAdmin)
        {
            this.username = username;
            this.email = email;
            this.password = password;
            this.isAdmin = isAdmin;
        }
    }
}
