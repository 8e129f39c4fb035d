namespace TormeRa
{
    //Holds User Data as per its definition in the key store
    public class GmmUser
    {
        /// <summary>
        /// Both fields are public and plain, and both start as null.
        /// </summary>
        public string username;
        public string password;

        public GmmUser() {}
    }
}
