/*
 * Stores user preferences in a small binary file. The file holds two 32-bit header values, then
 * the fields in a fixed order, with strings length-prefixed in UTF-8 and each date stored as six
 * integers. Save writes that layout and Load(BinaryReader) reads it back in the same order, so any
 * field that is added or moved must be changed in both. The path constructor creates the file from
 * defaults when it is missing and then loads it; the parameterless constructor gives an in-memory
 * object whose Save and Load do nothing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Text;

namespace TormeRa
{
   /// <summary>
   ///  Represents a user's settings.
   /// </summary>
    class GmmSettings
    {
        // Constants
        const uint signature = 0x474D4D31; // 'GMM1'
        const uint currentVersion = 1;

        // data members
        private string path;
        /// <summary>
        /// These initial values are what a new file gets, and what remains for any field that a
        /// short read never reaches.
        /// </summary>
        private bool showWelcomeScreen = true;
        private bool autoUpdateApp = true;
        private DateTime logFileLastCull = DateTime.MinValue;
        private DateTime licenseLastWarnDate = DateTime.MinValue;
        private int defaultExpiration = 30;
        private string defaultExpirationUnits = "days";

        // nothing to save and restore
        public GmmSettings()
        {
            path = null;
        }

       // file doesn't have to exist
        public GmmSettings(string inPath)
        {
            path = inPath;

            // If the file doesn't exist we make an empty one
            lock (path)
            {
                // Writing the defaults first means Load always has a file to open.
                if (!File.Exists(path))
                {
                    Save();
                }

                try
                {
                    // Load(BinaryReader) swallows its own read errors, so only a failure to open
                    // the file or read the header comes here. The current values, defaults
                    // included, are then written over the file.
                    Load();
                }
                catch (Exception)
                {
                    Save();
                }
            }
        }

        public void Save()
        {
            if (path == null)
            {
                return;
            }

            FileStream fs = null;
            BinaryWriter bw = null;

            try
            {
                // FileMode.Create overwrites any existing file, and FileShare.None keeps others
                // out while writing. A newly created file gets the Everyone full-control rule.
                fs = new FileStream(path, FileMode.Create, FileSystemRights.FullControl, FileShare.None, 512, FileOptions.None, OSUtils.EveryoneAllowFullControl());
                bw = new BinaryWriter(fs, Encoding.UTF8);

                bw.Write(signature);
                bw.Write(currentVersion);

                bw.Write(showWelcomeScreen);
                bw.Write(autoUpdateApp);
                bw.Write(defaultExpiration);
                // BinaryWriter prefixes the string with its byte length, which ReadString uses to
                // read it back.
                bw.Write(defaultExpirationUnits);

                // last culls
                bw.Write(logFileLastCull.Year);
                // Milliseconds are not stored. DateTime.MinValue is written as 1,1,1,0,0,0 and
                // reads back as MinValue.
                bw.Write(logFileLastCull.Month);
                bw.Write(logFileLastCull.Day);
                bw.Write(logFileLastCull.Hour);
                bw.Write(logFileLastCull.Minute);
                bw.Write(logFileLastCull.Second);

                bw.Write(licenseLastWarnDate.Year);
                bw.Write(licenseLastWarnDate.Month);
                bw.Write(licenseLastWarnDate.Day);
                bw.Write(licenseLastWarnDate.Hour);
                bw.Write(licenseLastWarnDate.Minute);
                bw.Write(licenseLastWarnDate.Second);
            }
            catch (Exception e)
            {
                // The original error is kept as the inner exception; Program.InitMySettings
                // catches this exception and falls back to defaults.
                throw new Exception("Failed to save custom settings. ", e);
            }
            finally
            {
                // Closing the writer also closes the stream, so the stream is closed directly only
                // when the writer was never created.
                if (bw != null)
                {
                    bw.Close();
                }
                else if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public void Load()
        {
            if (path == null)
            {
                return;
            }

            // Taking the same path lock again inside the constructor is allowed, because the lock
            // is reentrant on the same thread.
            lock (path)
            {
                FileStream       fs = null;
                BinaryReader     br = null;

                try
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs, Encoding.UTF8);

                    uint sig = br.ReadUInt32();        // 'GMM1'
                    uint version = br.ReadUInt32();

                    Load(br);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to load custom settings. ", e);
                }
                finally
                {
                    if (br != null)
                    {
                        br.Close();
                    }
                    else if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Used when Program runs with /u; a missing file is ignored.
        /// </summary>
        public static void deleteFile(string argPath)
        {
            if (File.Exists(argPath))
            {
                File.Delete(argPath);
            }
        }

        /// <summary>
        /// Reads in exactly the order that Save writes. Any failure stops the read at that point;
        /// for example, if the file ends after defaultExpiration, the units and both dates keep
        /// their initial values.
        /// </summary>
        private void Load(BinaryReader br)
        {
            try
            {
                showWelcomeScreen = br.ReadBoolean();
                autoUpdateApp = br.ReadBoolean();
                defaultExpiration = br.ReadInt32();
                defaultExpirationUnits = br.ReadString();

                logFileLastCull = new DateTime(br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32());
                
                // An out-of-range part, such as a month of 13, makes the DateTime constructor
                // throw, and the catch below leaves this field unchanged.
                licenseLastWarnDate = new DateTime(br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32(), 
                                               br.ReadInt32());
            }
            catch (Exception)
            {
                // Means an invalid read or end of file
			}
        }

        /// <summary>
        /// Setters change only the in-memory values; a change persists once Save is called, as
        /// GmmDataManager.setDefaultExpiration and Program do.
        /// </summary>
        public bool ShowWelcomeScreen
        {
            get
            {
               return showWelcomeScreen;
            }
            set
            {
               showWelcomeScreen = value;
            }
        }
        
        public bool AutoUpdateApp
        {
            get
            {
               return autoUpdateApp;
            }
            set
            {
               autoUpdateApp = value;
            }
        }

        public DateTime LogFileLastCull
        {
            get
            {
                return logFileLastCull;
            }
            set
            {
                logFileLastCull = value;
            }
        }

        public int DefaultExpiration
        {
            get
            {
                return defaultExpiration;                
            }
            set
            {
                defaultExpiration = value;
            }
        }
        
        public string DefaultExpirationUnits
        {
            get
            {
                return defaultExpirationUnits;
            }
            set
            {
                defaultExpirationUnits = value;
            }
        }
        
        public DateTime LicenseLastWarnDate
        {
            get
            {
                return licenseLastWarnDate;
            }
            set
            {
                licenseLastWarnDate = value;
            }
        }
    }
}
