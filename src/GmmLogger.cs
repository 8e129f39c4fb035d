/*
 * Keeps an append-only file of GmmLogEntry objects written back to back with BinaryFormatter, plus
 * an in-memory list of entries read from it. Construction creates the file if it is missing, or
 * else drops entries older than 31 days. Write appends one entry per call and opens and closes the
 * file each time. The read methods set minDate and then ReadEntries refills the list, which
 * CullEntriesByDate writes back to the file only when the whole file was read. File access is
 * serialized by locking on the path string object.
 */
using System;
using System.Security.AccessControl;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace TormeRa
{
    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  Represents a logging system.
    /// </summary>
    //////////////////////////////////////////////////////////////////////////////
    class GmmLogger
    {
          private List<GmmLogEntry>     logEntries = null;
	      private string                path = null;
          private bool                  readComplete = false;

          // path is the file to be logged to
          public GmmLogger(string inPath)
          {
                path = inPath;

                // The list must exist before the cull below, because ReadEntries locks on this
                // list and fills it.
                logEntries = new List<GmmLogEntry>(128);

                // If the file doesn't exist we make an empty one
                lock (path)
                {
                    if (!File.Exists(path))
                    {
                        // The new file gets a single access rule that gives the Everyone group
                        // full control.
                        FileSecurity fSecurity = OSUtils.EveryoneAllowFullControl();

                        FileStream fs = File.Create(path, 512, FileOptions.None, fSecurity);
                        fs.Close();
                    }
                    else
                    {
                        // Keeps entries stamped no earlier than this moment minus 31 days; for
                        // example, a launch at noon keeps entries from noon 31 days back onward.
                        CullEntriesByDate(DateTime.Now - new TimeSpan(31, 0, 0, 0));
                    }
                };
          }
          
          public void Write(GmmLogEntry e)
          {
                FileStream          fs   = null;
                BinaryFormatter     bf;

                lock (path) 
                {
                    try
                    {
                        // Append opens the file for writing at its end, and creates the file if it
                        // was deleted after construction.
                        fs = new FileStream(path, FileMode.Append);
                        bf = new BinaryFormatter();
                        bf.Serialize(fs, e);
                        fs.Close();
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                };
          }

          public static void deleteLog(string argPath)
          {
                if (File.Exists(argPath))
                {
                    File.Delete(argPath);
                }
          }

          public void ReadAll()
          {
                minDate = DateTime.MinValue;
                ReadEntries();
          }

          public void ReadAllSinceDate(DateTime fromDate)
          {
                minDate = fromDate;
                ReadEntries();
          }

          private void ReadEntries()
          {
                lock (logEntries) 
                {
                    // The list is cleared first, so after a failed read it holds only the entries
                    // read before the failure.
                    logEntries.Clear();
                    readComplete = false;
                    FileStream fs = null;
                    BinaryFormatter bf;
                    GmmLogEntry e;
                    // The lock is reentrant on the same thread, so a call from CullEntriesByDate,
                    // which already holds lock(path), does not block here.
                    lock (path) 
                    {
                        try
                        {
                            fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            bf = new BinaryFormatter();
                            // The binder makes an entry of any other type throw, which ends the
                            // read in the catch below.
                            bf.Binder = new LogEntryBinder();

                            do
                            {
                                // note: we could compare this.minDate against the existing entries
                                // here and discard the ones we won't be using now, to reduce
                                // memory usage, rather than the CullEntriesByDate calls.
                                e = bf.Deserialize(fs) as GmmLogEntry;
                                if (e != null && ShouldInclude(e))
                                {
                                    logEntries.Add(e);
                                }
                            } while (fs.Position < fs.Length && e != null);
                            // This is true only when the loop reached the end of the file; an
                            // empty file throws on the first Deserialize and leaves it false.
                            readComplete = e != null;
                        }
                        catch (Exception)
                        {
                            // Means an empty file or an entry that could not be read
                        }
                        finally
                        {
                            if (fs != null)
                            {
                                fs.Close();
                            }
                        }
                    };
                };
          }

          private bool ShouldInclude(GmmLogEntry e)
          {
              // The comparison is strict, so an entry stamped exactly at minDate is kept.
              if (e.TimeStamp < minDate)
              {
                  return false;
              }

              // We might have other criteria (like GmmLogEntry.EntryType) so start with a bool.
              return true;
          }

          public void CullEntriesByDate(DateTime earliestToKeep)
          {
                lock (path)
                {
                    // Afterwards minDate stays at earliestToKeep, and logEntries holds just the
                    // kept entries.
                    ReadAllSinceDate(earliestToKeep);
                    if (!readComplete)
                    {
                        // rewriting only the entries read so far would lose those after them
                        return;
                    }

                    FileStream fs = null;
                    BinaryFormatter bf;

                    try
                    {
                        // Truncate requires the file to exist and empties it before the kept
                        // entries are written back in their original order.
                        fs = new FileStream(path, FileMode.Truncate, FileAccess.Write);
                        bf = new BinaryFormatter();

                        foreach (GmmLogEntry e in logEntries)
                        {
                            bf.Serialize(fs, e);
                        }
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                };
          }

          /// <summary>
          /// Returns the live list, which each read clears and refills, rather than a copy.
          /// </summary>
          public List<GmmLogEntry> Entries {
             get {
                return logEntries;
             }
          }

          private DateTime minDate = DateTime.MinValue;
          
          // The log holds only GmmLogEntry objects: no other type is created from the file
          private class LogEntryBinder : SerializationBinder
          {
              /// <summary>
              /// Matching uses the full type name alone; the assembly name is not checked.
              /// </summary>
              public override Type BindToType(string assemblyName, string typeName)
              {
                  if (typeName == typeof(GmmLogEntry).FullName)
                  {
                      return typeof(GmmLogEntry);
                  }
                  if (typeName == typeof(GmmLogEntry.EntryType).FullName)
                  {
                      return typeof(GmmLogEntry.EntryType);
                  }
                  // ReadEntries catches this exception and treats the read as incomplete.
                  throw new SerializationException("Unexpected type in the log: " + typeName);
              }
          }
    }
}
