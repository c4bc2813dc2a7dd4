/*
 * Holds three independent pieces of shared code. Filter is a serializable description of one scan
 * filter (by file name, folder, date, attributes or size). Its Filter_Name getter builds a
 * localized summary from Translator constants, and its static converters turn any value's text
 * into its enums. USBWorker, once started, polls WMI every three seconds for USB controller device
 * arrivals and removals; on arrival it maps USB disks to drive letters and raises DriveInserted
 * once per matching volume. Settings keeps application options in static fields backed by a
 * registry key under the current user, written by Save and read by Load.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;
using System.IO;
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common {
	//fileter of handle rescanning
	[ Serializable ]public class Filter {

		/// <summary>
		/// Parses value's text case-insensitively into a filter_Type, so "Folder" and "FOLDER" both
		/// give folder and a numeric text such as "2" gives dateTime; null, empty or unknown text
		/// falls into the catch and yields file.
		/// </summary>
		public static filter_Type filter_Type_Converter( object value ) {
			try {
				filter_Type ret = ( filter_Type )Enum.Parse( typeof( filter_Type ), value.ToString(), true );
				return ret;
			}
			catch {
				return filter_Type.file;
			}
		}

		public enum filter_Type {
			file, folder, dateTime, attributes, size
		}

		/// <summary>
		/// When true the filter includes matching items, when false it excludes them; Filter_Name
		/// uses it only to pick the summary prefix.
		/// </summary>
		public bool filter_include = true;
		public string filter_Name = "untitled";
		public bool filter_enabled = true;

		public filter_Type filter_type = filter_Type.file;

		/// <summary>
		/// With name matching on, file_masked_text is shown as a wildcard mask, and blank or "*.*"
		/// both show as "*.*"; with it off the text is shown as a file name as typed.
		/// </summary>
		public bool file_nameMathing = true;
		public string file_masked_text = "*.*";


		/// <summary>
		/// When true the folder filter is summarized as the empty-name case and folder_text is
		/// ignored.
		/// </summary>
		public bool folder_empty = false;
		public string folder_text = "";

		//usestd const because system const convert date format and not localize
		public string Filter_Name {
			// Appends to the include/exclude prefix only the phrase for the current filter_type;
			// fields that belong to other filter types do not affect the result. The built text is
			// stored in filter_Name before it is returned.
			get {
				string strRes = string.Format("{0} ", ( filter_include ) ? Translator.Constant.addFilter_Include: Translator.Constant.addFilter_Exclude);
				switch( filter_type ) {

				case filter_Type.file:
					if( file_nameMathing ) {
						// Example: include, name matching on, mask "  " trims to empty, so the
						// wildcard phrase is formatted with "*.*", exactly as for the mask "*.*"
						// itself.
						if( file_masked_text != "*.*" & file_masked_text.Trim()!="" ) {
							strRes += string.Format( Translator.Constant.addFilter_FilesWildcard, file_masked_text );
						} else {
							strRes += string.Format( Translator.Constant.addFilter_FilesWildcard, "*.*" );
						}
					} else {
						strRes += string.Format( Translator.Constant.addFilter_FileN, file_masked_text );

					}
					break;
				case filter_Type.folder:
					if( !folder_empty ) {
						strRes += string.Format( Translator.Constant.addFilter_NameContains, folder_text );
					} else {
						strRes += Translator.Constant.addFilter_NameEmpty;

					}
					break;
				case filter_Type.dateTime:

					// The variant phrase and the range phrase are joined by a space; a count range
					// such as days with datetime_count_unit 3 formats addFilter_inDays with 3.
					switch( datetime_variant ) {

					case datetime_Variant.Modified:
						strRes += Translator.Constant.addFilter_ifModified +" ";
						break;
					case datetime_Variant.Created:
						strRes += Translator.Constant.addFilter_ifCreated + " ";
						break;
					case datetime_Variant.Last_Accessed:
						strRes += Translator.Constant.addFilter_ifAccessed + " ";
						break;
					}

					switch( datetime_type ) {
					case datetime_Type.months:
						strRes += string.Format( Translator.Constant.addFilter_inMonth, datetime_count_unit);
						break;
					case datetime_Type.days:
						strRes += string.Format( Translator.Constant.addFilter_inDays, datetime_count_unit);
						break;
					case datetime_Type.hours:
						strRes += string.Format( Translator.Constant.addFilter_inHours, datetime_count_unit);
						break;
					case datetime_Type.minutes:
						strRes += string.Format( Translator.Constant.addFilter_inMin, datetime_count_unit);
						break;
					// Both range kinds use the same Between text; date_beetwin shows the date pair
					// and time_beetwin the time pair.
					case datetime_Type.date_beetwin:
						strRes += string.Format( Translator.Constant.addFilter_Between, datetime_dateStart, datetime_dateEnd);
						break;
					case datetime_Type.time_beetwin:
						strRes += string.Format( Translator.Constant.addFilter_Between, datetime_timeStart, datetime_timeEned);
						break;
					}
					break;
				case filter_Type.attributes:
					// The flags are tested in a fixed order: read-only, archive, hidden, system,
					// compressed, encrypted. The first set flag starts the list and each later set
					// flag is joined with the localized "or"; for example archive plus hidden
					// gives Archive, " or ", Hidden. With no flag set the no-attributes phrase is
					// used instead.
					if( attributes_ReaadOnly | attributes_Archive | attributes_Hidden | attributes_System| attributes_Compressed| attributes_Encripted ) {
						string strList = "";
						if( strList == "" ) {
							if( attributes_ReaadOnly ) strList = Translator.Constant.addFilter_ReadOnly;
						} else {
							if( attributes_ReaadOnly ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_ReadOnly;
						}

						if( strList == "" ) {
							if( attributes_Archive ) strList = Translator.Constant.addFilter_Archive;
						} else {
							if( attributes_Archive ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_Archive;
						}

						if( strList == "" ) {
							if( attributes_Hidden ) strList = Translator.Constant.addFilter_Hidden;
						} else {
							if( attributes_Hidden ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_Hidden;
						}

						if( strList == "" ) {
							if( attributes_System ) strList = Translator.Constant.addFilter_System;
						} else {
							if( attributes_System ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_System;
						}

						if( strList == "" ) {
							if( attributes_Compressed ) strList = Translator.Constant.addFilter_Compressed;
						} else {
							if( attributes_Compressed ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_Compressed;
						}

						if( strList == "" ) {
							if( attributes_Encripted ) strList = Translator.Constant.addFilter_Encrypted;
						} else {
							if( attributes_Encripted ) strList += " " + Translator.Constant.addFilter_or + " " + Translator.Constant.addFilter_Encrypted;
						}


						strRes += string.Format( Translator.Constant.addFilter_attrSet, strList);
					} else {
						strRes += Translator.Constant.addFilter_attrNoSet;
					}
					break;
				case filter_Type.size:
					// Low, Medium and Heigh pick the FSizeMin, FSizeEq and FSizeMax phrases filled
					// with size_size, then size_type appends its unit and a full stop; size_size
					// is shown as stored, with no unit conversion.
					if( size_variant == size_Variant.Low ) strRes += " " + string.Format( Translator.Constant.addFilter_FSizeMin, size_size);
					if( size_variant == size_Variant.Medium ) strRes += " " + string.Format( Translator.Constant.addFilter_FSizeEq, size_size);
					if( size_variant == size_Variant.Heigh ) strRes += " " + string.Format( Translator.Constant.addFilter_FSizeMax, size_size);

					if( size_type == size_Type.Bytes ) strRes += " " + Translator.Constant.addFilter_SizeB + ".";
					if( size_type == size_Type.KBytes ) strRes += " " + Translator.Constant.addFilter_SizeKB + ".";
					if( size_type == size_Type.MBytes ) strRes += " " + Translator.Constant.addFilter_SizeMB + ".";


					break;

				}
				filter_Name = strRes;
				return filter_Name;
			}
			// A stored name lasts only until the next get, which rebuilds filter_Name from the
			// fields.
			set {
				filter_Name = value;
			}
		}

		public enum datetime_Variant {
			Modified, Created, Last_Accessed
		}
		public enum datetime_Type {
			months, days, hours, minutes, date_beetwin, time_beetwin
		}

		/// <summary>
		/// Same parsing as filter_Type_Converter; on failure it yields Created, not the field
		/// default Modified.
		/// </summary>
		public static datetime_Variant datetime_variant_Converter( object value ) {
			try {
				datetime_Variant ret = ( datetime_Variant )Enum.Parse( typeof( datetime_Variant ), value.ToString(), true );
				return ret;
			}
			catch {
				return datetime_Variant.Created;
			}
		}

		/// <summary>
		/// Falls back to date_beetwin on unparsable input, which differs from the field default
		/// months.
		/// </summary>
		public static datetime_Type datetime_type_Converter( object value ) {
			try {
				datetime_Type ret = ( datetime_Type )Enum.Parse( typeof( datetime_Type ), value.ToString(), true );
				return ret;
			}
			catch {
				return datetime_Type.date_beetwin;
			}
		}


		/// <summary>
		/// datetime_count_unit is shown only for the months, days, hours and minutes kinds.
		/// </summary>
		public datetime_Variant datetime_variant = datetime_Variant.Modified;
		public int datetime_count_unit = 1;
		public datetime_Type datetime_type = datetime_Type.months;

		/// <summary>
		/// MinValue and MaxValue as defaults span every representable date; only date_beetwin
		/// displays this pair.
		/// </summary>
		public DateTime datetime_dateStart = DateTime.MinValue;
		public DateTime datetime_dateEnd = DateTime.MaxValue;

		public DateTime datetime_timeStart = DateTime.MinValue;
		public DateTime datetime_timeEned = DateTime.MaxValue;

		/// <summary>
		/// Starts with no flags set; Filter_Name reads the six booleans below, not this value.
		/// </summary>
		public System.IO.FileAttributes attributes_attr = ( System.IO.FileAttributes )0;
		public bool attributes_ReaadOnly = false;
		public bool attributes_Archive = false;
		public bool attributes_Hidden = false;
		public bool attributes_System = false;
		public bool attributes_Compressed = false;
		public bool attributes_Encripted = false;

		public enum size_Variant {
			Low, Medium, Heigh
		}


		public enum size_Type {
			Bytes, KBytes, MBytes
		}
		/// <summary>
		/// Falls back to Heigh, unlike the field default Low.
		/// </summary>
		public static size_Variant size_variant_Converter( object value ) {
			try {
				size_Variant ret = ( size_Variant )Enum.Parse( typeof( size_Variant ), value.ToString(), true );
				return ret;
			}
			catch {
				return size_Variant.Heigh;
			}
		}

		/// <summary>
		/// Falls back to MBytes, unlike the field default Bytes.
		/// </summary>
		public static size_Type size_type_Converter( object value ) {
			try {
				size_Type ret = ( size_Type )Enum.Parse( typeof( size_Type ), value.ToString(), true );
				return ret;
			}
			catch {
				return size_Type.MBytes;
			}
		}


		public size_Variant size_variant = size_Variant.Low;
		/// <summary>
		/// Size in the unit named by size_type; zero by default.
		/// </summary>
		public long size_size = 0;
		public size_Type size_type = size_Type.Bytes;


		/// <summary>
		/// Creates a new instance of the runtime type and copies public fields by position; both
		/// GetFields arrays come from the same type, so p_to[i] is the target of p_field. Fields
		/// whose type implements ICloneable get a clone and the rest are copied as they are; for
		/// this class's bools, enums, numbers, DateTimes and strings that amounts to a
		/// field-by-field copy.
		/// </summary>
		public object Clone() {
            object p = Activator.CreateInstance(this.GetType());
            System.Reflection.FieldInfo[] p_to = p.GetType().GetFields();
            int i = 0;
            foreach (System.Reflection.FieldInfo p_field in this.GetType().GetFields()) {

                if (p_field.FieldType.GetInterface("ICloneable", true) != null) {
                    System.ICloneable p_array = (System.ICloneable)p_field.GetValue(this);
                    p_to[i].SetValue(p, p_array.Clone());
                } else {
                    //simple types
                    p_to[i].SetValue(p, p_field.GetValue(this));
                }


                //arrays
                if (p_field.FieldType.GetInterface("IEnumerable", true) != null) {
                    // An array field was already cloned above, so this replaces each ICloneable
                    // element of the new array with its own clone; other elements keep the copied
                    // reference.
                    System.Collections.IEnumerable p_enum = (System.Collections.IEnumerable)p_field.GetValue(this);
                    System.Type p_toListInterface = p_to[i].FieldType.GetInterface("IList", true);
                    System.Type p_toIDictionary = p_to[i].FieldType.GetInterface("IDictionary", true);
                    int v = 0;
                    if (p_toListInterface != null) {
                        System.Collections.IList p_toList = (System.Collections.IList)p_to[i].GetValue(p);

                        foreach (System.Object item in p_enum) {
                            if (item.GetType().GetInterface("ICloneable", true) != null) {
                                System.ICloneable p_array = (System.ICloneable)item;
                                p_toList[v] = p_array.Clone();
                            }
                            v++;
                        }
                    } else if (p_toIDictionary != null) {
                        // For dictionary fields each ICloneable value is cloned and stored under
                        // the same key in the target.
                        System.Collections.IDictionary p_toDictionary = (System.Collections.IDictionary)p_to[i].GetValue(p);
                        v = 0;
                        foreach (System.Collections.DictionaryEntry item in p_enum) {
                            if (item.Value.GetType().GetInterface("ICloneable", true) != null) {
                                System.ICloneable p_array = (System.ICloneable)item.Value;
                                p_toDictionary[item.Key] = p_array.Clone();
                            }
                            v++;
                        }
                    }
                }

                i++;
            }
            return p;
		}
	}	

	/// <summary>
	/// Static, so one pair of watchers and one set of event subscribers serve the whole process.
	/// </summary>
	public static class USBWorker {
		//Handler of event of Insert/Remove
		static public event EventHandler DriveInserted;
		/// <summary>
		/// DriveRemoved receives the watcher as sender with the raw WMI event arguments, while
		/// DriveInserted receives a MyDiskInfo as sender.
		/// </summary>
		static public event EventHandler DriveRemoved;

		//Notification object   
		private static ManagementEventWatcher watcherUSBRemoved = null;
		//Notification object   
		private static ManagementEventWatcher watcherUSBInserted = null;
		static private bool _ready = false;
		/// <summary>
		/// Set by Start after both watchers are set up, even if setting one up failed; setting it
		/// back to false lets the next Start create new watchers.
		/// </summary>
		static public bool Ready {
			get {
				return _ready;
			}
			set {
				_ready = value;
			}
		}

		/// <summary>
		/// A second call while Ready is true does nothing, so the WMI handlers are attached only
		/// once.
		/// </summary>
		static public void Start() {
			if( !Ready ) {
				AddInsertUSBHandler();
				AddRemoveUSBHandler();
				Ready = true;
			}

		}

		/// <summary>
		/// Needs Start to have created both watchers; it stops them but leaves Ready true, so a
		/// later Start will not restart them.
		/// </summary>
		static public void StopUSBHandler() {
			watcherUSBInserted.Stop();
			watcherUSBRemoved.Stop();
		}

		static private void AddRemoveUSBHandler() {
			ManagementScope theScope = new ManagementScope( "root\\CIMV2" );
			theScope.Options.EnablePrivileges = true;
			try {
				// query
				WqlEventQuery theQuery = new WqlEventQuery();
				theQuery.EventClassName = "__InstanceDeletionEvent";
				// WITHIN 3 makes WMI poll for deleted instances every three seconds, so a removal
				// can be reported up to about three seconds late.
				theQuery.WithinInterval = new TimeSpan( 0, 0, 3 );
				theQuery.Condition = "TargetInstance ISA 'Win32_USBControllerdevice'";
				// init watcher object
				watcherUSBRemoved = new ManagementEventWatcher( theScope, theQuery );
				//subscribe to
				watcherUSBRemoved.EventArrived += new EventArrivedEventHandler( USBRemoved );
				//run
				watcherUSBRemoved.Start();


			}
			catch( Exception event_error ) {
				// Failures are only written to the console; the caller is not told and Start still
				// marks the worker ready.
				Console.WriteLine( event_error.Message );
				if( watcherUSBRemoved != null ) {
					watcherUSBRemoved.Stop();
				}
			}

		}

		static private void AddInsertUSBHandler() {
			ManagementScope theScope = new ManagementScope( "root\\CIMV2" );
			theScope.Options.EnablePrivileges = true;
			try {
				// query
				WqlEventQuery theQuery = new WqlEventQuery();
				// Creation events of the same association class, polled at the same three-second
				// interval, drive USBInserted.
				theQuery.EventClassName = "__InstanceCreationEvent";
				theQuery.WithinInterval = new TimeSpan( 0, 0, 3 );
				theQuery.Condition = "TargetInstance ISA 'Win32_USBControllerdevice'";
				// init watcher object
				watcherUSBInserted = new ManagementEventWatcher( theScope, theQuery );
				//subscribe to
				watcherUSBInserted.EventArrived += new EventArrivedEventHandler( USBInserted );
				//run
				watcherUSBInserted.Start();
			}
			catch( Exception event_error ) {
				Console.WriteLine( event_error.Message );
				if( watcherUSBInserted != null ) {
					watcherUSBInserted.Stop();
				}
			}


		}

		/// <summary>
		/// Links each USB disk drive to its partitions and their logical disks to get drive
		/// letters; a disk with several volumes gives one MyDiskInfo for each volume, each with its
		/// own letter and the disk's PNP device ID.
		/// </summary>
		static private List<MyDiskInfo> GetDevicesInfo() {

			//store all info from WMI
			List<MyDiskInfo> retList = new List<MyDiskInfo>();

			Dictionary<string, List<string>> usbDictionary = new Dictionary<string, List<string>>();

			foreach( ManagementObject disk in
				new ManagementObjectSearcher( "select * from Win32_DiskDrive where InterfaceType='USB'" ).Get() ) {

				// Walks from disk to partition to logical disk through the WMI association
				// classes, so each volume letter is tied back to its physical USB disk.
				foreach( ManagementObject partition in
					new
						ManagementObjectSearcher( "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk[ "DeviceID" ] +
												  "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition" ).Get() ) {
					foreach( ManagementObject logicalDisk in
						new
							ManagementObjectSearcher( "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition[ "DeviceID" ] +
													  "'} WHERE AssocClass = Win32_LogicalDiskToPartition" ).Get() ) {

						MyDiskInfo myDiskInfo = new MyDiskInfo();

						// A logical disk Name looks like "E:", so its first character gives the
						// letter "E".
						myDiskInfo.Letter = logicalDisk[ "Name" ].ToString()[ 0 ].ToString();

						// The disk's PNPDeviceID is copied into each volume's list, so every
						// volume of one disk carries the same ID.
						foreach( PropertyData data in disk.Properties ) {
							if( data.Name == "PNPDeviceID" ) {
								myDiskInfo.PnpDeviceID.Add( data.Value.ToString() );
							}
						}

						retList.Add( myDiskInfo );
					}
				}
			}

			// get all mounted usb Drivers
			DriveInfo[] allDrives = DriveInfo.GetDrives();
			foreach( DriveInfo d in allDrives ) {
				// Only removable drives that are ready get a label and serial; other volumes keep
				// the empty strings set by MyDiskInfo's constructor.
				if( d.DriveType == DriveType.Removable && d.IsReady ) {
					foreach( MyDiskInfo w in retList ) {

						// DriveInfo names look like "E:\", so comparing first characters matches
						// them to the letters taken from WMI.
						if( w.Letter == d.Name[ 0 ].ToString() ) {

							w.Label = d.VolumeLabel;

							w.SerialNumber = GetVolumeSerial( d.Name[ 0 ].ToString() );

						}

					}
				}
			}

			// return collection of MyDiskInfo
			return retList;

		}


		/// <summary>
		/// Queries all USB volumes first, then searches the event's TargetInstance for its
		/// Dependent reference and raises DriveInserted for each volume whose PNP ID that reference
		/// contains. One insertion can therefore raise the event several times, once per matching
		/// volume.
		/// </summary>
		static private void USBInserted( object sender, System.EventArgs e ) {
			List<MyDiskInfo> collection = GetDevicesInfo();

			System.Management.EventArrivedEventArgs arg = e as EventArrivedEventArgs;
			if( arg != null ) {
				foreach( PropertyData pd in arg.NewEvent.Properties ) {
					System.Management.ManagementBaseObject mbo = pd.Value as ManagementBaseObject;
					if( mbo != null ) {
						foreach( PropertyData p in mbo.Properties ) {
							if( p.Name == "Dependent" ) {
								foreach( MyDiskInfo w in collection ) {

									foreach( string k in w.PnpDeviceID ) {

										// Backslashes are stripped on both sides because the WMI
										// object path in Dependent writes each one doubled; for
										// example a path ending in DeviceID="USB\\VID_1\\7" and
										// the ID USB\VID_1\7 both reduce to text containing
										// USBVID_17, so they match.
										if( p.Value.ToString().Replace( "\\", "" ).Contains( k.Replace( "\\", "" ) ) ) {
											if( DriveInserted != null ) {
												DriveInserted( w, e );
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Forwards the removal without working out which drive left, so subscribers get the
		/// watcher and the WMI arguments rather than a MyDiskInfo.
		/// </summary>
		static private void USBRemoved( object sender, System.EventArgs e ) {
			if( DriveRemoved != null ) {
				DriveRemoved( sender, e );
			}
		}
		//nice:
		//http://stackoverflow.com/questions/1786543/get-system-pnpdeviceid-from-logical-disk
		[ System.Runtime.InteropServices.DllImport( "kernel32.dll" ) ]
		private static extern long GetVolumeInformation( string PathName, StringBuilder VolumeNameBuffer, UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength, ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize );

		/// <summary>
		/// Appends ":\" to the letter, so "E" becomes the root path "E:\". The volume serial number
		/// is returned as an unsigned decimal string; for example 0x1234ABCD gives "305441741".
		/// </summary>
		public static string GetVolumeSerial( string strDriveLetter ) {
			uint serNum = 0;
			uint maxCompLen = 0;
			StringBuilder VolLabel = new StringBuilder( 256 ); // Label
			UInt32 VolFlags = new UInt32();
			StringBuilder FSName = new StringBuilder( 256 ); // File System Name
			strDriveLetter += ":\\";
			long Ret = GetVolumeInformation( strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity );

			return Convert.ToString( serNum );
		}

		/// <summary>
		/// One mounted volume of a USB disk, built by GetDevicesInfo and passed as the sender of
		/// DriveInserted.
		/// </summary>
		public class MyDiskInfo {
			//pci\ven_0930&dev_6544&subsys_1000104d&rev_02\3 UsbStorage
			//PCI\VEN_8086&DEV_27CC&SUBSYS_50BE107B&REV_03\4&69E2C23&0&0008 hub
			//PCI\VEN_8086&DEV_27CC&SUBSYS_50BE107B&REV_03\4&69E2C23&0&0088 device
			List<String> _PnpDeviceID;
			private string _Letter;
			private string _Label;
			private string _SerialNumber;


			/// <summary>
			/// Every string starts empty and the ID list starts empty, so no property is null
			/// before GetDevicesInfo fills it.
			/// </summary>
			public MyDiskInfo() {
				this.PnpDeviceID = new List<string>();
				this.Label = SerialNumber = Letter = string.Empty;
			}
			public List<String> PnpDeviceID {
				get {
					return _PnpDeviceID;
				}
				set {
					_PnpDeviceID = value;
				}
			}
			public String Letter {
				get {
					return _Letter;
				}
				set {
					_Letter = value;
				}
			}
			public String Label {
				get {
					return _Label;
				}
				set {
					_Label = value;
				}
			}
			public string SerialNumber {
				get {
					return _SerialNumber;
				}
				set {
					_SerialNumber = value;
				}
			}
		}
	}	
	
	/// <summary>
	/// The two registry keys below are opened, or created if absent, under the current user when
	/// the type is first used, and every read and write goes through them.
	/// </summary>
	public class Settings {
        public static string RName = "Unregistred";
        public static int Quantity = 0;
        public static int DemoN = 1;

        //application name
        public static string myName = "ExtraBackup";
        //application registry key
        public static string myRegKey = @"Software\Northwind Labs\" + Settings.myName + @"\" + "1.0";
        //links to registry key
        public static Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(myRegKey);
        /// <summary>
        /// Individual values live in a Settings subkey below the application key.
        /// </summary>
        public static Microsoft.Win32.RegistryKey settingsKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(myRegKey + @"\" + "Settings");

        /// <summary>
        /// Defaults that stay in force until Load succeeds.
        /// </summary>
        public static int pShowTimeSplash = 3;
        public static bool pShowSplash = true;
        public static bool pShowLangForm = false;
        private static string _pLanguage = "English (Default)";
        public static bool pConfirmShutDown = true;
        public static bool pLoad = false;

        /// <summary>
        /// The getter reads the registry on every call and falls back to the last known value when
        /// Language is missing; the setter writes through at once.
        /// </summary>
        public static string pLanguage {
            get {
                _pLanguage = System.Convert.ToString(Settings.settingsKey.GetValue("Language", _pLanguage));
                return _pLanguage;
            }
            set {
                _pLanguage = value;
                Settings.settingsKey.SetValue("Language", _pLanguage);
            }
        }
        /// <summary>
        /// Bools are passed as objects, so the registry stores them as the text "True" or "False",
        /// which Convert.ToBoolean in Load parses back; the int is stored as a number. loadStatus
        /// records pLoad, and Load applies the other values only when it reads true.
        /// </summary>
        public static void Save() {
            //save settings
            Settings.settingsKey.SetValue("ShowSplash", Settings.pShowSplash);
            Settings.settingsKey.SetValue("ShowSplashTime", Settings.pShowTimeSplash);
            Settings.settingsKey.SetValue("Language", pLanguage);
            Settings.settingsKey.SetValue("ConfirmShutDown", Settings.pConfirmShutDown);

            Settings.settingsKey.SetValue("loadStatus", Settings.pLoad);
        }

        public static bool Load() {
            try {
                //load settings

                Settings.pLoad = System.Convert.ToBoolean(Settings.settingsKey.GetValue("loadStatus", false));

                // Stops before touching any other field when loadStatus is missing or false, so a
                // first run keeps the defaults.
                if (Settings.pLoad == false) return false;

                Settings.pShowSplash = System.Convert.ToBoolean(Settings.settingsKey.GetValue("ShowSplash", Settings.pShowSplash));
                Settings.pShowTimeSplash = System.Convert.ToInt32(Settings.settingsKey.GetValue("ShowSplashTime", Settings.pShowTimeSplash));
                // Assigning through pLanguage writes the value straight back to the registry.
                pLanguage = System.Convert.ToString(Settings.settingsKey.GetValue("Language", pLanguage));

                Settings.pConfirmShutDown = Convert.ToBoolean(Settings.settingsKey.GetValue("ConfirmShutDown", Settings.pConfirmShutDown));
            } catch {
                // Any conversion error returns false; fields read before the error keep their new
                // values.
                return false;
            }
            return true;
        }
		
	}	


	
}
