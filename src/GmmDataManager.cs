using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TormeRa
{
    /// <summary>
    /// Front end for server calls. Each call builds a new request handler: account calls pass the
    /// logged-in user, and calls made before login pass null.
    /// </summary>
    public class GmmDataManager
    {
       
       GmmUser user;        
       GmmEmailAccountList emailAccounts;
       string serverErrorMessage;

       /// <summary>
       /// Raised after a category or primary address change has gone through on the server.
       /// </summary>
       public event System.EventHandler AccountInformationChanged;
       /// <summary>
       /// Raised after email account changes, and also after alternate address changes.
       /// </summary>
       public event System.EventHandler EmailAccountsChanged;

       public string getServerErrorMessage()
       {
            return serverErrorMessage;  
       }
       
       public GmmDataManager(GmmUser argUser)
       {
            user = argUser;           
       }

       // Get the username
       public string getUsername()
       {
            return user.username;
       }

       // Check password is correct
       public bool checkPassword(string argInput)
       {
            // Compares with the password held in memory, which modifyPassword keeps in step after
            // a change.
            return (argInput == user.password);           
       }
     
       public int getDefaultExpiration()
       {
          return Program.MySettings.DefaultExpiration;
       }

       public string getDefaultExpirationUnits()
       {
          return Program.MySettings.DefaultExpirationUnits; 
       }
       
       /// <summary>
       /// The settings are written to disk at once, so a failed save throws from here after the
       /// values have already changed in memory.
       /// </summary>
       public void setDefaultExpiration(int argValue, string argUnits)
       {
           Program.MySettings.DefaultExpiration = argValue;
           Program.MySettings.DefaultExpirationUnits = argUnits;

           // save settings to file
           Program.MySettings.Save();

       }

       // check with server if order number exists in our accounts database
       public static bool checkAccountExists(string argOrderNumber)
       {            
            // A null user is passed because these static calls run before anyone has logged in.
            GmmServerRequestHandler srh = getRequestHandler(null);            
            return srh.checkAccountExists(argOrderNumber);
       }
       
       // check with server if username exists in our accounts database
       public static bool checkUserExists(string argUsername)
       {
            GmmServerRequestHandler srh = getRequestHandler(null);
            return srh.checkUserExists(argUsername);
       }

       // send a 'new account' request to server
       public static void addUser(string argUsername, string argCredential, string argOrderNumber, string argPrimaryEmail)
       {
            GmmServerRequestHandler srh = getRequestHandler(null);
            srh.addUser(argUsername, argCredential, argOrderNumber, argPrimaryEmail);
       }

       // see if the user login details match what is kept on the server
       public static bool userLogin(string argUsername, string argCredential)
       {
            GmmServerRequestHandler srh = getRequestHandler(null);
            return srh.userLogin(argUsername, argCredential);            
       }
       
       // have the server reset the user password and email it to the primary email address
       public static void sendReminder(string argEmailAddress)
       {
            GmmServerRequestHandler srh = getRequestHandler(null);
            srh.sendReminder(argEmailAddress);
       }

       // get the client account details from the server
       public GmmAccount getAccountDetail()
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            GmmAccount retrievedAcct = srh.fetchAccountDetail();
            return retrievedAcct;              
       }

       // tells server to update the license for this cleint
       public void updateLicense(string argNewOrderNumber)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            srh.updateLicense(argNewOrderNumber);
       }

       
       // get a list of email accounts
       public GmmEmailAccountList getEmailAccounts(string argStatusCriteria, string argCategoryCriteria)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            // The fetched list also replaces the one kept in emailAccounts.
            emailAccounts = srh.fetchEmailAccountList(argStatusCriteria,argCategoryCriteria);
            return emailAccounts;
       }

       // get info about one specific email account
       public GmmEmailAccount getEmailAccountDetail(string argAccountName, string argAccountDomain)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            return srh.fetchEmailAccountDetail(argAccountName, argAccountDomain);
       }

       // send message to server telling it to add new email account
       public void addEmailAccount(GmmEmailAccount argNewAccount)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            // Logging and the change event come after the server call, so they happen only if it
            // did not throw. The logger swallows its own errors, so a failed log write never
            // reaches the caller.
            srh.addEmailAccount(argNewAccount);
           
            // write log file entry
            Program.Inst.EventLogger.LogAddEmailAccount(argNewAccount.name, argNewAccount.domain, argNewAccount.categoryName, argNewAccount.targetEmail);

            // broadcast change
            OnEmailAccountsChanged(EventArgs.Empty);
       }

       public void updateEmailAccount(GmmEmailAccount argAccount)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            srh.updateEmailAccount(argAccount);

            // broadcast change
            OnEmailAccountsChanged(EventArgs.Empty);        
       }
           
       // get list of domains
       public string[] getDomainNames()
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            List<string> domains = srh.fetchDomainList();                    
            // Copies the server list into a new array.
            return domains.ToArray();            
       }

       // get list of categories
       public string[] getCategoryNames()
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            List<string> cats = srh.fetchCategoryList();
            return cats.ToArray();            
       }
 
       // get list of target addresses
       public List<string> getTargetAddresses(bool argIncludeAccountEmail)
        {
            // The account email is removed and then added back only on request, so it appears at
            // most once. Remove drops only the first match, so a second copy from the server would
            // stay. Example: server list {b, acct, a} gives {a, b} with false and {a, acct, b}
            // with true.
            GmmServerRequestHandler srh = getRequestHandler(user);
            List<string> targetAddrs = srh.fetchReceivingAddressList();           
            // This is a second server round trip on the same handler.
            string accountEmail = srh.fetchAccountDetail().accountEmail;
            targetAddrs.Remove(accountEmail);
            if (argIncludeAccountEmail)
            {
                targetAddrs.Add(accountEmail);
            }
            targetAddrs.Sort();
            return targetAddrs;
        }
        
       //this values that the status filter can be, and the alternate addresses can be
       public string[] getStatusValues()
       {
            // A new array is built on each call, so callers may change it without affecting later
            // calls.
            string[] tmp = { "Active", "Disabled"};
            return tmp;
       }

       // updates the alt and primary addresses and categories
       public void modifyCategories(List<GmmEditTracker> argCategories)
       {
           GmmServerRequestHandler srh = getRequestHandler(user);
           srh.modifyCategories(argCategories);

           // broadcast change
           OnAccountInformationChanged(EventArgs.Empty);
       }

       // updates primary target email address
       public void modifyPrimaryAddress(GmmEditTracker argAddress)
       {
           GmmServerRequestHandler srh = getRequestHandler(user);
           srh.modifyPrimaryAddress(argAddress);

           // broadcast change
           OnAccountInformationChanged(EventArgs.Empty);
       }

       /// <summary>
       /// Unlike the other address changes, this raises EmailAccountsChanged rather than
       /// AccountInformationChanged.
       /// </summary>
       public void modifyAlternateAddresses(List<GmmEditTracker> argAddresses)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            srh.modifyAlternateAddresses(argAddresses);

            // broadcast change
            OnEmailAccountsChanged(EventArgs.Empty);        
       }

       // change the password (for a logged in user)            
       public void modifyPassword(string argNewPassword)
       {
            // tell the server to update the database
            GmmServerRequestHandler srh = getRequestHandler(user);
            // The in-memory copy changes only after the server call returns, so if the call
            // throws, checkPassword still accepts the old password.
            srh.modifyPassword(argNewPassword);
            
            // update the one stored in memory here
            user.password = argNewPassword;
       }

       // reset password via email request (user not logged in)
       public static void resetPassword(string argUsername, string argTempPassword, string argNewPassword)
       {
            GmmServerRequestHandler srh = getRequestHandler(null);
            srh.resetPassword(argUsername, argTempPassword, argNewPassword);
       }

       // send an email to someone   
       public void sendEmail(string argFrom, string argTo, string argSubject, string argMessage, string argAttachmentPath, string argAttachmentFile)
       {
            GmmServerRequestHandler srh = getRequestHandler(user);
            srh.sendEmail(argFrom, argTo, argSubject, argMessage, argAttachmentPath, argAttachmentFile);
       }

       // utility routines
       private static GmmServerRequestHandler getRequestHandler(GmmUser argUser)
       {
            // A fresh handler is made per call; none is cached or shared.
            return new GmmServerRequestHandler(argUser);
       }

       protected virtual void OnAccountInformationChanged(EventArgs e)
       {
            // Raises the event only when a handler is attached, because invoking a null delegate
            // throws.
            if (AccountInformationChanged != null)
                AccountInformationChanged(this, e);
       }

       protected virtual void OnEmailAccountsChanged(EventArgs e)
       {
           if (EmailAccountsChanged != null)
               EmailAccountsChanged(this, e);
       }

    };
}
