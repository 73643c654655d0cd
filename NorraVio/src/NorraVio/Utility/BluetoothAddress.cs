#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Runtime.InteropServices;

#endregion

namespace NorraVio.Utility
{
    /// <summary>
    /// A class that will verify and create a <b>Bluetooth</b> address.<br/>
    /// If an implementation of <b>IDataErrorInfo</b> is needed/wanted, use this class.
    /// </summary>
    public class BluetoothAddress : System.ComponentModel.IDataErrorInfo, IComparable, IDisposable
    {
        #region Local Variables

        private string _Address;
        private byte[] _AddressBytes;

        private const string _ValidCharacters = "0123456789ABCDEF";
        
        private bool m_Disposed;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothAddress"/> class.
        /// </summary>
        /// <param name="address">A valid 6-byte array representing the Bluetooth address.</param>
        /// <remarks>The byte array must contain 6 bytes</remarks>
        public BluetoothAddress(byte[] address)
        {
            // The string is built before validation, so an array of any length is accepted here
            // and rejected only by the 12-character check below.
            _Address = String.Empty;
            
            //create a string from the bytes
            for (int i = 0; i < address.Length; i++)
            {
                byte b = address[i];
                // Two hex digits per byte, so six bytes give exactly the 12 characters validation
                // demands; for example 0x0A then 0x1B yields "0A1B".
                _Address += b.ToString("X2").ToUpper();
            }

            //validate the address
            if (ValidateAddress(_Address) != null)
            {
                throw new ArgumentException("Array entered is not a valid Bluetooth Address.");
            }

            // The setter is bypassed on this path, so the bytes are rebuilt from the string here.
            _AddressBytes = ToBytes();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothAddress"/> class.
        /// </summary>
        /// <param name="address">A string representing a valid Bluetooth address.</param>
        /// <remarks>The string must be valid, and should be no more than 12 characters long.</remarks>
        public BluetoothAddress(string address)
        {
            //WinBluetooth support
            if(address.Length == 39)
            {
                // A 39-character form keeps only the 12 characters starting at position 8: the
                // first eight are dropped, then everything from index 12 on.
                address = address.Remove(0,8);
                address = address.Remove(12);
            }
            
            if (ValidateAddress(address) == null)
            {
                // Assigning through the setter, not the field, keeps Raw in step with the string.
                this.Address = address;
            }
            else
            {
                throw new ArgumentException("String is not a valid Bluetooth address");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothAddress"/> class.
        /// </summary>
        public BluetoothAddress()
        {
            // Replaced by null right away, since the setter converts the empty string to no bytes.
            _AddressBytes = new byte[6];
            // Starts empty so IsValid reports false until a real address is assigned.
            this.Address = String.Empty; //Positive Invalidation (IsValid)
            m_Disposed = false;
        }
        private void InitializeComponent()
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the Bluetooth Address.
        /// </summary>
        /// <value>The address.</value>
        /// <remarks>When setting, the value must be correct.  Otherwise, <see cref="ValidateAddress(string)">ValidateAddress</see> will return an error message.</remarks>
        public string Address
        {
            get
            {
                return _Address;
            }
            set
            {
                // Bytes are rebuilt only on a real change; assigning an equal string leaves Raw as
                // it was.
                if (_Address != value)
                {
                    _Address = value;
                    // Convert string to byte array
                    _AddressBytes = ToBytes();
                }
            }
        }

        /// <summary>
        /// Gets the raw bytes of the Bluetooth Address.
        /// </summary>
        /// <value>The raw.</value>
        public byte[] Raw
        {
            get
            {
                // The stored array itself is returned, so a caller writing to it alters this
                // instance's bytes while Address stays unchanged.
                return _AddressBytes;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this address is valid.
        /// This method provides a positive validation for a Bluetooth address.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            // True only when the indexer finds no error for "Address", that is exactly 12 hex
            // characters.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (String.IsNullOrEmpty(this["Address"])); }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, <c>false</c>.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            BluetoothAddress other = obj as BluetoothAddress;

            if (other == null)
                return false;

            // Ordinal string comparison, so the same address in lower and upper case counts as
            // different; GetHashCode follows the same string to stay consistent.
            return this._Address == other._Address;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return _Address.GetHashCode();
        }

        /// <summary>
        /// Converts the String version of the Bluetooth address.
        /// </summary>
        /// <returns>
        /// A string that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            return _Address;
        }

        #region IDataErrorInfo Implementation (Shamelessly Ripped from IPAddress)

        /// <summary>
        /// Returns the text for the error message.
        /// Since it is blank, only the <see cref="M:this[string]" /> Indexer can be used to determine an error.
        /// </summary>
        /// <value></value>
        /// <returns>The error message for the Address proeprty.  The only valid input here is <c>Address</c>.  If anything else, it will return <c>null</c>.</returns>
        public virtual string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the test message for the property name given.
        /// This is the property that implements the <c>IDataErrorInfo</c> interface, allowing for a readonly set of error messages.
        /// </summary>
        /// <value></value>
        public virtual String this
        [string s]
        {
            get {
                // Case-sensitive property name; any other name, even "address", reports no error.
                if (s.Equals("Address"))
                    return ValidateAddress(_Address);
                else
                    return null;
            }
        }

        #endregion IDataErrorInfo Implementation
        #endregion

        #region IComparable Members
        /// <summary>
        /// Compares the current object to another.
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>The compareTo value</returns>
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            // Exact type match only, so a derived subclass instance is rejected with an exception
            // rather than compared.
            if (obj.GetType() == typeof(BluetoothAddress))
            {
                // If so, do the comparison.
                BluetoothAddress other = obj as BluetoothAddress;
                // Orders by the textual address using the current culture's string comparison.
                return this._Address.CompareTo(other._Address);
            }

            throw new ArgumentException("Object is not a Bluetooth address");
        }

        #endregion

        /// <summary>
        /// Verifies the address given.  This function iteratively goes through the string, and determines if it meets the set criteria.
        /// If <b>null</b> is returned, it means the validation was successful.
        /// </summary>
        /// <param name="address">The Bluetooth address to validate.</param>
        /// <returns>The error message returned needs to be null-checked for validation.</returns>
        /// <remarks>The validation is not case sensitive, and there are no leading zero rules.</remarks>
        public static string ValidateAddress(string address)
        {
            // Ensure we have a string to validate
            if (String.IsNullOrEmpty(address))
                return "The Bluetooth address must be 12 characters in length.";

            // Convert address to uppercase for further validation
            address = address.ToUpper();

            try
            {
                // Characters are checked before trimming, so surrounding whitespace already fails
                // here as an invalid character.
                for (int i = 0; i < address.Length; i++)
                    if (!_ValidCharacters.Contains(address.Substring(i, 1)))
                        return "The Bluetooth address can only contain characters 0-9 and A-F.";
            }
            catch (ArgumentNullException)
            {
                // Unreachable in practice for a non-empty string, but maps any null slip to the
                // length message.
                return "The Bluetooth address must be 12 characters in length.";
            }

            // Trim the address to ensure there's no cruft on it
            address = address.Trim();

            //finalize test
            if (address.Length != 12)
                return "The Bluetooth address must be 12 characters in length.";

            // Address has been verified
            return null;
        }

        public string ValidCharacters
        {
            get
            {
                return _ValidCharacters;
            }
        }

        /// <summary>
        /// Converts the string to an array of 6 bytes representing the Bluetooth address.
        /// </summary>
        /// <returns>Byte array of the Bluetooth address.</returns>
        private byte[] ToBytes()
        {
            int counter = 0;

            if (String.IsNullOrEmpty(_Address))
                return null;

            try
            {
                // Length is halved with integer division, so an odd trailing character is ignored;
                // twelve characters give six bytes.
                byte[] bytes = new byte[_Address.Length / 2];

                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] =
                        System.Byte.Parse(_Address.Substring(counter, 2),
                                   System.Globalization.NumberStyles.HexNumber);
                    counter += 2;
                }

                return bytes;
            }
            catch (FormatException)
            {
                // Any parse failure yields null bytes rather than an exception, so Raw can be null
                // for an address set directly.
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }
        #region Undocumented Section
        /// <summary>
        /// Only flips a flag; there are no resources to release.
        /// </summary>
        protected virtual void Dispose ( [MarshalAs(UnmanagedType.U1)] bool p_Disposing )
        {
            if (p_Disposing)
            {
                if (!m_Disposed)
                {
                    m_Disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
