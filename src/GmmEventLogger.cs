/*
 * Writes application events to the binary log through the inherited GmmLogger.Write, one
 * GmmLogEntry per call. Log and both LogException overloads let write failures reach the caller.
 * The four activity helpers swallow every exception, so a failed log write never interrupts the
 * operation being recorded.
 */
using System;

namespace TormeRa
{
    class GmmEventLogger : GmmLogger
    {  
      public GmmEventLogger(string argLogFilePath) : base(argLogFilePath)
      {
           // The base constructor has already created the file or culled old entries, so this
           // first entry lands after the entries that were kept.
           Log("Log opened");
      }

      public void Log(string msg)
      {
            GmmLogEntry newEntry = new GmmLogEntry(msg);
            Write(newEntry);             
      }

      public void LogException(GMMException ex)
      {            
            GmmLogEntry newEntry = new GmmLogEntry(GmmLogEntry.EntryType.Error, "TormeRa Exception: " + ex.Message);
            Write(newEntry);
      }

      /// <summary>
      /// The overload is picked by the argument's static type, so a GMMException held in an
      /// Exception variable is logged here with the plain Exception prefix.
      /// </summary>
      public void LogException(Exception ex)
      {
            GmmLogEntry newEntry = new GmmLogEntry(GmmLogEntry.EntryType.Error, "Exception: " + ex.Message);
            Write(newEntry);
      }

      public void LogSendEmail(string argFrom, string argTo)
      {
          try
          {
              GmmLogEntry entry = new GmmLogEntry(GmmLogEntry.EntryType.Application, "Sent email from " + argFrom + " to " + argTo);
              Write(entry);
          }
          catch (Exception)
          {                    
          }
      }

      public void LogAddEmailAccount(string argName, string argDomain, string argCategory, string argReceiveAddress)
      {
          try
          {
              GmmLogEntry entry = new GmmLogEntry(GmmLogEntry.EntryType.Application, "Created new email account: Name=" + argName + "@" + argDomain + "  Category=" + argCategory + "  Receiving address=" + argReceiveAddress);
              Write(entry);
          }
          catch (Exception)
          {
          }
      }

      public void LogChangePassword()
      {
          try
          {
              GmmLogEntry entry = new GmmLogEntry(GmmLogEntry.EntryType.Application, "Changed account password Name=");
              Write(entry);
          }
          catch (Exception)
          {
          }
      }

      public void LogUpgradeCheck(string argResult)
      {
          try
          {
              GmmLogEntry entry = new GmmLogEntry(GmmLogEntry.EntryType.Application, "Upgrade check performed - result=" + argResult);
              Write(entry);
          }
          catch (Exception)
          {
          }
      }
        
    }
}
