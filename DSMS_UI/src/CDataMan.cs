/*
 * Holds the state of one loaded mission archive and its weapon profiles for the UI, and raises
 * PropertyChanged for CurrentProfile whenever the selected profile's data changes. LoadFile opens
 * the zip and extracts the settings and mission entries into the working directory. ReadDSMS then
 * builds the loadout, and profiles are merged from the mission, the defaults and the Lua library
 * file. Menu handlers and setters edit the current profile and loadout. SaveFile works only after
 * a successful load and writes the settings back into the same archive and the library profiles
 * back to the library file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DSMS_Conf;

using Ionic.Zip;
using System.IO;
using System.ComponentModel;

namespace DSMS_UI
{
    class CDataMan: INotifyPropertyChanged
    {
        #region UI UpdateWorkAPI
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Passed by reference to ReadDSMS when a settings file was extracted.
        /// </summary>
        protected DSMS_Conf.CStores stores;
    protected CLoadOut mCurrentLoadout = new CLoadOut();
    protected string settingsFilePath;
    protected string missionFile;
    /// <summary>
    /// Set only by LoadFile when a loadout came from the mission settings or the defaults; SaveFile
    /// does nothing while it is false.
    /// </summary>
    protected bool bLoaded;
    /// <summary>
    /// True when the archive had no SETTINGS.lua entry, so SaveFile also writes the extracted
    /// mission file back before adding the settings entry.
    /// </summary>
    protected bool createSettings = true;
    /// <summary>
    /// Zip entry names use forward slashes, so this form is matched against the archive, while the
    /// backslash form below builds the path on disk.
    /// </summary>
    protected readonly string settingfilename = "DSMS/SETTINGS.lua";
    protected readonly string settingfilename2 = "DSMS\\SETTINGS.lua";
    protected CProfiles profs = new CProfiles();
    /// <summary>
    /// Use a library profile info for cp's and base it on that one
    /// </summary>
    public readonly string LibraryFile = "llib.xml";


    /// <summary>
    /// Captured once at construction; extraction writes to the working directory, so the two must
    /// match for settingsFilePath to name the extracted file.
    /// </summary>
    protected string dir = System.IO.Directory.GetCurrentDirectory();
    protected DSMS_Conf.ReadDSMS dsms;


    public CDataMan() {
        stores = new CStores();
    }

    public CLoadOut CurrentLoadOut
    {
        get { return mCurrentLoadout; }
    }
    public CProfile CurrentProfile
    {
        get { return profs.LastProfile; }
    }

    public string WeaponAtStation(int nStation)
    {
        if (nStation > 0 || nStation < 11)
            return null;
        return null;
    }

    private void CleanupFiles()
    {
        var tmpFiles = Directory.EnumerateFiles(dir, "*.tmp");

        foreach (var f in tmpFiles)
        {
            if (File.Exists(f))
                File.Delete(f);
        }

    }

    public bool LoadFile(ref string filename)
    {
        bool bRet = true;
        try
        {
            using (ZipFile zip = new ZipFile())
            {
                // Initialize reads an existing archive; a missing or unreadable file throws and
                // ends in the catch below.
                zip.Initialize(filename);
                // A mission without SETTINGS.lua must not reuse the settings of the one before.
                settingsFilePath = null;
                createSettings = true;
                if (zip.EntryFileNames.Contains(settingfilename))
                {
                    createSettings = false;
                    // Extract with no target directory writes the entry, with its DSMS folder,
                    // under the current directory, which gives this path.
                    settingsFilePath = dir + "\\" + settingfilename2;
                    //if the settings exists as a tmp, we might b in trouble try to remove
                    string tempsetting = settingsFilePath + ".tmp";
                    if (System.IO.File.Exists(tempsetting))
                        System.IO.File.Delete(tempsetting);

                    zip.ZipErrorAction = Ionic.Zip.ZipErrorAction.Skip;
                    zip[settingfilename].Extract(Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                    Console.WriteLine("File extracted to :{0}", settingsFilePath);
                }
                if (zip.EntryFileNames.Contains("mission"))
                {
                    // Any leftover mission.tmp is removed first, as for the settings file, before
                    // the mission entry is written to dir.
                    if (System.IO.File.Exists(dir + "\\mission.tmp"))
                        System.IO.File.Delete(dir + "\\mission.tmp");

                    zip["mission"].Extract(Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
                zip.Dispose();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            MessageBox.Show("Error, Could not load mission file, try again!");
            // Any failure while opening or extracting removes every *.tmp in dir and ends the
            // load, so the mission loaded before stays the one that is shown and saved.
            CleanupFiles();
            return false;
        }
        /*Load the settings if there are, if not use the defaults.*/
        try
        {

            // With no extracted settings, ReadDSMS starts from its own defaults instead of a file.
            if (settingsFilePath != null)
            {
                dsms = new ReadDSMS(ref stores, ref settingsFilePath);
            }
            else
            {
                dsms = new ReadDSMS();
            }

            // CurrentLoadout fills mCurrentLoadout from the settings; if that fails, the default
            // loadout in dir is tried, and profiles are loaded only when one of them succeeds.
            bLoaded = dsms.CurrentLoadout(ref mCurrentLoadout);
            if (!bLoaded)
            {
                //try loading hte default file;
                bLoaded = dsms.LoadDefaultLoadout(ref mCurrentLoadout, dir);
            }

            //load profiles if something was loaded
            if (bLoaded)
            {
                //load from this file
                dsms.GetProfiles(ref profs, false);
            }

            // Default profiles are added after those from the mission file; then every entry of
            // the Lua table profs in LibraryFile is added under its key name, with its raw value
            // as data, and marked as a library profile.
            if (bLoaded)
            {
                dsms.LoadDefaultProfiles(ref profs);

                try
                {
                    var Lua = new AluminumLua.LuaContext();
                    using (var LuaP = new AluminumLua.LuaParser(Lua, LibraryFile))
                    {
                        LuaP.Parse();
                        AluminumLua.LuaObject prof_lib = Lua.Variables["profs"];
                        foreach (var pair in prof_lib)
                        {
                            CProfile prof = new CProfile();
                            prof.LibraryProfile = true;
                            prof.Name = pair.Key.AsString(); ;
                            prof.data = pair.Value;
                            profs[prof.Name] = prof;
                        }
                    }
                }
                catch
                {
                    // A bad or missing library file only shows this message; the loadout and the
                    // other profiles stay loaded.
                    MessageBox.Show("Error, Could not load profiles from library");
                }

                // Each profile, library ones included, takes its HOF and laser code from the
                // loadout for its TypeCode and is marked as a mission profile when the loadout
                // needs it.
                foreach (CProfile p in profs)
                {
                    p.HOF = mCurrentLoadout.GetHOF(p.TypeCode).ToString();
                    p.LsCode = mCurrentLoadout.GetLsrCode(p.TypeCode).ToString();
                    p.MissionProfile = mCurrentLoadout.IsNeededProfile(p); 
                } 

                NotifyPropertyChanged("CurrentProfile");

            } 


        }
        catch 
        {
            //problem in loading a file
            bRet = false;
            // Clearing bLoaded keeps SaveFile from writing until a later load succeeds; unlike the
            // first catch, extracted files stay in place and missionFile keeps its old value.
            bLoaded = false;
        }

        //did we load ok ? if yes, remember the filename
        if (bRet)
            missionFile = filename;

        return bRet;                
    }

    

    /// <summary>
    /// Builds the settings Lua from profs and the loadout, stores it as SETTINGS.lua in
    /// missionFile, then rewrites LibraryFile; returns false without writing when nothing is
    /// loaded.
    /// </summary>
    public bool SaveFile()
    {
        bool bRet = false;
        if (bLoaded)
        {            
            //the actual loadout changes stored in profs
            string settings = "";


            dsms.Save(ref settings, dsms.SaveableLua(ref profs, ref mCurrentLoadout));

            //write it to the miz file too ;) first update existing or add SETTINGS.lua
            using (ZipFile zip = ZipFile.Read(missionFile))
            {
                // When the archive had no settings entry, the mission file extracted to dir is put
                // back at the archive root and saved before the settings entry is added.
                if (createSettings)
                {
                    zip.UpdateFile(dir + "\\mission", "");
                    zip.Save();
                }
                // UpdateEntry replaces an existing SETTINGS.lua entry or adds a new one.
                zip.UpdateEntry(settingfilename, settings);
                zip.Save();
            }
            bRet = true;

            //save the library profiles to a Lua file
            StreamWriter file = new StreamWriter(LibraryFile);
            file.WriteLine("profs=");
            file.WriteLine("{");
            // Only profiles flagged as library profiles are written, inside the Lua table profs
            // that LoadFile parses back.
            foreach (CProfile prof in profs)
            {
                if(prof.LibraryProfile)
                    file.WriteLine(prof.ToString());
            }
            file.WriteLine("}");
            file.Close();
        }
        return bRet;
    }


    /// <summary>
    /// Replaces the caller's menu with a new one that has an item for each profile, each wired to
    /// Profile_Click; WPNS OFF, compared ignoring case, is left out, and the result is always true.
    /// </summary>
    public bool FillProfileMenu(ref System.Windows.Controls.ContextMenu menu)
    {
        bool bRet = true;
            
        menu = new System.Windows.Controls.ContextMenu();
        foreach (CProfile prof in profs)
        {
            System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Click += new RoutedEventHandler(Profile_Click);
            menuItem.Header = prof.Name;
            //skip the WPNS OFF profile
            if (string.Compare(prof.Name, "WPNS OFF", true) != 0)
                menu.Items.Add(menuItem);

        }
        return bRet;
    }

    /// <summary>
    /// Looks up the clicked profile by the item's header text and raises CurrentProfile changed;
    /// marking the event handled stops it routing further up.
    /// </summary>
    void Profile_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = sender as MenuItem;
        string pname = mi.Header as string;

        CProfile p = profs[pname];

        NotifyPropertyChanged("CurrentProfile");
        e.Handled = true;
    }

    /// <summary>
    /// sender must be a MenuItem, since mi is used without a null check. val always gets the item's
    /// header; when the item's parent is a ContextMenu, that menu's Name picks the CurrentProfile
    /// field to set, and the part before its first underscore becomes labelname, so PROF7_CM gives
    /// PROF7.
    /// </summary>
    public void HandleProfileChanges(ref object sender, ref RoutedEventArgs e,
        ref string labelname,
        ref string val)
    {
        MenuItem mi = sender as MenuItem;
        ContextMenu pcm = mi.Parent as System.Windows.Controls.ContextMenu;

        string profilename = CurrentProfile.Name;
        val = mi.Header as string;

        //change the name of the label accordingly ;)
        if (pcm != null)
        {
            switch (pcm.Name)
            {
                case "PROF2_CM":
                    CurrentProfile.AutoLs = mi.Header as string;
                    break;
               case "PROF5_CM":
                    CurrentProfile.MinAlt = mi.Header as string;
                    break;
               case "PROF3_CM":
                    CurrentProfile.LsTime = mi.Header as string; 
                    break;
               case "PROF11_CM":
                    CurrentProfile.ReleaseMode = mi.Header as string;
                    break;
               case "PROF10_CM":
                    CurrentProfile.Fuzing = mi.Header as string;
                    break;
               case "PROF9_CM":
                    CurrentProfile.Feet = mi.Header as string;
                    break;
               case "PROF7_CM":
                    //quantity is changed
                    ushort newhof = ushort.Parse(mi.Header as string);
                    string weapontype = CurrentProfile.TypeCode;
                    mCurrentLoadout.SetHOF(ref weapontype, newhof);
                    CurrentProfile.HOF = mi.Header as string;
                    break;
                case "PROF8_CM":
                    //quantity is changed
                    CurrentProfile.Qty = mi.Header as string;

                    break;
            default:
                break;
            }

            int i = pcm.Name.IndexOf('_');
            // With no underscore, or one at index 0, labelname keeps the caller's value.
            if (i > 0)
            {
                labelname = pcm.Name.Substring(0, i);
            }

            e.Handled = true;

            NotifyPropertyChanged("CurrentProfile");
        }
    }


    /// <summary>
    /// dsms is set only by LoadFile, so a file must be loaded first. The copy is stored under
    /// newname and registered with dsms, and its item is appended to the given menu instead of
    /// rebuilding it.
    /// </summary>
    public bool CreateNewProfile(string newname, ref System.Windows.Controls.ContextMenu menu)
    {
        //clone the current profile
        CProfile newp = new CProfile(CurrentProfile); //a deep copy of the profile is made
        newp.Name = newname;

        //replace the name == ?a new profile should local replace the old version
        profs[newname] = newp;
        dsms.AddNewProfile(ref newp);

        System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
        menuItem.Click += new RoutedEventHandler(Profile_Click);
        menuItem.Header = newp.Name;
        menu.Items.Add(menuItem);

        return true;
    }

    /// <summary>
    /// Both flag setters change profs.LastProfile, the same object CurrentProfile returns, and then
    /// notify the UI.
    /// </summary>
    public void SetCurrentProfAsMissionProf(bool b)
    {
        profs.LastProfile.MissionProfile = b;
        NotifyPropertyChanged("CurrentProfile");
    }

    public void SetCurrentProfAsLibraryProf(bool b)
    {
        profs.LastProfile.LibraryProfile = b;
        NotifyPropertyChanged("CurrentProfile");

    }

    public void SetLsCode(string t)
    {
        ushort newCode = 1688;
        // TryParse overwrites newCode, so text that is not a number from 0 to 65535, such as
        // 70000, changes nothing; a valid code goes to the loadout for the weapon type and to the
        // profile.
        if (ushort.TryParse(t, out newCode))
        {
            string weapontype = profs.LastProfile.TypeCode;
            mCurrentLoadout.SetLsrCode(ref weapontype, newCode);
            profs.LastProfile.LsCode = t;
            NotifyPropertyChanged("CurrentProfile");
        }
    }
}

}
