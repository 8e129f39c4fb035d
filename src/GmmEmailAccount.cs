/*
 * Holds one email account's details as public fields, and is the object passed to and returned
 * from GmmDataManager's server request calls; its dates are kept as strings.
 */
namespace TormeRa
{
    /// <summary>
    ///  Represents a user's Email account
    /// </summary>
    public class GmmEmailAccount
    {
       public long  id;       
       public string  name;
       public string  domain;
       public string  categoryName;
       public string  targetEmail;
       public string  description;
       public string  expirationDate;
       public bool    expired;  
       public string  dateLastSent;  
       public string  dateLastReceived;  
       public bool    forward;
    };
    
}
