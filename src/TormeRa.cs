/*
 * Gathers shared application types: an exception that can carry a fixed message per error kind,
 * numeric help context ids, a parser for server replies and a list type for email accounts. A
 * server reply is read as a result code and a message split at the first comma. extractLines then
 * cuts the message into lines and parseLine cuts a line into comma-separated fields, so
 * extractLines must run before any of the line methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace TormeRa
{
    #region Exceptions
        /// <summary>
        /// Error stays at MiscError, the enum's first and so default value, unless the ErrorType
        /// constructor is used.
        /// </summary>
        class GMMException : Exception
        {
            public enum ErrorType { MiscError, NoError, InstanceAlreadyRunning, ScanManagerDoesntExist, UpdateManagerDoesntExist, LaunchedToQuit };

            #region Data Members
                ErrorType error;
                string myMsg = "";
            #endregion

            #region Constructors
                public GMMException()
                    : base()
                {
                }
                public GMMException(string msg)
                    : base(msg)
                {
                }
                /// <summary>
                /// Picks a fixed message for the error kind and calls the base constructor with no
                /// message; a value outside the enum leaves myMsg empty.
                /// </summary>
                public GMMException(GMMException.ErrorType type)
                {
                    error = type;
                    switch (type)
                    {
                        case ErrorType.NoError:
                            myMsg = "Operation was successful.";
                            break;
                        case ErrorType.MiscError:
                            myMsg = "Specifc error information is not available.";
                            break;
                        case ErrorType.InstanceAlreadyRunning:
                            myMsg = "The SpyCatcher application is already running.";
                            break;
                        case ErrorType.ScanManagerDoesntExist:
                            myMsg = "The spyware scan manager does not exist.";
                            break;
                        case ErrorType.UpdateManagerDoesntExist:
                            myMsg = "The database update manager does not exist.";
                            break;
                        case ErrorType.LaunchedToQuit:
                            myMsg = "Command line argument \"/q\" found; quitting application.";
                            break;
                    }
                }
            #endregion
            #region Public Properties
                /// <summary>
                /// Prefers the fixed message set by the ErrorType constructor; with the other
                /// constructors myMsg stays empty and the base exception's message is returned.
                /// </summary>
                public override string Message
                {
                    get
                    {
                        if (!String.IsNullOrEmpty(myMsg)) return myMsg;
                        return base.Message;
                    }
                }
                public ErrorType Error
                {
                    get
                    {
                        return error;
                    }
                }
            #endregion
        }
    #endregion
    #region Help Constants
        /// <summary>
        /// Tabs take ids 1 to 4 and dialogs 5 to 16; the tabs are listed in the same order as the
        /// navigation panel's page indexes 0 to 3.
        /// </summary>
        public class HelpContextID
        {
            // Tabs
            public const int SendEmailTab        = 1;
            public const int AccountsTab         = 2;
            public const int PreferencesTab      = 3;
            public const int AboutTab            = 4;
            // Dialogs
            public const int ChangePasswordDialog   = 5;
            public const int AddEmailAccountDialog  = 6;
            public const int CreateUserDialog       = 7;
            public const int EditAlternateAddressDialog = 8;
            public const int EditCategoriesDialog   = 9;
            public const int EditEmailAccountDialog = 10;
            public const int EditDefaultExpirationDialog = 11;
            public const int EditPrimaryAddressDialog = 12;
            public const int LicenseExtendDialog    = 13;
            public const int LicenseUnlockDialog    = 14;
            public const int ResetPasswordDialog    = 15;
            public const int RequestReminderDialog  = 16;
        }
    #endregion
    #region Response Parser
        class GmmServerResponse
        {
            #region Data Members
                string message;
                /// <summary>
                /// Stays -1 when the reply is null, blank, has no comma or starts with one; message
                /// then stays null.
                /// </summary>
                int resultCode = -1;
                System.Collections.Generic.List<string> lines;
            #endregion
            #region Constructor
                /// <summary>
                /// For example, "0,done\nline2" gives result code 0 and message "done\nline2"; the
                /// text before the first comma must be an integer, or int.Parse throws
                /// FormatException.
                /// </summary>
                public GmmServerResponse(string argActionCode, string argResponseText)
                {
                    if ((argResponseText != null) && (argResponseText.Trim().Length > 0))
                    {
                        int firstComma = argResponseText.IndexOf(',');
                        if (firstComma > 0)
                        {
                            resultCode = int.Parse(argResponseText.Substring(0, firstComma));
                            // Trim drops surrounding whitespace, including a trailing line break,
                            // so extractLines normally sees no empty last line.
                            message = argResponseText.Substring(firstComma + 1).Trim();
                        }
                    }
                }
            #endregion
            #region Public Properties
                public int getResultCode()
                {
                    return resultCode;
                }
                public string getMessage()
                {
                    return message;
                }
                /// <summary>
                /// lines is null until extractLines has run, so this and the other line accessors
                /// depend on that call coming first.
                /// </summary>
                public int getLineCount()
                {
                    return lines.Count;
                }
                public System.Collections.Generic.List<string> getLines()
                {
                    return this.lines;
                }
            #endregion

            /// <summary>
            /// Rebuilds lines on each call. For example, message "a\n(null)\n\nb" gives "a", null,
            /// "" and "b"; msg.Length fails on a message that the constructor left null.
            /// </summary>
            public void extractLines()
            {
                this.lines = new System.Collections.Generic.List<string>();

                string msg = this.message;

                int index = -1;

                while (msg.Length > 0)
                {
                    index = msg.IndexOf('\n');
                    if (index == -1)
                    {
                        // Only pieces ending in a line break are checked for the "(null)" marker;
                        // this final piece is kept as written.
                        this.lines.Add(msg); // last line has no line break
                        break;
                    }
                    else
                    {
                        string temp = msg.Substring(0, index);
                        // Respect the server's NULL lines
                        if (temp.Equals("(null)"))
                        {
                            this.lines.Add(null);
                        }
                        else
                        {
                            this.lines.Add(temp);
                        }
                        msg = msg.Substring(index + 1);
                    }
                }
            }
            public string[] parseLine(int argIndex)
            {
                // Throws for an index outside lines, and a null entry from a "(null)" line cannot
                // be split by the string overload.
                return parseLine(this.lines[argIndex]);
            }
            public string[] parseLine(string argLine)
            {
                char [] delimit = new char[1];
                delimit[0] = ',';

                // A plain split with no quoting: "a,,b" yields "a", "" and "b", and a field that
                // contains a comma is broken in two.
                return argLine.Split(delimit);
            }

            /// GM check if a database date field is set
            //
            // MySQL returns this string as the default when
            // the DATE IS NULL on a returned table.  It's not
            // a documented constant, so don't let it get past
            // this unit boundary.
            //
            public string checkDateField(string argFieldValue)
            {
                // Null and any value starting with the all-zero date come back as null; every
                // other string is returned unchanged.
                if ((argFieldValue != null) &&
                    !argFieldValue.StartsWith("0000-00-00"))
                {
                    return argFieldValue;
                }
                return null;
            }
        }
    #endregion
    /// <summary>
    /// Adds no members, so it behaves exactly as a List of GmmEmailAccount under its own type name.
    /// </summary>
    public class GmmEmailAccountList : System.Collections.Generic.List<GmmEmailAccount>
    {
    }
}
