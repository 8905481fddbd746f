/*
 * Wraps one registry key, moves it to a subkey, and reads and writes typed values under it. The
 * key passed in becomes the current key, and NavigateToSubKey replaces it, so later reads and
 * writes act on the subkey. Booleans are kept as 1/0 integers, and a missing GUID is kept as an
 * empty string.
 */
using System;
using Microsoft.Win32;

namespace Ralviro.Registry
{
	public class RegistryHelper
	{
		private RegistryKey _root;

		public RegistryHelper( RegistryKey root )
		{
			if( root == null ) {
				throw new ArgumentNullException( "root" );
			}
			
			_root = root;
		}


		/// <summary>
		/// A read-only open of a missing subkey leaves the current key null, which Exists then
		/// reports as false.
		/// </summary>
		public void NavigateToSubKey( string subKeyName, bool writeable )
		{
			if( !writeable ) {
				_root = _root.OpenSubKey( subKeyName );
			}
			else {
				_root = _root.CreateSubKey( subKeyName );
			}
		}


		#region general infos


		public bool Exists
		{
			get { return Root != null; }
		}

		private RegistryKey Root
		{
			get { return _root; }
		}

		public string Path
		{
			get { return _root.Name; }
		}

		public string Name
		{
			get {
				// Takes the text after the last backslash, so "HKEY_CURRENT_USER\Software\App"
				// gives "App".
				var lastBackslash = Path.LastIndexOf( '\\' );
				if( lastBackslash != -1 ) {
					return Path.Substring( lastBackslash + 1 );
				} else {
					return Path;
				}
			}
		}

		#endregion general infos



		#region get/set

		public bool GetBool( string name, bool defaultValue )
		{
			// The default is turned into 1 or 0 as well, so only a stored value whose text is "1"
			// reads as true.
			return Root.GetValue( name, defaultValue ? 1 : 0 ).ToString() == "1";
		}

		public void SetBool( string name, bool value )
		{
			Root.SetValue( name, value ? 1 : 0 );
		}


		public int? GetInt( string name )
		{
			var value = Root.GetValue( name, null );
			if( value == null ) {
				return null;
			} else if( value is string ) {
				// A string value is parsed as a number, and int.Parse throws if it is not one.
				return int.Parse( (string)value );
			} else {
				return (int)value;
			}
		}

		public void SetInt( string name, int? value )
		{
			// Null removes the value, which GetInt then reads as null.
			if( value == null ) {
				Root.DeleteValue( name, false );
			} else {
				Root.SetValue( name, value );
			}
		}


		public string GetString( string name )
		{
			try {
				// A missing value gives the empty-string default.
				return Root.GetValue( name, string.Empty ).ToString();
			} catch {
				return string.Empty;
			}
		}

		public void SetString( string name, string value )
		{
			Root.SetValue( name, value ?? string.Empty );
		}


		public Guid? GetGuid( string name )
		{
			try {
				var value = Root.GetValue( name );
				// A missing or non-string value gives null.
				if( value == null || !( value is string ) ) {
					return null;
				}
				return new Guid( (string)value );
			} catch {
				return null;
			}
		}

		public void SetGuid( string name, Guid? value )
		{
			// Null is stored as an empty string, which GetGuid reads back as null because the Guid
			// constructor throws and the catch returns null.
			Root.SetValue( name, value == null ? string.Empty : value.ToString() );
		}

		#endregion get/set
	}
}
