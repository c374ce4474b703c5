/*
 * Drives a loadout editor window laid out as twenty OSB buttons. OSB1 opens a .miz file through
 * CDataMan, then fills the station labels and the PROF6 context menu from the loaded data. Most
 * later actions check bMissionLoaded, and several handlers refresh WPF bindings by hand after
 * CDataMan changes its state. The PROF61 text box serves both profile creation and SetLsCode
 * entry, and bLsrCodeEdit decides which one runs on Return. The constructor starts an asynchronous
 * version check whose callback compares the assembly version with the reported one and offers a
 * download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections;
using System.Windows.Controls.Primitives;

using Microsoft.Win32;
using System.Reflection;
using System.Drawing.Imaging;
using System.Xml.XPath;
using System.IO;
using DSMS_Conf;

namespace DSMS_UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Built in OnLoaded from a packed resource and shared by OSB1 through OSB20; it is null
        /// until the window has loaded.
        /// </summary>
        System.Windows.Input.Cursor curGreen;
        /// <summary>
        /// Set true only when LoadFile succeeds; nothing in this class sets it back to false.
        /// </summary>
        bool bMissionLoaded ;
        /// <summary>
        /// Taken from the window resources, so the XAML bindings and this code work on the same
        /// CDataMan instance.
        /// </summary>
        CDataMan dataman;
        /// <summary>
        /// Passed by ref to LoadFile, so afterwards it holds whatever value LoadFile leaves in it.
        /// </summary>
        string strLoadedMissionFileName;
        SelectionStrip strip;
        /// <summary>
        /// Built by FillProfileMenu and extended by CreateNewProfile, both through ref, then
        /// attached to PROF6.
        /// </summary>
        ContextMenu profileMenu;
        /// <summary>
        /// Chooses what Return in PROF61 does: true sends the text to SetLsCode and PROF1, false
        /// creates a new profile. OSB14_Click clears it, and a right click on PROF1 sets it after
        /// that call.
        /// </summary>
        bool bLsrCodeEdit;
        private UpdateCheck.UpdateSource updater = new UpdateCheck.UpdateSource();
        System.Version myVer = null;
        public MainWindow()
        {
            // The DataManager resource is looked up only after InitializeComponent, because that
            // call loads the XAML that declares it.
            InitializeComponent();
            dataman = this.FindResource("DataManager") as CDataMan;

            System.Reflection.AssemblyName a = System.Reflection.Assembly.GetExecutingAssembly().GetName();

            myVer = a.Version;
            Console.WriteLine("Version: Build{0}", myVer.Build);
            // The callback is assigned before the check starts, so a quick completion still
            // reaches UpdateCallback.
            updater.completecallback = new UpdateCheck.UpdateSource.CompleteCallback(UpdateCallback);

            updater.CheckLatestVersionAsync();
        }
        #region UI_Handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MainWindow.IconToImageSourceConverter itisc = new MainWindow.IconToImageSourceConverter();

            // The embedded icon is converted to a WPF ImageSource through the nested converter.
            this.Icon = itisc.Convert(DSMS_UI.Resources.Resources.dsms, null, null, null) as ImageSource;
            
            System.IO.Stream stream0 = System.Windows.Application.GetResourceStream(new Uri("Resources/Green.cur", UriKind.Relative)).Stream;

            curGreen = new System.Windows.Input.Cursor(stream0);
            stream0.Close();
            // The same cursor instance goes on all twenty buttons.
            this.OSB1.Cursor = curGreen;
            this.OSB2.Cursor = curGreen;
            this.OSB3.Cursor = curGreen;
            this.OSB4.Cursor = curGreen;
            this.OSB5.Cursor = curGreen;
            this.OSB6.Cursor = curGreen;
            this.OSB7.Cursor = curGreen;
            this.OSB8.Cursor = curGreen;
            this.OSB9.Cursor = curGreen;
            this.OSB10.Cursor = curGreen;
            this.OSB11.Cursor = curGreen;
            this.OSB12.Cursor = curGreen;
            this.OSB13.Cursor = curGreen;
            this.OSB14.Cursor = curGreen;
            this.OSB15.Cursor = curGreen;
            this.OSB16.Cursor = curGreen;
            this.OSB17.Cursor = curGreen;
            this.OSB18.Cursor = curGreen;
            this.OSB19.Cursor = curGreen;
            this.OSB20.Cursor = curGreen;

            this.strip = new SelectionStrip(this);


        }

        private void Grid_MouseMove_1(object sender, MouseEventArgs e)
        {            
            // Holding the left button outside InnerGrid drags the whole window; over InnerGrid the
            // move is ignored, so the station labels keep their own mouse handling.
            if (!InnerGrid.IsMouseOver && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove(); // Yeah Baby
            }
        }
        /// <summary>
        /// Pairs a station's weapon-name Label with its count TextBlock; Valid is true only when
        /// both were found.
        /// </summary>
        private struct LabelPair
        {
            public Label WpnDisp;
            public TextBlock WpnCount;
            public bool Valid
            {
                get
                {
                    if (WpnCount != null && WpnDisp != null)
                        return true;
                    else
                        return false;
                }
            }
        }
        private void InnerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // This is no longer neccessary.
        }
        
        private void OSB1_Click(object sender, RoutedEventArgs e) // Mission is handeled here
        {
            
            // The file dialog opens only while TopMenu1 shows the resource caption. Otherwise, if
            // a mission is already loaded, the click only redraws it.
            if (this.TopMenu1.Content as string == DSMS_UI.Resources.Resources.TopMenu1Str)//find mission
            {

                OpenFileDialog OFD = new OpenFileDialog();
                OFD.Filter = "DCS Mission (.miz)|*.miz";                
                if (OFD.ShowDialog()==true)
                {
                    strLoadedMissionFileName = OFD.FileName;
                    // A cancelled dialog changes nothing. If a load fails after an earlier
                    // success, the flag stays true and the old data is redrawn.
                    if (strLoadedMissionFileName != null && dataman.LoadFile(ref strLoadedMissionFileName))
                        bMissionLoaded = true;
                }

            }

            // If the mission loaded after this point we want to change the view.
            if (bMissionLoaded == true)
            {
                DisplayCurrentLoad();
                // The profile menu is rebuilt on every click once a mission is loaded.
                if (dataman.FillProfileMenu(ref profileMenu))
                {
                    PROF6.ContextMenu = profileMenu;
                }                    
            }
        }

        private bool DisplayCurrentLoad()
        {
            if (bMissionLoaded == true && dataman.CurrentLoadOut != null && dataman.CurrentLoadOut.Loaded == true)
            {
                // UI stations are numbered 1 to 11, data stations 0 to 10. For example, i = 0
                // fills STN1 and STN1C from data station 0. Stations whose controls are missing
                // are skipped.
                for (int i = 0; i < 11; ++i )
                {
                    LabelPair l = GetLabelFromStation(i+1);
                    if (l.Valid)
                    {
                        l.WpnDisp.Content = dataman.CurrentLoadOut.GetStationWeaponName((UInt16)i);
                        l.WpnCount.Text = dataman.CurrentLoadOut.GetWeaponCountAsString((UInt16)i);
                    }
                }

            }
            // Always returns true, whether or not anything was drawn.
            return true;
         
        }

        private void OSB5_Click(object sender, RoutedEventArgs e) // Profiles Tab is handled here
        {
            if (bMissionLoaded)
            {
                DisplayProfiles();
            }
        }
     


        private void OSB11_Click(object sender, RoutedEventArgs e)
        {            
            if (this.BottomMenu2.Content as string == DSMS_UI.Resources.Resources.BottomMenu2Str)
            {
                this.Close();
            }
        }

        private void Label_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            
            int iStn =0;
            // Only Label senders are handled. The station number comes from the control name, for
            // example "STN7" gives 7, and is written to the console.
            Control c = sender as Control;
            if (c != null && c is Label)
            {
                iStn = GetStationFromLabel(c.Name);
                Console.WriteLine("Station {0} Clicked", iStn);

                switch (iStn)
                {
                    case 1:
                        {

                            break;
                        }
                    case 2:
                        {

                            break;
                        }
                    case 3:
                        {

                            break;
                        }
                    case 4:
                        {

                            break;
                        }
                    case 5:
                        {

                            break;
                        }
                }

            }
        }

        private int GetStationFromLabel(string l)
        {
            // Drops the first three characters and parses the rest, so "STN10" gives 10. "STN1C",
            // names of three characters or fewer, and any other parse failure all give 0.
            if (l.Length > 3)
            {
                try
                {
                    return Int16.Parse(l.Substring(3));
                }
                catch
                {
                }
                
     
            }
            return 0;
        }

        private LabelPair GetLabelFromStation(int i)
        {
            LabelPair pair = new LabelPair();
            String StationName = "STN" + i.ToString();
            String StationCountName = "STN"+ i.ToString()+"C";
            // The weapon label is searched only among InnerGrid's direct logical children and must
            // be exactly of type Label. The count TextBlock is found by name anywhere in the
            // window's namescope.
            IEnumerable children = LogicalTreeHelper.GetChildren(this.InnerGrid);
            foreach (FrameworkElement e in children)
            {
                if (e.GetType() == typeof(Label))
                {
                    if (e.Name == StationName)
                    {
                        pair.WpnDisp = e as Label;
                    }
                }
            }
            pair.WpnCount = this.FindName(StationCountName) as TextBlock;      
            return pair;
 
        }
        #endregion

        /// <summary>
        /// Swaps InnerGrid and InnerGrid2. It returns true only when switching to InnerGrid2, the
        /// profile view, and false when switching back.
        /// </summary>
        private bool DisplayProfiles()
        {
            bool rslt = false;
            if (this.InnerGrid.Visibility == Visibility.Visible)
            {
                this.InnerGrid.Visibility = Visibility.Hidden;
                this.InnerGrid2.Visibility = Visibility.Visible;
                rslt = true;
            }
            else
            {
                this.InnerGrid.Visibility = Visibility.Visible;
                this.InnerGrid2.Visibility = Visibility.Hidden;
            }
            return rslt;
        }

        private void OSB2_Click(object sender, RoutedEventArgs e) //Tasks
        {
            // Runs the same view toggle as OSB5.
            if (bMissionLoaded)
            {
                DisplayProfiles();
            }
            
        }
        private void OSB3_Click(object sender, RoutedEventArgs e) //Base
        {
 

        }
        #region Menu Handlers
 
        private void MenuItem_Click_Profs(object sender, RoutedEventArgs e)
        {
            String labelname = "";
            String val = "";
            // The data manager reports, through labelname, the name of the label it changed. Its
            // content binding is refreshed by hand because it does not update on its own.
            dataman.HandleProfileChanges(ref sender, ref e, ref labelname, ref val);
            
            // When the returned name matches no Label, no binding is refreshed.
            Label l = FindName(labelname) as Label;
            if (l != null)
            {
                BindingExpression b = l.GetBindingExpression(Label.ContentProperty);
                if (b != null)
                    b.UpdateTarget();
            }
        }

        #endregion

        private void OSB15_Click(object sender, RoutedEventArgs e) //Save Mission
        {
            // Saves through CDataMan without checking bMissionLoaded here.
            dataman.SaveFile();
        }

        private void OSB14_Click(object sender, RoutedEventArgs e) //Rename
        {
            // Acts only while the profile view is shown. It puts PROF61 into profile-name mode,
            // shows it, and places the caret at the start if focus succeeds.
            if (InnerGrid2.Visibility == Visibility.Visible)
            {
                bLsrCodeEdit = false;
                this.PROF61.Visibility = Visibility.Visible;
                if (this.PROF61.Focus())
                    this.PROF61.Select(0, 0);
                
            }
        }

        private void CheckMission_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            
            // Flips the flag from the current profile's present value, then refreshes the
            // Rectangle fill binding by hand so the check box shows the new state.
            dataman.SetCurrentProfAsMissionProf(!dataman.CurrentProfile.MissionProfile);
            BindingExpression n = CheckMission.GetBindingExpression(Rectangle.FillProperty);
            if (n != null)
                n.UpdateTarget();
 
        }

        private void CheckLib_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            
            // Same pattern as the mission check, applied to the library flag.
            dataman.SetCurrentProfAsLibraryProf(!dataman.CurrentProfile.LibraryProfile);
            BindingExpression n = CheckLib.GetBindingExpression(Rectangle.FillProperty);
            if (n != null)
                n.UpdateTarget();
            
        }


        private void OSB12_Click(object sender, RoutedEventArgs e)
        {
            // Opens the download page in the system's default handler.
            System.Diagnostics.Process.Start("https://downloads.example/dsms");
        }

        private void PROF61_KeyUp_1(object sender, KeyEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t != null)
            {
                // Return and Escape both hide the box, but only Return applies the text; Escape
                // discards it. The text is never cleared, so the next edit starts with the old
                // value.
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    t.Visibility = Visibility.Hidden;
                }
                if (e.Key == Key.Return)
                {
                    if (bLsrCodeEdit)
                    {
                        dataman.SetLsCode(t.Text);
                        PROF1.Content = t.Text;
                    }
                    else
                        dataman.CreateNewProfile(t.Text, ref profileMenu);

                }
            }
        }

        private void PROF1_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // The order matters: OSB14_Click resets the flag to false first, and this line then
            // sets it to true. If the profile view is hidden, the box stays hidden but the flag is
            // still set.
            OSB14_Click(sender, e); // Handles same as profile rename.
            bLsrCodeEdit = true;
            
        }

        /// <summary>
        /// Converts a System.Drawing.Icon into a WPF BitmapImage by saving its bitmap as PNG into a
        /// memory stream and decoding that stream.
        /// </summary>
        internal class IconToImageSourceConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                System.Drawing.Icon icon = value as System.Drawing.Icon;
                System.Drawing.Bitmap myBitmap = icon.ToBitmap();
                MemoryStream ms = new MemoryStream();

                myBitmap.Save(ms, ImageFormat.Png);
                myBitmap.Dispose();

                // The stream is rewound after Save, so the decoder reads the PNG from its first
                // byte.
                ms.Position = 0;
                System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.StreamSource = ms;
                bi.EndInit();

                return bi;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Only one-way conversion is supported.
                throw new NotSupportedException();
            }
        }

        private void UpdateCallback()
        {
            if (myVer.ToString().CompareTo(updater.Version) != 0)
            {
                MessageBoxResult result =
                                    MessageBox.Show(
                                        "New update available, download?",
                                        "DSMS Update",
                                        MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start("https://downloads.example/dsms");
                    
                }
            }
        }
    }
}
