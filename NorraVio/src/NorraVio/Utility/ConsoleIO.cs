/*
 * Implements IIOService for a console host. Normal output goes to Console and debug output goes to
 * Debug. When a call arrives on a thread without access to the dispatcher from Util.GetDispatcher,
 * both output methods re-invoke themselves on that dispatcher before writing. Asking for a file
 * dialog always throws NotSupportedException, and disposal only suppresses finalization.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorraVio.Utility
{
    /// <summary>
    /// A logical response to implementation for the IIOService interface
    /// </summary>
    public class ConsoleIO : IIOService, IDisposable
    {
        #region Constructors
        public ConsoleIO ( )
        {
            
        }
        #endregion
        #region Undocumented Section
        private void InitializeComponent()
        {
        }
        #endregion
        #region IIOService Members

        /// <summary>
        /// Opens the file dialog.
        /// </summary>
        /// <param name="defaultPath">The default path.</param>
        /// <returns></returns>
        public virtual string OpenFileDialog ( string defaultPath )
        {
            // Always throw NotSupportedException, since this isn't a GUI based framework.
            throw new NotSupportedException ( );
        }

        /// <summary>
        /// Outputs the string.
        /// </summary>
        /// <param name="output">The output.</param>
        public virtual void OutputString ( string output )
        {
            // This is the Application's dispatcher when one exists. Otherwise it is the calling
            // thread's own dispatcher, for which CheckAccess succeeds and the write happens
            // directly.
            var dispatcher = Util.GetDispatcher ( );
            
            if ( !dispatcher.CheckAccess ( ) )
            {
                // Invoke blocks until the re-entrant call has run on the dispatcher thread. That
                // call passes CheckAccess and writes. The return stops the original thread from
                // writing a second time.
                dispatcher.Invoke ( System.Windows.Threading.DispatcherPriority.Normal, new OutputStringHandler ( OutputString ), output );
                return;
            }

            // Null and empty input both produce a blank console line.
            if ( String.IsNullOrEmpty ( output ) )
            {
                Console.WriteLine ( );
            }
            else
            {
                Console.WriteLine ( output );
            }
        }

        /// <summary>
        /// Outputs the debug string.
        /// </summary>
        /// <param name="output">The output.</param>
        public virtual void OutputDebugString ( string output )
        {
            var dispatcher = Util.GetDispatcher ( );

            if ( !dispatcher.CheckAccess ( ) )
            {
                dispatcher.Invoke ( System.Windows.Threading.DispatcherPriority.Normal, new OutputDebugStringHandler ( OutputDebugString ), output );
                return;
            }

            // Only null is replaced with String.Empty. An empty string is passed through as it is.
            if ( output == null )
            {
                Debug.WriteLine ( String.Empty );
            }
            else
            {
                Debug.WriteLine ( output );
            }
            
        }
        #endregion

        #region Undocumented Section
        /// <summary>
        /// The instance holds nothing to release, so the disposing flag is ignored.
        /// </summary>
        protected virtual void Dispose ( [MarshalAs ( UnmanagedType.U1 )] bool disposing )
        {
        }

        public void Dispose ( )
        {
            Dispose ( true );
            GC.SuppressFinalize ( this );
        }
        #endregion

        /// <summary>
        /// Gives Invoke a typed target whose signature matches the output methods, so the string
        /// argument can be forwarded.
        /// </summary>
        private delegate void OutputStringHandler ( string output );

        private delegate void OutputDebugStringHandler ( string output );
    }
}
