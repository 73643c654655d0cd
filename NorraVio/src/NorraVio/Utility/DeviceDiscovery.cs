/*
 * Holds a discovered device's radio address, serial number, type and creation time, and records
 * whether the three-argument constructor built it. Both constructors assign SerialNumber through
 * its setter. The setter checks the length, trims the value and left-pads it with zeros to nine
 * characters. Dispose does no cleanup of its own beyond suppressing finalization.
 */
using System;

using System.Runtime.InteropServices;

using System.Runtime.CompilerServices;

namespace NorraVio.Utility
{
    public class DeviceDiscovery : IDisposable
    {
        public DeviceDiscovery(BluetoothAddress radioID, string serial, LLDeviceTypeEnum deviceType)
        {
            Address = radioID;
            SerialNumber = serial;
            DeviceType = deviceType;
            TimeStamp = DateTime.Now;
            CreatedWithNorraVioData = true;
        }

        /// <summary>
        /// Defaults to an empty serial and an unknown type, and marks the object as not created
        /// with NorraVio data.
        /// </summary>
        public DeviceDiscovery()
        {
            Address = new BluetoothAddress();
            SerialNumber = string.Empty;
            DeviceType = LLDeviceTypeEnum.LLDT_UNKNOWN;
            TimeStamp = DateTime.Now;
            CreatedWithNorraVioData = false;
        }
        
        private BluetoothAddress _address;
        public virtual BluetoothAddress Address
        {
          get { return this._address; }
          set { this._address = value; }
        } 

        private string _serialNumber;
        public virtual string SerialNumber
        {
          get { return this._serialNumber; }
          set
          {
              // The length is checked before trimming, so a value over nine characters that has
              // surrounding spaces throws even if its trimmed form would fit.
              if (value != null && value.Length > 9)
              {
                  throw new FormatException("SerialNumber is longer then 9 digits long.");
              }
              // A null value is ignored and the field keeps its previous value. On a new object
              // built with a null serial, that value is null.
              if (value != null)
              {
                  value = value.Trim();
                  if (!string.IsNullOrEmpty(value))
                  {
                      int len = value.Length;
                      if (len < 9)
                      {
                          // len becomes the number of zeros to add. For example, "1234" has length
                          // 4, so five zeros are prepended to give "000001234".
                          len = 9 - len;
                          if (len >= 1)
                          {
                              for (; (len != 0); len--)
                              {
                                  value = "0" + value;
                              }
                          }
                      }
                  }
                  // A value that trims to empty is stored as an empty string without padding.
                  this._serialNumber = value;
              }
          }
        } 

        private LLDeviceTypeEnum _deviceType;
        public virtual LLDeviceTypeEnum DeviceType
        {
          get { return this._deviceType; }
          set { this._deviceType = value; }
        }

        /// <summary>
        /// Typed as ValueType, so the DateTime set in the constructors is boxed and readers must
        /// cast it back to DateTime.
        /// </summary>
        private ValueType _timeStamp; // Of type DateTime
        public ValueType TimeStamp
        {
          get { return this._timeStamp; }
          set { this._timeStamp = value; }
        }

        private bool _createdWithNorraVioData;
        public bool CreatedWithNorraVioData
        {
          [return:MarshalAs(UnmanagedType.U1)]
          get { return this._createdWithNorraVioData; }
          [param:MarshalAs(UnmanagedType.U1)]
          set { this._createdWithNorraVioData = value; }
        }

    #region IDisposable Members

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    #endregion
    }
}
