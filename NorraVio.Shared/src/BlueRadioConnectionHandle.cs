using System;
using System.Runtime.InteropServices;

using NorraVio.Utility;

namespace NorraVio.Shared
{
    /// <summary>
    /// Class representing a single connection to a BlueRadios device.
    /// </summary>
    public unsafe class BlueRadioConnectionHandle : IDisposable
    {
        #region Fields

        /// <summary>
        /// Raw pointer into driver-owned memory; this class only reads it and never frees it, so it
        /// is valid only while the driver keeps the connection alive. Every getter throws
        /// InvalidOperationException when it is null.
        /// </summary>
        unsafe volatile HConn* Handle;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the address of the device at the other end of the connection.
        /// </summary>
        public BluetoothAddress Address
        {
            // Builds the address from six bytes, each as two uppercase hex digits, in stored
            // order; bytes 0x00,0x1A,0x7D,0xDA,0x71,0x13 give "001A7DDA7113".
            get
            {
                byte i;
                String address = String.Empty;

                // Reads the field directly rather than copying it first, so unlike the other
                // getters it may see a different value on each access.
                if (this.Handle == null)
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    for (i = 0; i < 6; i++)
                    {
                        address = String.Concat(address, this.Handle->Address[i].ToString("X2"));
                    }

                    return new BluetoothAddress(address);
                }
            }
        }

        /// <summary>
        /// Gets the passkey (if any) used to pair to the device at the other end of the connection.
        /// </summary>
        public String Passkey
        {
            get
            {
                // Copied to a local once so the null check and the dereference use the same
                // pointer even if the volatile field changes.
                HConn* handle = this.Handle;

                if (handle == null)
                {
                    throw new System.InvalidOperationException();
                }
                else
                {
                    // Builds the string from the driver's passkey field up to its terminating
                    // null, so that field must be terminated.
                    return new String(handle->Passkey);
                }
            }
        }

        /// <summary>
        /// Gets the status of the connection.
        /// </summary>
        public ConnHandleStatus Status
        {
            get
            {
                HConn* handle = this.Handle;

                if (handle == null)
                {
                    throw new System.InvalidOperationException();
                }
                else
                {
                    // Cast without range checking; a status value the enum does not define passes
                    // through as a raw number.
                    return (ConnHandleStatus)handle->Status;
                }
            }

        }
        /// <summary>
        /// Gets the flags for the connection.
        /// </summary>
        /// <remarks>
        /// The flags represent pairing-type (if any) and the selected remote profile, if applicable.
        /// </remarks>
        public ConnHandleFlags Flags
        {
            get
            {
                HConn* handle = this.Handle;

                if (handle == null)
                {
                    throw new System.InvalidOperationException();
                }
                else
                {
                    return (ConnHandleFlags)handle->Flags;
                }
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Leaves the handle null, so every property on an instance built this way throws.
        /// </summary>
        private BlueRadioConnectionHandle()
        {
            this.Handle = null;
        }

        internal BlueRadioConnectionHandle(HConn* handle)
        {
            this.Handle = handle;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nothing is released here, because the handle memory belongs to the driver.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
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
