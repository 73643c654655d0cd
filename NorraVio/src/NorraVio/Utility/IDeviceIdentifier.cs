/*
 * Defines a device identity made of type, serial number and radio address, with ordering,
 * equality, hashing and a text form built from those three parts. CompareTo orders by device type
 * first, then serial, then address. Equals and the == operator both require all three parts to
 * match. GetHashCode sums the parts' hashes, so equal identifiers hash alike.
 */
using System;

using System.Runtime.InteropServices;

namespace NorraVio.Utility
{
    public interface IDeviceIdentifier : IComparable, IEquatable<IDeviceIdentifier>
    {
        string SerialNumber { get; }
        BluetoothAddress Address { get; }
        LLDeviceTypeEnum DeviceType { get; }
    }

    public class DeviceIdentifier : IDeviceIdentifier
    {
        /// <summary>
        /// Private, so code outside the class can build an instance only through the three-argument
        /// constructor.
        /// </summary>
        private DeviceIdentifier()
        {
            _serialNumber = string.Empty;
            _address = new BluetoothAddress();
            _deviceType = LLDeviceTypeEnum.LLDT_UNKNOWN;
        }

        public DeviceIdentifier(string serialNumber, BluetoothAddress radioAddress, LLDeviceTypeEnum deviceType)
        {
            // Values are stored as given, without the trimming or zero padding that
            // DeviceDiscovery applies, so serials compare exactly as passed in.
            _serialNumber = serialNumber;
            _address = radioAddress;
            _deviceType = deviceType;
        }

        private string _serialNumber;
        public virtual string SerialNumber
        {
          get { return this._serialNumber; }
        }

        private BluetoothAddress _address; 
        public virtual BluetoothAddress Address
        {
          get { return this._address; }
        }

        private LLDeviceTypeEnum _deviceType;
        public virtual LLDeviceTypeEnum DeviceType
        {
          get { return this._deviceType; }
        }
        
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            // Only exact DeviceIdentifier instances are ordered; a subclass or another
            // IDeviceIdentifier implementation throws ArgumentException instead.
            if (obj.GetType() == typeof(DeviceIdentifier))
            {
                DeviceIdentifier other = obj as DeviceIdentifier;
                // For example, LLDT_G2_FOB (2) sorts after LLDT_COMMUNICATOR (1) whatever the
                // serials are. Only equal types fall through to the serial comparison, then the
                // address comparison.
                int resultant = this._deviceType.CompareTo(other._deviceType);
                if (resultant == 0 )
                {
                    // Serials compare as culture-sensitive strings, which matches numeric order
                    // only when both serials have the same length.
                    resultant = this._serialNumber.CompareTo(other._serialNumber);
                    if (resultant == 0)
                    {
                        resultant = this._address.CompareTo(other._address);
                    }
                }
                return resultant;
            }
            else
            {
                throw new ArgumentException("Object is not a DeviceIdentifier");
            }
        
        }

    #region IEquatable<IDeviceIdentifier> Members

        [return:MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }
            // This is the same exact-type test as in CompareTo, so an instance of a derived type
            // is never equal through this overload.
            if (other.GetType() == typeof(DeviceIdentifier) )
            {
                return this.Equals((IDeviceIdentifier)(other as DeviceIdentifier));
            }
            return false;
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(IDeviceIdentifier other)
        {
            if (other == null)
            {
                return false;
            }
            // Compares through the interface properties, so any IDeviceIdentifier implementation
            // can match here, unlike in Equals(object).
            return ((this.DeviceType.Equals(other.DeviceType) &&
                     this.Address.Equals(other.Address)) &&
                     this.SerialNumber.Equals(other.SerialNumber));
        }

    #endregion

        /// <summary>
        /// Custom object to string method
        /// </summary>
        /// <returns>string representation of the object</returns>
        public override string ToString()
        {
            return ("[" + this._serialNumber + "/" + this._address.ToString() + "/" + this._deviceType.ToString() + "]");
        }

        /// <summary>
        /// Custom hash code over serial number, BluetoothAddress, and LLDeviceTypeEnum
        /// </summary>
        public override int GetHashCode()
        {
            // Adding the parts lets different identifiers share a hash, but equal identifiers
            // always produce equal sums. The addition wraps silently on overflow in the default
            // unchecked context.
            return (int)DeviceType + this.SerialNumber.GetHashCode() + this.Address.GetHashCode();
        }

    #region == and != Overloads

        [return:MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(DeviceIdentifier a, DeviceIdentifier b)
        {
          // If both are null, or both are same instance, return true.
          if (System.Object.ReferenceEquals(a, b))
          {
             return true;
          }

          // If one is null, but not both, return false.
          if (((object)a != null) && ((object)b != null))
          {
              // Checking that the type comparison returns zero is the same test as equality on the
              // enum, so == gives the same result as Equals(IDeviceIdentifier).
              return ((a.DeviceType.CompareTo(b.DeviceType) == 0 &&
                       a.Address.Equals(b.Address)) &&
                       a.SerialNumber.Equals(b.SerialNumber));
          }
          else
          {
              return false;
          }
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(DeviceIdentifier a, DeviceIdentifier b)
        {
          return !(a == b);
        } 

    #endregion
    }
}
