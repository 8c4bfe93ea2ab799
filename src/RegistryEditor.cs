/*
 * Applies registry tweaks described by semicolon-separated strings held in the tweaks array.
 * SetRegTweak splits one entry and picks either its disable data or its enable data. For each
 * registry target it then deletes the value, skips it, or writes it through Registry.SetValue with
 * a kind chosen by a numeric code. After a write under HKEY_LOCAL_MACHINE it mirrors the write to
 * HKEY_CURRENT_USER when a matching value already exists there. Deletion goes through
 * getRegPathWithoutKeyRootBranch, which turns a full path into a root key plus a relative subkey.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DoNotSpy78
{
		class RegistryEditor
		{
		    /// <summary>
		    /// Tweak definitions indexed by SetRegTweak; the constructor replaces this empty
		    /// default with the caller's array.
		    /// </summary>
		    private string[] tweaks = new string[0];
		    /// <summary>
		    /// Set on an UnauthorizedAccessException in SetRegTweak, which is then not shown in a
		    /// message box.
		    /// </summary>
		    private bool _missingRightsErrorShown;

		    public RegistryEditor(string[] tweaks)
		    {
		        this.tweaks = tweaks;
		    }

		    /// <summary>
		    /// Maps the root name found anywhere in totalPath to the matching Registry root key and
		    /// strips that root plus its backslash. For example, HKEY_CURRENT_USER\Software\X gives
		    /// CurrentUser and Software\X. If no root name matches, both ref arguments keep their
		    /// incoming values.
		    /// </summary>
		    private void getRegPathWithoutKeyRootBranch(ref Microsoft.Win32.RegistryKey regKeyRootBranch, ref string regPath, string totalPath)
		    {
		    	try
		    	{ 
					// The checks run in this order and the first match wins; Replace removes every
					// occurrence of the prefix, not just a leading one.
					if (totalPath.Contains("HKEY_LOCAL_MACHINE"))
					{
						regKeyRootBranch = Microsoft.Win32.Registry.LocalMachine;
						regPath = totalPath.Replace("HKEY_LOCAL_MACHINE\\", "");	
					}
					else if (totalPath.Contains("HKEY_CURRENT_USER"))
					{
						regKeyRootBranch = Microsoft.Win32.Registry.CurrentUser;
						regPath = totalPath.Replace("HKEY_CURRENT_USER\\", "");	
					}
					else if (totalPath.Contains("HKEY_USERS"))
					{
						regKeyRootBranch = Microsoft.Win32.Registry.Users;
						regPath = totalPath.Replace("HKEY_USERS\\", "");	
					}
					else if (totalPath.Contains("HKEY_CURRENT_CONFIG"))
					{
						regKeyRootBranch = Microsoft.Win32.Registry.CurrentConfig;
						regPath = totalPath.Replace("HKEY_CURRENT_CONFIG\\", "");	
					}
					else if(totalPath.Contains("HKEY_CLASSES_ROOT"))
					{
						regKeyRootBranch = Microsoft.Win32.Registry.ClassesRoot;
						regPath = totalPath.Replace("HKEY_CLASSES_ROOT\\", "");	
					}
				}
				catch(Exception)
				{
				}

			}

		    private void DeleteRegistryValue(string key, string value)
		    {
		    	try
		    	{
					// Values that are reported as missing are skipped without opening the key.
					if (registryValueExists(key, value))
					{
				        Microsoft.Win32.RegistryKey regKeyRootBranch = null;
				        string regPath = null;

				        getRegPathWithoutKeyRootBranch(ref regKeyRootBranch, ref regPath, key);
						// A null root (unknown root name) or a null OpenSubKey result (missing
						// subkey) throws here, and the catch swallows it silently. The false
						// argument to DeleteValue means an already-absent value does not throw.
						regKeyRootBranch.OpenSubKey(regPath, true).DeleteValue(value, false);			        
				        regKeyRootBranch.Close();
				       
					}
				}
				catch(Exception)
				{
				}
			}

			/// <summary>
			/// Reads the value with a fallback of "-1" and treats that fallback as absence, so a
			/// value literally stored as "-1" also reports false. When the key itself is missing,
			/// GetValue returns null, ToString throws, and the catch returns false.
			/// </summary>
			public static bool registryValueExists(string key, string value)
			{
				try
				{
				return Microsoft.Win32.Registry.GetValue(key, value, "-1").ToString() == "-1" ? false : true;
				}
				catch(Exception)
				{
					return false;
				}
			}
			
			/// <summary>
			/// The index selects the tweak string; disable true reads the earlier data field of
			/// each entry, false the later one. Any exception stops the remaining entries of this
			/// tweak.
			/// </summary>
			public void SetRegTweak(int index, bool disable)
			{
				string[] tweak = tweaks[index].Split(";".ToCharArray());		
		    	try
		    	{

					// More than 12 fields means the multi-entry layout: field 0 holds the entry
					// count, and entry i uses key 3+5i, value name 4+5i, disable data 5+5i, enable
					// data 6+5i and kind code 7+5i. For i = 1 these are fields 8 through 12.
					if(tweak.Length > 12)
					{
				   		// int.Parse throws on a non-numeric count. A count larger than the entries
				   		// present throws IndexOutOfRangeException. Either way the method ends
				   		// through the catch below.
				   		int maxEntries = int.Parse(tweak[0], CultureInfo.InvariantCulture);
					    for(int i = 0;i < maxEntries;i++)
					    {
				  			bool isremoved = false;
				  			bool exists = false;
					  		string regdata;
					  		if(!disable)
					  			regdata = tweak[6 + (5 * i)];
					  		else
					  			regdata = tweak[5 + (5 * i)];
					  		// The data field doubles as a command: "removed" deletes the value,
					  		// "exists" or "ignore" leaves it untouched, and anything else is
					  		// written. The comparisons trim spaces, but the written data is used
					  		// untrimmed.
					  		if (regdata.Trim() == "removed")
					  		{
					  			isremoved = true;
					  		}
					  		if ((regdata.Trim() == "exists") || regdata.Trim() == "ignore")
					  		{
					  			exists = true;
					  		}
					  		if (isremoved && !exists)
					  		{
						  		DeleteRegistryValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)]);
					  		}
				  			else if (!exists)
				  			{
				  				// Kind codes are 1 Binary, 2 DWord, 3 ExpandString, 4 MultiString,
				  				// 5 QWord and 6 String; any other code writes nothing.
				  				if (tweak[7 + (5 * i)] == "1")
				  				{
				  					// Binary data is one byte per character, each character parsed
				  					// as a decimal digit, so "0110" becomes {0,1,1,0}. A non-digit
				  					// character throws FormatException, which reaches the message
				  					// box.
				  					byte[] myBytes = regdata.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray();
					  				Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], myBytes, Microsoft.Win32.RegistryValueKind.Binary);			
				  				}
				  				else if (tweak[7 + (5 * i)] == "2")
				  				{
									Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.DWord);			
								}
				  				else if (tweak[7 + (5 * i)] == "3")
				  				{
									Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.ExpandString);			
				  				}
				  				else if (tweak[7 + (5 * i)] == "4")
				  				{
									// MultiString receives a one-element array holding the whole
									// data string.
									Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], new[] { regdata }, Microsoft.Win32.RegistryValueKind.MultiString);			
				  				}
				  				else if (tweak[7 + (5 * i)] == "5")
				  				{
									Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.QWord);			
				  				}
				  				else if (tweak[7 + (5 * i)] == "6")
				  				{
									Microsoft.Win32.Registry.SetValue(tweak[3 + (5 * i)], tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.String);			
				  				}
					  			// After a local-machine write, the same value is written under the
					  			// same subpath in HKEY_CURRENT_USER, but only when that value
					  			// already exists there, so no new per-user values are created.
					  			if (tweak[3 + (5 * i)].Contains("HKEY_LOCAL_MACHINE"))
								{
									string fallbackPath = tweak[3 + (5 * i)].Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER");
									if (registryValueExists(fallbackPath, tweak[4 + (5 * i)]))
									{
				  				 		if (tweak[7 + (5 * i)] == "1")
						  				{
						  					byte[] myBytes = regdata.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray();
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], myBytes, Microsoft.Win32.RegistryValueKind.Binary);			
						  				}
						  				else if (tweak[7 + (5 * i)] == "2")
						  				{
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.DWord);			
										}
						  				else if (tweak[7 + (5 * i)] == "3")
						  				{
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.ExpandString);			
						  				}
						  				else if (tweak[7 + (5 * i)] == "4")
						  				{
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], new[] { regdata }, Microsoft.Win32.RegistryValueKind.MultiString);			
						  				}
						  				else if (tweak[7 + (5 * i)] == "5")
						  				{
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.QWord);			
						  				}
						  				else if (tweak[7 + (5 * i)] == "6")
						  				{
											Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[4 + (5 * i)], regdata, Microsoft.Win32.RegistryValueKind.String);			
						  				}			
									}
								}
					  		}
						}
					}
					else
					{
			  			// Single-entry layout: key in field 2, value name in field 3, disable data
			  			// in field 4, enable data in field 5 and kind code in field 7; field 6 is
			  			// not read.
			  			bool isremoved = false;
			  			bool exists = false;
				  		string regdata;
				  		if(!disable)
				  			regdata = tweak[5];
				  		else
				  			regdata = tweak[4];
				  		if (regdata.Trim() == "removed")
				  		{
				  			isremoved = true;
				  		}
				  		if ((regdata.Trim() == "exists") || regdata.Trim() == "ignore")
				  		{
				  			exists = true;
				  		}
				  		if (isremoved && !exists)
				  		{
					  		DeleteRegistryValue(tweak[2], tweak[3]);
				  		}
			  			else if (!exists)
			  			{
			  				if (tweak[7] == "1")
			  				{
			  					byte[] myBytes = regdata.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray();
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], myBytes, Microsoft.Win32.RegistryValueKind.Binary);			
			  				}
			  				else if (tweak[7] == "2")
			  				{
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], regdata, Microsoft.Win32.RegistryValueKind.DWord);			
							}
			  				else if (tweak[7] == "3")
			  				{
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], regdata, Microsoft.Win32.RegistryValueKind.ExpandString);			
			  				}
			  				else if (tweak[7] == "4")
			  				{
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], new[] { regdata }, Microsoft.Win32.RegistryValueKind.MultiString);			
			  				}
			  				else if (tweak[7] == "5")
			  				{
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], regdata, Microsoft.Win32.RegistryValueKind.QWord);			
			  				}
			  				else if (tweak[7] == "6")
			  				{
								Microsoft.Win32.Registry.SetValue(tweak[2], tweak[3], regdata, Microsoft.Win32.RegistryValueKind.String);			
			  				}
							// The same HKEY_CURRENT_USER mirroring as in the multi-entry branch,
							// driven by fields 2, 3 and 7.
							if (tweak[2].Contains("HKEY_LOCAL_MACHINE"))
							{
								string fallbackPath = tweak[2].Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER");
								if (registryValueExists(fallbackPath, tweak[3]))
								{			
				  					if (tweak[7] == "1")
					  				{
					  					byte[] myBytes = regdata.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray();
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], myBytes, Microsoft.Win32.RegistryValueKind.Binary);			
					  				}
					  				else if (tweak[7] == "2")
					  				{
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], regdata, Microsoft.Win32.RegistryValueKind.DWord);			
									}
					  				else if (tweak[7] == "3")
					  				{
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], regdata, Microsoft.Win32.RegistryValueKind.ExpandString);			
					  				}
					  				else if (tweak[7] == "4")
					  				{
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], new[] { regdata }, Microsoft.Win32.RegistryValueKind.MultiString);			
					  				}
					  				else if (tweak[7] == "5")
					  				{
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], regdata, Microsoft.Win32.RegistryValueKind.QWord);			
					  				}
					  				else if (tweak[7] == "6")
					  				{
										Microsoft.Win32.Registry.SetValue(fallbackPath, tweak[3], regdata, Microsoft.Win32.RegistryValueKind.String);			
					  				}			
								}
							}
				  		}
					}
		    	}
				catch(Exception ex)
                {
                    // Permission failures are matched by type name and recorded in the flag
                    // without a message; every other exception shows its message in a message box.
                    if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
                    {
                        if (!_missingRightsErrorShown)
                        {
                            _missingRightsErrorShown = true;
                        }
                    }
                    else
                        MessageBox.Show(ex.Message);
				}
				
			}

		}
}
