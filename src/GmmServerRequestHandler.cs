using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using System.Net.Security;

namespace TormeRa
{
	/// <summary>
	/// Wraps each server action as an HTTP call. Every method rebuilds the shared webreq field and
	/// then sends it, so one instance must not run two calls at the same time.
	/// </summary>
	class GmmServerRequestHandler
	{
		//--------------------- Instance variables ---------------------
		private WebClient webreq;
		private GmmUser user;

		// ------------------ Instance methods -----------------------
		// construct a request handler
		public GmmServerRequestHandler(GmmUser argUser)
		{
			user = argUser;

			// validate certificates issued by the server
			ServicePointManager.ServerCertificateValidationCallback +=
				new RemoteCertificateValidationCallback(AcceptAllCertificatePolicy);
		}

		// policy for accepting certificates
		public static bool AcceptAllCertificatePolicy(object sender,
			X509Certificate certificate, X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			// Accepts a server certificate only when the platform reports no policy errors.
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		// check if account for an order number already exists
		// returns true if the account exists
		public Boolean checkAccountExists(string argOrderNumber)
		{
			// create new web client
			Boolean accountExists = false;
			// Uses a client without the stored user's credentials, because these lookups run
			// before any login.
			webreq = new WebClient();
			webreq.QueryString.Add("ordernumber", argOrderNumber);

			// send the request
			GmmServerResponse response = sendRequest("ordernumberUsed", false);

			// result 1 means account exists
			if (response.getResultCode() == 1)
			{
				// Result 1 means the order number is taken and 5 means it is free. Any other code
				// throws.
				accountExists = true;
			}
			else if (response.getResultCode() != 5)
			{
				throw new Exception(response.getMessage());
			}

			// returns false, if result is 5
			return accountExists;
		}

		// check if a username has already been used
		public Boolean checkUserExists(string argUsername)
		{
			// create new web client
			Boolean userExists = false;
			webreq = new WebClient();
			webreq.QueryString.Add("user", argUsername);
			webreq.QueryString.Add("suggest", "0");

			// send the request
			GmmServerResponse response = sendRequest("userExists", false);

			// result 5 means user exists
			if (response.getResultCode() == 5)
			{
				// The codes are the reverse of checkAccountExists: 5 means the name is taken and 1
				// means it is free.
				userExists = true;
			}
			else if (response.getResultCode() != 1)
			{
				throw new Exception(response.getMessage());
			};

			// returns false, if result is 1
			return userExists;
		}

		// add a new user account
		public void addUser(string argUsername, string argCredential, string argOrderNumber,
						    string argPrimaryEmail)
		{
			// create new web client
			webreq = new WebClient();
			webreq.QueryString.Add("user", argUsername);
			// The password is sent only as its lowercase MD5 hex string.
			webreq.QueryString.Add("password", CalculateMD5Hash(argCredential));
			webreq.QueryString.Add("ordernumber", argOrderNumber);
			webreq.QueryString.Add("email", argPrimaryEmail);

			// send the request
			sendRequest("userAdd", true);
		}

		// user LOGIN
		// returns TRUE for valid user, FALSE for invalid user
		public Boolean userLogin(string argUsername, string argCredential)
		{
			// create new web client
			webreq = new WebClient();
			webreq.QueryString.Add("user", argUsername);
			webreq.QueryString.Add("password", CalculateMD5Hash(argCredential));

			// send the request
			GmmServerResponse response = sendRequest("userLogin", false);
			int resultCode = response.getResultCode();
			// 1 is a valid login and 5 a rejected one. Any other code throws instead of returning
			// false.
			if (resultCode == 1)
			{
				return true;
			}
			else if (resultCode == 5)
			{
				return false;
			}
			else
			{
				throw new Exception(response.getMessage());
			}
		}

		// remind user of username and password
		public void sendReminder(string argEmailAddress)
		{
			// create new web client
			webreq = new WebClient();
			webreq.QueryString.Add("email", argEmailAddress);

			// send the request
			sendRequest("remindUser", true);
		}

		// retrieve account info for the current user
		public GmmAccount fetchAccountDetail()
		{			
			// get the user's account details
			GmmAccount thisAccount = null;
			openRequest();
			GmmServerResponse response = sendRequest("userDetails", true);
			response.extractLines();

			// extract the account email address
			List<string> detail = response.getLines();
			thisAccount = new GmmAccount();
			thisAccount.accountEmail = detail[1]; // line 1 contains account email

			return thisAccount;
		}

		// update the account license end date
		public void updateLicense(string argNewOrderNumber)
		{
			// set new license date
			openRequest();
			webreq.QueryString.Add("ordernumber", argNewOrderNumber);

			// send the reqest
			sendRequest("updateLicense", true);
		}

		// retrieve email list from server
		public GmmEmailAccountList fetchEmailAccountList(string argStatusCriteria, string argCategoryCriteria)
		{
			//create a new list
			GmmEmailAccountList accounts = new GmmEmailAccountList();

			openRequest();

			// form the request based on criteria given
			// by the user, if any
			string actionCode = "addressSearch";
			// With no criteria the full list is requested. If either criterion is set, the search
			// action is used with only the filters that were given.
			if (argStatusCriteria == null && argCategoryCriteria == null)
			{
				actionCode = "addressList";
			}
			else
			{
				if (argStatusCriteria != null)
				{
					if (argStatusCriteria.Equals("Active"))
					{
						webreq.QueryString.Add("expired", "0");
					}
					else // == "Expired"
					{
						// Any status other than "Active", not only "Expired", sends expired=1.
						webreq.QueryString.Add("expired", "1");
					}
				}
				if (argCategoryCriteria != null)
				{
					webreq.QueryString.Add("category", argCategoryCriteria);
				}
			}

			// send the request and obtain the results as a list
			GmmServerResponse response = sendRequest(actionCode, true);			
			response.extractLines();

			// create user-defined email addresses from the respose list
			for (int line = 1; line < response.getLineCount(); line++)
			{
				// get the fields from the next line
				string[] fields = response.parseLine(line);

				// split alias address into local and domain parts
				// add the address to the list				
				GmmEmailAccount thisAccount = new GmmEmailAccount();
				string emailAddress = fields[0];
				int pos = emailAddress.IndexOf('@');
				thisAccount.name = emailAddress.Substring(0, pos);
				thisAccount.domain = emailAddress.Substring(pos + 1);
				thisAccount.targetEmail = fields[1];
				// The server sends the literal "(null)" for an empty value. It is compared after
				// trimming and stored as a real null.
				if (fields[5] != null && fields[5].Trim() == "(null)")
				{
					thisAccount.categoryName = null;
				}
				else
				{
					thisAccount.categoryName = fields[5];
				}
				if (fields[3] != null && fields[3].Trim() == "(null)")
				{
					thisAccount.expirationDate = null;
				}
				else
				{
					thisAccount.expirationDate = fields[3];
				}
				// Only "0" means false. Any other value, such as "1", means true.
				if (fields[2].Trim() == "0")
				{
					thisAccount.forward = false;
				}
				else
				{
					thisAccount.forward = true;
				}
				if (fields[4].Trim() == "0")
				{
					thisAccount.expired = false;
				}
				else
				{
					thisAccount.expired = true;
				}
				accounts.Add(thisAccount);
			}

			return accounts;
		}

		// retrieve details for a given email account
		public GmmEmailAccount fetchEmailAccountDetail(string argAccountName, string argAccountDomain)
		{
			// create a new web request
			openRequest();
			webreq.QueryString.Add("address", argAccountName+"@"+argAccountDomain);

			// send the request and obtain the results as a list
			GmmServerResponse response = sendRequest("addressDetails", true);
			response.extractLines();
			List<string> emailAccountDetail = response.getLines();

			// check to make sure that the response is the right
			// size for a legit email account
			if (emailAccountDetail.Count < 4)
			{
				throw new Exception("Invalid response received from server");
			}

			// add the data to the current email address
			GmmEmailAccount emailAccount = new GmmEmailAccount();
			emailAccount.name = argAccountName;
			emailAccount.domain = argAccountDomain;
			emailAccount.targetEmail = emailAccountDetail[1];
			emailAccount.categoryName = emailAccountDetail[5];
			emailAccount.expirationDate = emailAccountDetail[3]; ;
			if (emailAccountDetail[2].Trim() == "0")
			{
				emailAccount.forward = false;
			}
			else
			{
				emailAccount.forward = true;
			}
			if (emailAccountDetail[4].Trim() == "0")
			{
				emailAccount.expired = false;
			}
			else
			{
				emailAccount.expired = true;
			}
			// The description is present only when the reply has more than eight lines. Here
			// "(null)" is matched without trimming.
			if (emailAccountDetail.Count > 8)
			{
				string description = emailAccountDetail[8];
				if (description == null || description.Equals("(null)"))
				{
					emailAccount.description = null;
				}
				else
				{
					emailAccount.description = emailAccountDetail[8];
				}
			}
			else
			{
				emailAccount.description = null;
			}
			emailAccount.dateLastSent = response.checkDateField(emailAccountDetail[6]);
			emailAccount.dateLastReceived = response.checkDateField(emailAccountDetail[7]);

			return emailAccount;		
		}

		// create a new email alias on the server
		public void addEmailAccount(GmmEmailAccount argAccount)
		{
			// create a new request
			openRequest();
			webreq.QueryString.Add("name", argAccount.name);
			webreq.QueryString.Add("domain", argAccount.domain);
			webreq.QueryString.Add("target", argAccount.targetEmail);
			webreq.QueryString.Add("forward", argAccount.forward ? "1" : "0");
			// When there is no expiration date the parameter is left out entirely.
			if (argAccount.expirationDate != null)
			{
				webreq.QueryString.Add("expiration", argAccount.expirationDate);
			}
			webreq.QueryString.Add("category", argAccount.categoryName);
			webreq.QueryString.Add("description", argAccount.description);

			// send the request
			sendRequest("addressCreate", true);
		}

		// edit an email account on server
		public void updateEmailAccount(GmmEmailAccount argAccount)
		{
			// create a new request
			openRequest();
			webreq.QueryString.Add("address", argAccount.name + "@" + argAccount.domain);
			webreq.QueryString.Add("target", argAccount.targetEmail);
			webreq.QueryString.Add("forward", argAccount.forward ? "1" : "0");
			// A value read back from the server may still hold the "(null)" marker, so it is
			// treated like a missing date.
			if (argAccount.expirationDate != null && !argAccount.expirationDate.Equals("(null)"))
			{
				webreq.QueryString.Add("expiration", argAccount.expirationDate);
			}
			webreq.QueryString.Add("category", argAccount.categoryName);
			webreq.QueryString.Add("description", argAccount.description);

			// send the request
			sendRequest("addressModify", true);
		}

		// fetch a list of user categories from server
		public List<string> fetchCategoryList()
		{
			// create list of strings to store categories
			List<string> categories = new List<string>();
			openRequest();

			// download user's category list and pass to the parser
			GmmServerResponse response = sendRequest("categoryList", true);
			response.extractLines();			

			// create user's list of categories from the respose list
			for (int line = 1; line < response.getLineCount(); line++)
			{
				// get the fields from the next line
				string[] fields = response.parseLine(line);
				categories.Add(fields[0]);	
			}
			return categories;	
		}

		// fetch a list of receiving addresses from server                               
		public List<string> fetchReceivingAddressList()
		{
			List<string> addresses = new List<string>();
			openRequest();

			// download user's receiving address list and pass to the parser
			GmmServerResponse response = sendRequest("targetList", true);
			response.extractLines();

			// create user's list of receiving address strings
			for (int line = 1; line < response.getLineCount(); line++)
			{
				// get the fields from the next line
				string[] fields = response.parseLine(line);
				addresses.Add(fields[0]);
			}
			return addresses;
		}

		// fetch a list of available email address domains
		public List<string> fetchDomainList()
		{
			List<string> domains = new List<string>();
			openRequest();

			// get the list of domains from the server
			GmmServerResponse response = sendRequest("domainList", true);
			// Domains come from the reply's message, not from its lines, and parseLine splits that
			// single string.
			string[] domainArray = response.parseLine(response.getMessage());
			for (int i = 0; i < domainArray.Length; i++)
			{
				domains.Add(domainArray[i]);
			}
			return domains;
		}

		// updated the modified categories on the server
		public void modifyCategories(List<GmmEditTracker> argCategories)
		{
			// Each changed entry is a separate request. A failure throws partway through, and
			// updates already sent stay applied.
			foreach (GmmEditTracker category in argCategories)
			{
				if (category.isChanged())
				{
					openRequest();
					webreq.QueryString.Add("category", category.originalValue);
					webreq.QueryString.Add("newcategory", category.newValue);
					sendRequest("categoryUpdate", true);
				}
			}
		}
		// updates the modified primary email on the server
		public void modifyPrimaryAddress(GmmEditTracker argAddress)
		{
			if (argAddress.isChanged())
			{
				openRequest();
				webreq.QueryString.Add("email", argAddress.newValue);
				sendRequest("userModify", true);
			}
		}

		// updates the modified alternate addresses on the server
		public void modifyAlternateAddresses(List<GmmEditTracker> argAddresses)
		{
			foreach (GmmEditTracker address in argAddresses)
			{
				if (address.isChanged())
				{
					openRequest();
					webreq.QueryString.Add("target", address.originalValue);
					webreq.QueryString.Add("newtarget", address.newValue);
					sendRequest("targetUpdate", true);
				}
			}
		}

		// updates the user's password on the server
		public void modifyPassword(string argNewPassword)
		{
			openRequest();
			webreq.QueryString.Add("newpassword", CalculateMD5Hash(argNewPassword));
			sendRequest("userModify", true);
		}

		// reset the password on the server
		public void resetPassword(string argUsername, string argTempPassword, string argNewPassword)
		{
			// Authenticates with the given name and temporary password instead of the stored user,
			// so openRequest cannot be used here.
			webreq = new WebClient();
			webreq.QueryString.Add("user", argUsername);
			webreq.QueryString.Add("password", CalculateMD5Hash(argTempPassword));
			webreq.QueryString.Add("newpassword", CalculateMD5Hash(argNewPassword));
			sendRequest("userModify", true);
		}

		// sends an outgoing email
		public void sendEmail(string argFrom, string argTo, string argSubject, string argMessage, string argAttachmentPath, string argAttachmentFile)
		{
			webreq = new WebClient();

			StringBuilder postData = new StringBuilder();
			// Sent as a POST body rather than a query string. The hash is hex, so it needs no URL
			// encoding.
			postData.Append("user=" + WebUtility.UrlEncode(user.username) + "&password=" + CalculateMD5Hash(user.password));
			postData.Append("&address=" + WebUtility.UrlEncode(argFrom));
			postData.Append("&to=" + WebUtility.UrlEncode(argTo));
			// The subject is left out when null. The message is always sent.
			if (argSubject != null)
			{
				postData.Append("&subject=" + WebUtility.UrlEncode(argSubject));
			}
			postData.Append("&message=" + WebUtility.UrlEncode(argMessage));
			if (argAttachmentPath != null)
			{
				using (FileStream tempFile = new FileStream(argAttachmentPath, FileMode.Open, FileAccess.Read))
				{
					Byte[] byteString = new Byte[tempFile.Length];
					tempFile.Read(byteString, 0, Convert.ToInt32(tempFile.Length));
					// Base64 with line breaks every 76 characters, then URL-encoded so the breaks
					// and '+' survive the form body.
					string strInfo = Convert.ToBase64String(byteString, Base64FormattingOptions.InsertLineBreaks);
					postData.Append("&filename=" + WebUtility.UrlEncode(argAttachmentFile));
					postData.Append("&attachment=" + WebUtility.UrlEncode(strInfo));
				}
			}
			// Every part has been URL-encoded, so the body is plain ASCII.
			byte[] data = Encoding.ASCII.GetBytes(postData.ToString());
			byte[] result = webreq.UploadData(Properties.Settings.Default.serverUrl + "send", "POST", data);
			string resultString = Encoding.ASCII.GetString(result);
			GmmServerResponse response = new GmmServerResponse("send", resultString);
			// Only result 1 counts as sent. Any other code throws with the server's message.
			if (response.getResultCode() != 1)
			{
				throw new Exception(response.getMessage());
			}
		}

		// prepare a new request
		private void openRequest()
		{
			// A new client on every request keeps query values from the previous call out of this
			// one.
			webreq = new WebClient();
			webreq.QueryString.Add("user", user.username);
			webreq.QueryString.Add("password", CalculateMD5Hash(user.password));
		}

		// send the previously created request and return
		// the response
		private GmmServerResponse sendRequest(string argActionCode, bool argCheckResult)
		{
			// Sends whatever query webreq holds at this moment, so openRequest or a new WebClient
			// must come right before. When argCheckResult is false, the caller must handle every
			// result code itself.
			string response = webreq.DownloadString(Properties.Settings.Default.serverUrl + argActionCode);
			GmmServerResponse serverResponse = new GmmServerResponse(argActionCode, response);
			if (argCheckResult && serverResponse.getResultCode() != 1)
			{
				throw new Exception(serverResponse.getMessage());
			}
			return serverResponse;
		}

		// calculate an MD5 hash for the given input
		public string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			// ASCII encoding turns any non-ASCII character into '?' before hashing, and the server
			// only ever sees the result.
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder strBuilder = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				strBuilder.Append(hash[i].ToString("X2"));
			}
			// Each byte becomes two uppercase hex digits, which are then lowercased. For example,
			// byte 0xAB becomes "ab", and the 16-byte hash becomes 32 characters.
			return strBuilder.ToString().ToLower();
		}
	}
}
